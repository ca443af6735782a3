/*
 * A WPF user control that gathers settings for an export to a USB drive. The constructor sets the
 * labels, a default destination of F:\ and six setting rows with empty values, then fills the
 * model list with the HMP and XMP models only. The destination can be replaced through a folder
 * dialog. The modify button opens a modal W_DeviceConfig window that receives localDevice, which
 * this control creates empty.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;

using System.Windows.Controls;


using FenraRia.UI.DeviceSetting.Network;
using FenraRia.UI.UPnP;
using DeviceType = ZennoLix.Panda.DeviceType;

namespace FenraRia.UI.DeviceSetting.USB
{
    /// <summary>
    /// Interaction logic for C_USBSetting.xaml
    /// </summary>
    public partial class C_USBSetting : UserControl
    {

        /// <summary>
        /// Passed to every W_DeviceConfig window opened from this control; nothing in this class
        /// adds to it.
        /// </summary>
        List<Device> localDevice = new List<Device>();

        public C_USBSetting()
        {
            InitializeComponent();

            btnExport.Content = "Export settings to USB drive";

            _sModel.Text = "Model : ";
            _sPath.Text = "Destination : ";
            _sAuthentication.Text = "Password : ";

            _path.Text = @"F:\";

            btnModifySettings.Content = "Modify settings";

            ((GridView)_settings.View).Columns[0].Header = "Settings";
            ((GridView)_settings.View).Columns[1].Header = "Value";

            // Each row starts with an empty value, and the rows appear in the order they are added
            // here.
            _settings.Items.Add(new Item("Player name",""));
            _settings.Items.Add(new Item("Time zone setting",""));
            _settings.Items.Add(new Item("Video resolution", ""));
            _settings.Items.Add(new Item("New password",""));
            _settings.Items.Add(new Item("IP Configuration", ""));
            _settings.Items.Add(new Item("Extra routing", ""));

            init_models();
        }

        private void init_models()
        {
            foreach (Model model in CommonAPI.GetModelList(CommonInfo.buildType))
            {
                // Each model name is resolved to its real device type, and only HMP and XMP models
                // are offered.
                if (CommonAPI.GetRealModel(model.NAME) == DeviceType.HMP || CommonAPI.GetRealModel(model.NAME) == DeviceType.XMP)
                    cbModels.Items.Add(model.NAME);
            }

            // Sets prompt text instead of selecting one of the listed models.
            cbModels.Text = "Please select a device model";
        }

        /// <summary>
        /// Keeps the first column at 150 and gives the second column the rest of the width minus
        /// 50; for example, a control 600 wide gives a second column 400 wide.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ((GridView)_settings.View).Columns[0].Width = 150;
            ((GridView)_settings.View).Columns[1].Width = e.NewSize.Width
                - ((GridView)_settings.View).Columns[0].Width
                - 50;
        }

        private void btnSelectPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog openFileDialog = new System.Windows.Forms.FolderBrowserDialog();

            openFileDialog.ShowNewFolderButton = false;

            // Cancelling the dialog leaves the earlier path, F:\ by default, in place.
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _path.Text = openFileDialog.SelectedPath;
            }
        }
        private void btnModifySettings_Click(object sender, RoutedEventArgs e)
        {
            W_DeviceConfig win = new W_DeviceConfig(localDevice);
            win.ShowInTaskbar = false;
            // The owner window is cast from CommonInfo.AM, so CenterOwner centres the dialog on
            // that window.
            win.Owner = (Window)CommonInfo.AM;
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.ShowInTaskbar = false;

            // ShowDialog blocks until the window closes, and its result is not read.
            win.ShowDialog();
        }
    }

    /// <summary>
    /// A header and content pair that makes up one row of the settings list.
    /// </summary>
    class Item
    {
        private string header;
        private string content;

        public Item(string header, string content)
        {
            this.header = header;
            this.content = content;
        }

        public string HEADER
        {
            get
            {
                return header;
            }
            set
            {
                header = value;
            }
        }

        public string CONTENT
        {
            get
            {
                return content;
            }
            set
            {
                content = value;
            }
        }
    }
}
