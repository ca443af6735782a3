/*
 * Static, application-wide settings and shared state for the WPF client. They cover content size
 * limits, the chosen layout ratio, the timezone table name, a media extension filter, the list of
 * media in use, the main window reference, history and device limits, and icon resource paths.
 * Every member is a public static field on an internal class, so any code in the assembly can read
 * or replace it at any time; nothing orders or guards those writes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using System.Collections.ObjectModel;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.ComponentModel.Design;



namespace FenraRia
{
    /// <summary>
    /// Holds only static members and is never instantiated here, so every value is one process-wide
    /// copy.
    /// </summary>
    class CommonInfo
    {
        /// <summary>
        /// Upper bound on slide content width; it pairs with the height limit below, and callers
        /// clamp or scale against both.
        /// </summary>
        public const int MAX_PPT_CONTENT_WIDTH = 3032;
        public const int MAX_PPT_CONTENT_HEIGHT = 2008;
        /// <summary>
        /// Has no initializer, so it stays null until something assigns it, and readers must handle
        /// null.
        /// </summary>
        public static List<UI.ProgramSchedule.Layout> LayoutTemplateList;   // Layout
        /// <summary>
        /// Defaults to the 4:3 layout size until a selection replaces it.
        /// </summary>
        public static UI.ProgramSchedule.LayoutSize SelectedLayoutSize = UI.ProgramSchedule.LayoutSize.ratio4_3;
        public static string TimezoneTable = "FenraRia.Timezone.TimezoneUS.xml";
        // for avoid match others file extension(suffix) which initial start with matched characters sequence
        // define [VALID_INITIAL] and [VALID_REETRANT] for initial valid filename confirm
        // define [SPACE] for case as conflict as other case insensetive
        // example: [3gp] and [3gp2], [3g2] would confuse while match [3gp] (which would match [3gpx])
        public static string MEDIA_FILTER = "VALID_INITIALjpgVALID_REETRANT|VALID_INITIALjpegVALID_REETRANT|VALID_INITIALjpeVALID_REETRANT|VALID_INITIALtifVALID_REETRANT|VALID_INITIALtiffVALID_REETRANT|VALID_INITIALgifVALID_REETRANT|VALID_INITIALpngVALID_REETRANT|VALID_INITIALbmpVALID_REETRANT|VALID_INITIALwdpVALID_REETRANT|VALID_INITIALmpgVALID_REETRANT|VALID_INITIALmpegVALID_REETRANT|VALID_INITIALm2vVALID_REETRANT|VALID_INITIALm2pVALID_REETRANT|VALID_INITIALm2tsVALID_REETRANT|VALID_INITIALtsVALID_REETRANT|VALID_INITIALmovVALID_REETRANT|VALID_INITIALmp4VALID_REETRANT|VALID_INITIALm4pVALID_REETRANT|VALID_INITIALm4vVALID_REETRANT|VALID_INITIAL3gpVALID_REETRANT|VALID_INITIAL3gppVALID_REETRANTVALID_INITIAL3gp2VALID_REETRANTVALID_INITIAL3g2VALID_REETRANT|VALID_INITIALwmvVALID_REETRANT|VALID_INITIALaviVALID_REETRANT|VALID_INITIALdivxVALID_REETRANT|VALID_INITIALpptVALID_REETRANT|VALID_INITIALpptxVALID_REETRANT|VALID_INITIALtxtVALID_REETRANT|VALID_INITIALrtfVALID_REETRANT";

        /// <summary>
        /// ObservableCollection raises change notifications, so bound WPF views refresh when items
        /// are added or removed.
        /// </summary>
        public static ObservableCollection<MediaItem> usedMediaList = new ObservableCollection<MediaItem>();
        /// <summary>
        /// Starts null; code that runs before the main window is assigned sees null.
        /// </summary>
        public static Window1 AM = null; // Global main window
        public static string SelectedModel = String.Empty;


        public static string buildType = String.Empty;  // Trunk:Alpha:Beta(Normal):Release

        /// <summary>
        /// Begins with a backslash so it can be appended directly to a folder path, e.g. a folder
        /// path plus \history.xml.
        /// </summary>
        public static string recentMediaXMLPath = "\\history.xml";

        /// <summary>
        /// Cap on history entries, presumably what trims the recent media history file.
        /// </summary>
        public static int historyConstrain = 20;
        public static int MaximumDevices = 50;
        public static int MaximunRecentTasks = 20;
        public static string availableFirmware = String.Empty;

        /// <summary>
        /// Pack URI paths to images compiled into the MgrExp assembly, resolved by WPF at load
        /// time.
        /// </summary>
        public static string iconUnknown = "/MgrExp;component/AppData/images/unknown.png";
        public static string iconPPT = "/MgrExp;component/AppData/images/PowerPoint.png";
        public static string iconPPT_NA = "/MgrExp;component/AppData/images/PowerPointNA.png";
        public static string iconTXT = "/MgrExp;component/AppData/images/edit.png";
        public static string iconVideo = "/MgrExp;component/AppData/images/video.png";
        public static string iconImage = "/MgrExp;component/AppData/images/image.png";
        /// <summary>
        /// Both this and the next field hold the same image path, but they are separate fields, so
        /// changing one leaves the other as it is.
        /// </summary>
        public static string iconDeviceC = "/MgrExp;component/AppData/images/N_device.png";
        public static string iconDeviceN = "/MgrExp;component/AppData/images/N_device.png";
        public static string iconDeviceH = "/MgrExp;component/AppData/images/H_device.png";
        public static string iconDeviceX = "/MgrExp;component/AppData/images/X_300_device.png";
        public static string iconDevice = "/MgrExp;component/AppData/images/C_N_device_2.png";
        public static string iconNetwork = "/MgrExp;component/AppData/images/NetworkSetting.png";
        public static string iconAdvance = "/MgrExp;component/AppData/images/advance.png";
        public static string iconUpload = "/MgrExp;component/AppData/images/Upload.png";
    }
}
