/*
 * Keeps a fixed catalogue of WPF bitmaps, each built from a relative path under the AppData images
 * folder and shared by the whole UI. Every member is static, and the private constructor keeps the
 * class from being instantiated. The fields are initialised in declaration order before the class
 * is first used, each through the same helper. Callers either use the bitmap directly or, as the
 * device list does for its status LEDs, read UriSource to get the path back as a string.
 */
using System;

namespace ZennoLix.Panda.UI
{
    public class ImageResource
    {
        private ImageResource() { }
        /// <summary>
        /// The relative Uri given here becomes the image's UriSource. That is why
        /// UriSource.ToString() returns the path exactly as written below.
        /// </summary>
        private static System.Windows.Media.Imaging.BitmapImage _create(string path)
        {
            return new System.Windows.Media.Imaging.BitmapImage(new Uri(path, UriKind.Relative));
        }

        public static System.Windows.Media.Imaging.BitmapImage SelectModel = _create(@"\AppData\images\ModelSelection.png");
        public static System.Windows.Media.Imaging.BitmapImage Looping = _create(@"\AppData\images\sch_looping.png");
        public static System.Windows.Media.Imaging.BitmapImage ScheduleMode = _create(@"\AppData\images\Calendar.png");
        public static System.Windows.Media.Imaging.BitmapImage Export = _create(@"\AppData\images\ExportButton.png");
        public static System.Windows.Media.Imaging.BitmapImage ExitConfig = _create(@"\AppData\images\ExitOn.png");

        /// <summary>
        /// Config and Upgrade are the only images loaded from the exec subfolder.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage Config = _create(@"\AppData\images\exec\config.png");
        public static System.Windows.Media.Imaging.BitmapImage Upgrade = _create(@"\AppData\images\exec\fw.png");

        public static System.Windows.Media.Imaging.BitmapImage Information = _create(@"\AppData\images\Information.png");
        public static System.Windows.Media.Imaging.BitmapImage Preference = _create(@"\AppData\images\preferences.png");        
        public static System.Windows.Media.Imaging.BitmapImage Unknown = _create(@"\AppData\images\unknown.png");        
        public static System.Windows.Media.Imaging.BitmapImage PPT = _create(@"\AppData\images\PowerPoint.png");
        public static System.Windows.Media.Imaging.BitmapImage PPT_NA = _create(@"\AppData\images\PowerPointNA.png");
        public static System.Windows.Media.Imaging.BitmapImage TXT = _create(@"\AppData\images\text.png");
        public static System.Windows.Media.Imaging.BitmapImage Video = _create(@"\AppData\images\video.png");
        public static System.Windows.Media.Imaging.BitmapImage VideoIn = _create(@"\AppData\images\videoin.png");
        public static System.Windows.Media.Imaging.BitmapImage Audio = _create(@"\AppData\images\audio.png");
        public static System.Windows.Media.Imaging.BitmapImage Image = _create(@"\AppData\images\image.png");
        public static System.Windows.Media.Imaging.BitmapImage Widget = _create(@"\AppData\images\widget.png");
        public static System.Windows.Media.Imaging.BitmapImage Network = _create(@"\AppData\images\NetworkSetting.png");
        public static System.Windows.Media.Imaging.BitmapImage Advance = _create(@"\AppData\images\advance.png");
        public static System.Windows.Media.Imaging.BitmapImage Upload = _create(@"\AppData\images\Upload.png");
        /// <summary>
        /// RedLed, GreenLed and InvalidPassword are the three images that
        /// Device.OnLineStatusIconPath chooses between, using their UriSource strings.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage RedLed = _create(@"\AppData\images\redled.png");
        public static System.Windows.Media.Imaging.BitmapImage GreenLed = _create(@"\AppData\images\greenled.png");
        public static System.Windows.Media.Imaging.BitmapImage InvalidPassword = _create(@"\AppData\images\password_error.png");

