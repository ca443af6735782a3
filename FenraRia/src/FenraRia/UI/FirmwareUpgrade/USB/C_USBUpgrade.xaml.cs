/*
 * Drives a WPF panel that prepares a USB drive with firmware for HMP or XMP media players. The
 * constructor fills in the labels and the per-model instruction text and images, and lists only
 * HMP and XMP models. Choosing a model enables the path, password and upgrade controls and shows
 * one instruction panel. The upgrade click checks that the destination folder exists and is
 * writable, then builds a LocalExport for the model. It clears old export files after the user
 * confirms, locates or asks for the firmware file, and hands the resulting copy list to a modal
 * UploadManager window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using FenraRia;
using FenraRia.UI.DeviceSetting;
using UploadManager = FenraRia.UI.DeviceSetting.UploadManager;
using ZennoLix.FenraRia.DeviceControlDriver;
using ZennoLix.Device;
using DeviceType = ZennoLix.Panda.DeviceType;

namespace FenraRia.UI.FirmwareUpgrade.USB
{
    /// <summary>
    /// Interaction logic for C_USBUpgrade.xaml
    /// </summary>
    public partial class C_USBUpgrade : UserControl
    {
        #region Work MGR/AM relation

        public C_USBUpgrade()
        {
            InitializeComponent();
            _btnFirmwareUpgrade.Content = "Prepare firmware upgrade USB drive";
            _btnFirmwareUpgrade.IsEnabled = false;

            _sModel.Text = "Model : ";
            _sPath.Text = "Destination : ";
            _path.Text = @"F:\";

            _passwordText.Text = "Password : ";
            availableFirmwareTitle.Text = "Available firmware : ";
            // The chained assignment resets both the shared CommonInfo.availableFirmware and the
            // label to "N/A" each time a panel is built.
            availableFirmwareContent.Text = CommonInfo.availableFirmware = "N/A";

            string HMP_img1 = @"\AppData\images\HMP_usb_step1.png";
            string HMP_img2 = @"\AppData\images\HMP_usb_step2.png";
            string HMP_img3 = @"\AppData\images\HMP_usb_step3.png";

            h_img_step1.Source = new BitmapImage(new Uri(HMP_img1, UriKind.Relative));
            h_img_step2.Source = new BitmapImage(new Uri(HMP_img2, UriKind.Relative));
            h_img_step3.Source = new BitmapImage(new Uri(HMP_img3, UriKind.Relative));


            h_txt_step1.Text = "Step 1.\nPrepare your USB using Manager Express.\n\n" +
                            "Note: USB drive must be formatted using FAT or FAT32. It is recommended that" +
                            " you do not store other files on the USB drive.\n";
            h_txt_step2.Text = "Step 2.\n" +
                            "Turn on your display and connect to media player to see system messages. Plug USB drive" +
                            " into the media player, then power on.\n\n" +
                            "IMPORTANT:DO NOT remove power or USB drive during update process.\n";

            h_txt_step3.Text = "Step 3.\nWhen \"Update Complete\" is shown on screen," +
                            " unplug the USB drive to resume using your player.\n";



            string XMP_img1 = @"\AppData\images\XMP_usb_step1.png";
            string XMP_img2 = @"\AppData\images\XMP_usb_step2.png";
            string XMP_img3 = @"\AppData\images\XMP_usb_step3.png";

            x_img_step1.Source = new BitmapImage(new Uri(XMP_img1, UriKind.Relative));
            x_img_step2.Source = new BitmapImage(new Uri(XMP_img2, UriKind.Relative));
            x_img_step3.Source = new BitmapImage(new Uri(XMP_img3, UriKind.Relative));

            x_txt_step1.Text = "Step 1.\n" +
                            "Prepare your USB using Manager Express.\n\n" +
                            "Note: USB drive must be formatted using FAT or FAT32." +
                            " It is recommended that you do not store other files on the USB drive.\n";

            x_txt_step2.Text = "Step 2.\n" +
                            "Turn on your display, plug in a USB keyboard and" +
                            " power on the media player. Wait until the player boots up into the menu," +
                            " then go to firmware upgrade menu. The player will prompt you to insert the USB drive" +
                            " to initiate upgrade. A progress bar lets you know the status. \n\n" +
                            "IMPORTANT: Once initiated, DO NOT disconnect USB or Power!\n";

            x_txt_step3.Text = "Step 3.\nWhen \"Update Complete\" is shown on screen," +
                            " the player will auto-restart and resume playback. Unplug the USB drive.\n";

            init_models();
        }


        /// <summary>
        /// Model names are added as plain strings, so later handlers map the selected text back to
        /// a DeviceType with CommonAPI.GetRealModel.
        /// </summary>
        private void init_models()
        {
            foreach (Model _m in CommonAPI.GetModelList(CommonInfo.buildType))
            {
                if (_m.Type == DeviceType.HMP || _m.Type == DeviceType.XMP)
                {
                    cbModels.Items.Add(_m.NAME);
                }
            }
            // No model is selected yet, so SelectedItem stays null and cbModels_SelectionChanged
            // has nothing to enable until the user picks one.
            cbModels.Text = "Please select a device model";


            // The path button and password stay off until a model is chosen; the upgrade button
            // was already disabled in the constructor.
            btnSelectPath.IsEnabled = false;
            _password.IsEnabled = false;

            // If the build type offers no HMP or XMP model, the whole control is disabled because
            // there is nothing to prepare.
            if (cbModels.Items.Count == 0) this.IsEnabled = false;
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The fixed margins are subtracted from the new height and clamped at zero, so a
            // height of 600 gives 425 and a height of 100 gives 0; the width is only reduced by
            // 10, so 800 gives 790.
            _display.Height = Math.Max(0, e.NewSize.Height - 35 - 140);
            _display.Width = e.NewSize.Width - 10;
        }

        private void btnSelectPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog _fbd = new System.Windows.Forms.FolderBrowserDialog();
            // Without the new-folder button the user can only pick an existing folder; on cancel,
            // _path keeps its previous value, which starts as F:\.
            _fbd.ShowNewFolderButton = false;
            if (_fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _path.Text = _fbd.SelectedPath;
            }
        }
        #endregion


        /// <summary>
        /// Any failure inside the try block ends the whole upgrade with one message box. An
        /// exception with an empty message is used to stop silently, for example when the user
        /// cancels the firmware file dialog.
        /// </summary>
        private void _btnFirmwareUpgrade_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DeviceFirmware _df = null;
                DeviceVersion _dv = new DeviceVersion("");
                ZennoLix.FenraRia.DeviceControlDriver.LocalExport _le = null;

                Dictionary<string, string> _dictCopyList = new Dictionary<string, string>();
                Dictionary<string, FileType> _dictDeleteList = new Dictionary<string, FileType>();

                // SelectedItem is not null here because the button is enabled only from
                // cbModels_SelectionChanged after a model is picked.
                DeviceType iSelectedModel = CommonAPI.GetRealModel(cbModels.SelectedItem.ToString());

                if (!System.IO.Directory.Exists(_path.Text))
                    throw new Exception("Directory not found: " + _path.Text);

                try
                {
                    // A throwaway "tmp" file is created and deleted to prove that the folder is
                    // writable; any I/O error becomes a single "Cannot write" message.
                    System.IO.FileInfo f = new System.IO.FileInfo(System.IO.Path.Combine(_path.Text, "tmp"));
                    f.Create().Close();
                    f.Delete();

                }
                catch
                {
                    throw new Exception("Cannot write to folder: " + _path.Text);
                }

                // Only the HMP export gets the password. The XMP export ignores Password and
                // NullPassword, and its Device and MediaType setters throw for any value other
                // than XMP and USB, which lands in the outer catch.
                if (iSelectedModel == DeviceType.HMP)
                {
                    _le = new NMP_LocalExport();
                    _le.Device = DeviceType.HMP;
                    _le.MediaType = ZennoLix.FenraRia.DeviceControlDriver.ExportMedia.USB;
                    _le.MediaRoot = _path.Text;
                    _le.NullPassword = false;
                    _le.Password = _password.Password;
                    _le.TemporaryFolder = System.IO.Path.Combine(Global.Settings.DataDir, "Tmp");
                }
                else if (iSelectedModel == DeviceType.XMP)
                {
                    _le = new XMP_LocalExport();
                    _le.Device = DeviceType.XMP;
                    _le.MediaType = ZennoLix.FenraRia.DeviceControlDriver.ExportMedia.USB;
                    _le.MediaRoot = _path.Text;
                    _le.NullPassword = true;
                    _le.TemporaryFolder = System.IO.Path.Combine(Global.Settings.DataDir, "Tmp");
                }

                else
                {
                    MessageBox.Show("debug: unSupported model in USB Upgrade, work aborted..");
                    return;
                }

                // The Boolean result is not checked. An export that fails to build the list leaves
                // it empty, so no prompt appears and nothing is deleted.
                _le.GetDeleteList(_dictDeleteList);
                if (_dictDeleteList.Count > 0)
                {
                    // The path shown combines the root with the last segment of MediaPath; for an
                    // XMP export rooted at F:\ it reads F:\SMIL.
                    if (MessageBox.Show("Media directory or configuration file already exists." +
                        "\r\nAll existing files in: " + System.IO.Path.Combine(_path.Text, System.IO.Path.GetFileName(_le.MediaPath))
                        + " will be removed!\r\nProceed?",
                        "Warning",
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Warning) == MessageBoxResult.Cancel)
                    {
                        MessageBox.Show("Update aborted", "Status", MessageBoxButton.OK);
                        return;
                    }

                    foreach (KeyValuePair<string, FileType> item in _dictDeleteList)
                    {
                        switch (item.Value)
                        {
                            case FileType.Directory:
                                try
                                {
                                    // The directory is deleted recursively with all its contents.
                                    // The first failure throws and stops the loop, and entries
                                    // already removed stay removed.
                                    System.IO.Directory.Delete(item.Key, true);
                                }
                                catch
                                {
                                    throw new Exception("Cannot delete folder : " + item.Key);
                                }
                                break;

                            case FileType.File:
                                try
                                {
                                    // A read-only file cannot be deleted, so its attributes are
                                    // reset to Normal first, which also clears any other attribute
                                    // flags.
                                    if ((System.IO.File.GetAttributes(item.Key) & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                                        System.IO.File.SetAttributes(item.Key, System.IO.FileAttributes.Normal);

                                    System.IO.File.Delete(item.Key);
                                }
                                catch
                                {
                                    throw new Exception("Cannot delete file : " + item.Key);
                                }
                                break;
                        }
                    }
                }




                // A firmware file found under the application's base directory is used without
                // prompting; the file dialog opens only when none is found.
                _df = DeviceFirmware.Find(AppDomain.CurrentDomain.BaseDirectory, _le.Device, ZennoLix.FenraRia.DeviceControlDriver.ExportMedia.USB);
                if (_df == null)
                {
                    System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
                    ofd.Title = "Select firmware";
                    ofd.Filter = DeviceFirmware.GetExtensionFilter(_le.Device, ZennoLix.FenraRia.DeviceControlDriver.ExportMedia.USB);
                    if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        _df = new DeviceFirmware();
                        _df.File = new System.IO.FileInfo(ofd.FileName);
                        // The chosen file name is shown in the panel and stored in CommonInfo so
                        // other code can read it.
                        CommonInfo.availableFirmware = availableFirmwareContent.Text = _df.File.Name;
                    }
                    else
                        throw new Exception("");
                }
                // For an XMP export the list holds one entry that copies the firmware into the
                // drive root, for example C:\fw\a.bin to F:\a.bin. A false result aborts silently.
                if (!_le.GetExportFirmwareList(_df.File.FullName, _dictCopyList))
                    throw new Exception("");

                UploadManager.Local _cl = new UploadManager.Local(_dictCopyList, "USB export");
                // ShowDialog blocks until the upload window closes, and the copying happens inside
                // that window.
                new UploadManager.Manager(
                     new List<UIElement> { _cl },
                    UploadManager.Manager.ManagerType.Upgrade)
                {
                    ShowInTaskbar = false,
                    Owner = CommonInfo.AM
                }.ShowDialog();
            }
            catch (Exception error)
            {
                // Empty messages are skipped so that silent aborts show nothing.
                if (error.Message.Length > 0)
                {
                    MessageBox.Show(error.Message);
                }
            }
        }

        /// <summary>
        /// Switching back to a model type other than HMP or XMP still leaves the controls enabled
        /// but hides both instruction panels.
        /// </summary>
        private void cbModels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbModels.SelectedItem != null)
            {
                DeviceType _selectedModel = CommonAPI.GetRealModel(cbModels.SelectedItem.ToString());
                btnSelectPath.IsEnabled = true;
                _btnFirmwareUpgrade.IsEnabled = true;
                _password.IsEnabled = true;
                switch (_selectedModel)
                {
                    case DeviceType.HMP:
                        hmpField.Visibility = Visibility.Visible;
                        xmpField.Visibility = Visibility.Collapsed;
                        break;

                    case DeviceType.XMP:
                        hmpField.Visibility = Visibility.Collapsed;
                        xmpField.Visibility = Visibility.Visible;
                        break;

                    default:
                        hmpField.Visibility = Visibility.Collapsed;
                        xmpField.Visibility = Visibility.Collapsed;
                        break;

                }
            }
        }


    }

    /// <summary>
    /// Holds a mutable pair of a display name and a DeviceType.
    /// </summary>
    class ModelItem
    {
        private string uiName;
        private DeviceType type;
        public ModelItem(string uiName, DeviceType type)
        {
            this.uiName = uiName; this.type = type;
        }
        public string Name { get { return uiName; } set { uiName = value; } }
        public DeviceType Type { get { return type; } set { type = value; } }
    }
}
