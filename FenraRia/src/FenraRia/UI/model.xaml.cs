/*
 * Displays one device model as a named icon tile and derives its device type from the first letter
 * of an internal model name. The constructor sets the icon and the type in the same switch so the
 * two agree; an unrecognised letter gives DeviceType.Unknown and leaves the icon unset.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using DeviceType = ZennoLix.Panda.DeviceType;


namespace FenraRia.UI
{
    /// <summary>
    /// Model.xaml 的互動邏輯
    /// </summary>
    public partial class Model :UserControl
    {

        public String NAME
        {
            // Newlines in the displayed name read back as spaces, so a name wrapped for display
            // comes back on one line.
            get { return Txb_name.Text.Replace("\n", " "); }
            set { Txb_name.Text = value; }
        }

        
        DeviceType type;

        public DeviceType Type
        {
            get { return type; }
        }

        public Model(string name, string internalModelName)
        {
            InitializeComponent();
            NAME = name;
			// Lower-casing makes the match case-insensitive, so "H..." and "h..." both give HMP.
			// The name is indexed at 0, so it must have at least one character.
			switch (internalModelName.ToLower()[0])
			{
			case 'c':
				icon.Source = new BitmapImage(new Uri(CommonInfo.iconDeviceC, UriKind.Relative));
				type = DeviceType.CMP;
				break;
			case 'n':
				icon.Source = new BitmapImage(new Uri(CommonInfo.iconDeviceN, UriKind.Relative));
				type = DeviceType.NMP;
				break;
			case 'h':
				icon.Source = new BitmapImage(new Uri(CommonInfo.iconDeviceH, UriKind.Relative));
				type = DeviceType.HMP;
				break;
			case 'x':
				icon.Source = new BitmapImage(new Uri(CommonInfo.iconDeviceX, UriKind.Relative));
				type = DeviceType.XMP;
				break;
			default:
				type = DeviceType.Unknown;
				break;
			}
		}
    }
}