        /// <summary>
        /// Holds eleven entries. Index 0 is built separately, so buttonN.png sits at index N for N
        /// from 1 to 10 and callers can index by button number.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage[] Button = new System.Windows.Media.Imaging.BitmapImage[]{
            _create(""),
            _create(@"\AppData\images\button1.png"),
            _create(@"\AppData\images\button2.png"),
            _create(@"\AppData\images\button3.png"),
            _create(@"\AppData\images\button4.png"),
            _create(@"\AppData\images\button5.png"),
            _create(@"\AppData\images\button6.png"),
            _create(@"\AppData\images\button7.png"),
            _create(@"\AppData\images\button8.png"),
            _create(@"\AppData\images\button9.png"),
            _create(@"\AppData\images\button10.png"),
        };

        public static System.Windows.Media.Imaging.BitmapImage ButtonAudience = _create(@"\AppData\images\MultiZone\1-motion-sensor-03-tigger.png");
        
        /// <summary>
        /// Upgrade steps come in numbered sets per device family. The XMP2200 set has only steps 2
        /// and 3, and the XDS1062 set has only step 2, so a caller building a sequence cannot
        /// assume every step exists.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage UpgradeNmpCf1 = _create(@"\AppData\images\NMP_cf_step1.png");
        public static System.Windows.Media.Imaging.BitmapImage UpgradeNmpCf2 = _create(@"\AppData\images\NMP_cf_step2.png");
        public static System.Windows.Media.Imaging.BitmapImage UpgradeNmpCf3 = _create(@"\AppData\images\NMP_cf_step3.png");

        public static System.Windows.Media.Imaging.BitmapImage UpgradeHmpUsb1 = _create(@"\AppData\images\HMP_usb_step1.png");
        public static System.Windows.Media.Imaging.BitmapImage UpgradeHmpUsb2 = _create(@"\AppData\images\HMP_usb_step2.png");
        public static System.Windows.Media.Imaging.BitmapImage UpgradeHmpUsb3 = _create(@"\AppData\images\HMP_usb_step3.png");

        public static System.Windows.Media.Imaging.BitmapImage UpgradeXmpUsb1 = _create(@"\AppData\images\XMP_usb_step1.png");
        public static System.Windows.Media.Imaging.BitmapImage UpgradeXmpUsb2 = _create(@"\AppData\images\XMP_usb_step2.png");
        public static System.Windows.Media.Imaging.BitmapImage UpgradeXmpUsb3 = _create(@"\AppData\images\XMP_usb_step3.png");

        public static System.Windows.Media.Imaging.BitmapImage UpgradeXdsUsb1 = _create(@"\AppData\images\XDS_usb_step1.png");
        public static System.Windows.Media.Imaging.BitmapImage UpgradeXdsUsb2 = _create(@"\AppData\images\XDS_usb_step2.png");
        public static System.Windows.Media.Imaging.BitmapImage UpgradeXdsUsb3 = _create(@"\AppData\images\XDS_usb_step3.png");

        public static System.Windows.Media.Imaging.BitmapImage UpgradeXmp2200Usb2 = _create(@"\AppData\images\XMP2200_usb_step2.png");
        public static System.Windows.Media.Imaging.BitmapImage UpgradeXmp2200Usb3 = _create(@"\AppData\images\XMP2200_usb_step3.png");

        public static System.Windows.Media.Imaging.BitmapImage UpgradeXds1062Usb2 = _create(@"\AppData\images\XDS1062_usb_step2.png");

        /// <summary>
        /// Several icons below use files named differently from their fields, such as Option from
        /// edit.png and Remove from delete.png. Search by file name when replacing artwork.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage Add = _create(@"\AppData\images\add.png");
        public static System.Windows.Media.Imaging.BitmapImage Play = _create(@"\AppData\images\player_play.png");
        public static System.Windows.Media.Imaging.BitmapImage Pause = _create(@"\AppData\images\player_pause.png");
        public static System.Windows.Media.Imaging.BitmapImage Option = _create(@"\AppData\images\edit.png");
        public static System.Windows.Media.Imaging.BitmapImage Remove = _create(@"\AppData\images\delete.png");
        public static System.Windows.Media.Imaging.BitmapImage ScreenOff = _create(@"\AppData\images\time_slot_off.png");
    }
}
