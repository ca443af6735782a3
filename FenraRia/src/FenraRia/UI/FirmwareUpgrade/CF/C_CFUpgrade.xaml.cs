/*
 * Prepares a CompactFlash card or folder for upgrading the firmware of NMP players. On
 * construction it fills the model list with NMP models only and shows step-by-step instructions.
 * Picking a model enables the destination and upgrade buttons. The upgrade click checks that the
 * destination exists and is writable, builds an NMP_LocalExport for it, and offers to clear files
 * the exporter reports as already present. It then finds a bundled or user-chosen firmware file,
 * asks the exporter which files to write, and hands that list to a modal upload manager window.
 * Any exception on the way ends as a message box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Forms;
using ZennoLix.FenraRia.DeviceControlDriver;
using ZennoLix.Device;
using DeviceType = ZennoLix.Panda.DeviceType;

using FenraRia.UI.DeviceSetting.UploadManager;

namespace FenraRia.UI.FirmwareUpgrade.CF
{
    /// <summary>
    /// Interaction logic for C_CFUpgrade.xaml
    /// </summary>
    public partial class C_CFUpgrade : System.Windows.Controls.UserControl
    {
        public C_CFUpgrade()
        {
            InitializeComponent();
            _btnFirmwareUpgrade.Content = "Prepare firmware upgrade USB drive";
            _btnFirmwareUpgrade.IsEnabled = false;
            _sModel.Text = "Model : ";
            _sPath.Text = "Destination : ";
            // This default destination is shown until the user browses, and it is only validated
            // when the upgrade button is clicked.
            _path.Text = @"F:\";
            availableFirmwareTitle.Text = "Available firmware : ";
            // The shared CommonInfo.availableFirmware is reset along with the label, until the
            // upgrade handler records a chosen firmware.
            availableFirmwareContent.Text = CommonInfo.availableFirmware = "N/A";


            String n_img_step1 = @"\AppData\images\NMP_cf_step1.png";
            String n_img_step2 = @"\AppData\images\NMP_cf_step2.png";
            String n_img_step3 = @"\AppData\images\NMP_cf_step3.png";
            this.n_img_step1.Source = new BitmapImage(new Uri(n_img_step1, UriKind.Relative));
            this.n_img_step2.Source = new BitmapImage(new Uri(n_img_step2, UriKind.Relative));
            this.n_img_step3.Source = new BitmapImage(new Uri(n_img_step3, UriKind.Relative));
            this.n_txt_step1.Text = "Step 1.\nPrepare your CF card using Manager Express.\n\nNote: The card must be formatted using FAT or FAT32. It is recommended that you do not store other files on the card. Do not insert the card into the player yet.\n";
            this.n_txt_step2.Text = "Step 2.\nTurn off the player. Switch it into Maintenance mode by adjusting the DIP switches on the back of the player (These are the same switches used to set the display mode. Make a note of your current settings to restore it later) You will need to connect a VGA monitor to see the on screen status in manitenance mode. Turn on the player, and the screen indicates player \"Probing\" for  CF card.\n";
            this.n_txt_step3.Text = "Step 3.\nWith the player probing, insert the CF card, and the player begins upgrade. Once completed, the player indicates \"Update Complete\". Power down the player and restore your video output settings.\n\nIMPORTANT: DO NOT remove power or CF card before upgrade complete!\n";
            init_models();
        }

        #region function
        /// <summary>
        /// Lists only models that CommonAPI maps to the NMP device type for the current build type.
        /// With none, the whole control is disabled, since nothing could be upgraded.
        /// </summary>
        private void init_models()
        {
            foreach (Model m in CommonAPI.GetModelList(CommonInfo.buildType))
            {
                DeviceType d = CommonAPI.GetRealModel(m.NAME);
                if (d == DeviceType.NMP)
                {
                    cbModels.Items.Add(m.NAME);
                }
            }
            cbModels.Text = "Please select a device model";
            // Browsing stays off until cbModels_SelectionChanged sees a selected model.
            btnSelectPath.IsEnabled = false;
            if (cbModels.Items.Count == 0)
            {
                this.IsEnabled = false;
            }
        }
        #endregion
        #region event handle

        /// <summary>
        /// Steps run in a fixed order, and every early return stops before any files are written.
        /// Deletions already made after the user confirmed are not undone.
        /// </summary>
        private void _btnFirmwareUpgrade_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DeviceFirmware f = null;
                DeviceVersion v = new DeviceVersion("");
                LocalExport u = null;
                Dictionary<String, String> d_files = new Dictionary<String, String>();
                Dictionary<String, FileType> d_delete = new Dictionary<String, FileType>();
                // SelectedItem is non-null here because only cbModels_SelectionChanged enables
                // this button, and it does so only after a selection.
                DeviceType t = CommonAPI.GetRealModel(cbModels.SelectedItem.ToString());
                if (!Directory.Exists(_path.Text))
                {
                    throw new Exception("Directory not found: " + _path.Text);
                }
                try
                {
                    // Write access is probed by creating and removing a file named tmp. Any
                    // failure, whatever its cause, is reported as one message.
                    FileInfo t_FileInfo = new FileInfo(System.IO.Path.Combine(_path.Text, "tmp"));
                    t_FileInfo.Create().Close();
                    t_FileInfo.Delete();
                }
                catch
                {
                    throw new Exception("Cannot write to folder: " + _path.Text);
                }

                // The enum's default value also goes to the NMP exporter; every other type stops
                // here.
                if (t == default(DeviceType) || t == DeviceType.NMP)
                {
                    u = new NMP_LocalExport();
                    u.Device = DeviceType.NMP;
                    u.MediaType = ExportMedia.CompactFlash;
                    u.MediaRoot = _path.Text;
                    // NMP factory mode does not require any password
                    u.NullPassword = true;
                    // Scratch space under the settings' data folder, for example <DataDir>\Tmp.
                    u.TemporaryFolder = System.IO.Path.Combine(Global.Settings.DataDir, "Tmp");
                }
                else {
                    System.Windows.MessageBox.Show("debug: unSupported model in CF Upgrade, work aborted..");
                    return;
                }
               
                // check existing files to be deleted
                u.GetDeleteList(d_delete);
                // ask the user for confirmation to delete the files
                if (d_delete.Count > 0)
                {
                    // Cancel aborts before anything is removed. OK deletes each listed entry, and
                    // the first failure throws, which ends the loop and leaves later entries in
                    // place.
                    if (System.Windows.MessageBox.Show("Media directory or configuration file already exists.\r\n" +
                                "All existing files in: " + System.IO.Path.Combine(_path.Text, System.IO.Path.GetFileName(u.MediaPath)) + " will be removed!\r\n" +
                                "Proceed?", "Warning", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation) == System.Windows.MessageBoxResult.Cancel)
                    {
                        System.Windows.MessageBox.Show("Update aborted", "Status", System.Windows.MessageBoxButton.OK);
                        return;
                    }
                    // do deletion
                    foreach (KeyValuePair<String, FileType> p in d_delete)
                    {
                        switch (p.Value)
                        {
                            case (FileType.Directory):
                                try
                                {
                                    Directory.Delete(p.Key, true);
                                }
                                catch
                                {
                                    throw new Exception("Cannot delete folder : " + p.Key);
                                }
                                break;
                            case (FileType.File):
                                try
                                {
                                    // Read-only files are reset to Normal first because
                                    // File.Delete refuses read-only files.
                                    if ((FileAttributes)(File.GetAttributes(p.Key) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                                    {
                                        File.SetAttributes(p.Key, FileAttributes.Normal);
                                    }
                                    File.Delete(p.Key);
                                }
                                catch
                                {
                                    throw new Exception("Cannot delete file : " + p.Key);
                                }
                                break;
                            // Entries of any other FileType are left in place.
                            default:
                                break;
                        }
                    }
                }

                // A firmware found in the application folder is used first. Only if none is found
                // is the user asked to pick one, filtered to extensions valid for NMP on
                // CompactFlash. Cancelling that dialog ends quietly.
                f = DeviceFirmware.Find(AppDomain.CurrentDomain.BaseDirectory, u.Device, ExportMedia.CompactFlash);
                if (f == null)
                {
                    OpenFileDialog t_OpenFileDialog = new OpenFileDialog();
                    t_OpenFileDialog.Title = "Select firmware";
                    t_OpenFileDialog.Filter = DeviceFirmware.GetExtensionFilter(u.Device, ExportMedia.CompactFlash);
                    if (t_OpenFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return;
                    }
                    f = new DeviceFirmware();
                    f.File = new FileInfo(t_OpenFileDialog.FileName);
                }
                // The exporter fills d_files with the files to produce from the firmware. False
                // means the file is unusable, and nothing is written.
                if (!u.GetExportFirmwareList(f.File.FullName, d_files))
                {
                    System.Windows.MessageBox.Show("Invalid firmware file", Global.Settings.ProductNickname, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return;
                }

                // The label and the shared CommonInfo value both record the chosen firmware's file
                // name.
                CommonInfo.availableFirmware = availableFirmwareContent.Text = f.File.Name;

                DeviceSetting.UploadManager.Local t_Local = new DeviceSetting.UploadManager.Local(d_files, "CF export");
                List<System.Windows.UIElement> ls = new List<System.Windows.UIElement>();
                ls.Add(t_Local);
                // The transfer window is modal and owned by CommonInfo.AM, so this handler returns
                // only after it closes.
                DeviceSetting.UploadManager.Manager t_LocalTransfer = new DeviceSetting.UploadManager.Manager(ls, DeviceSetting.UploadManager.Manager.ManagerType.Upgrade);
                t_LocalTransfer.ShowInTaskbar = false;
                t_LocalTransfer.Owner = CommonInfo.AM;
                t_LocalTransfer.ShowDialog();
            }
            catch (Exception ex)
            {
                // Exceptions with an empty message are dropped silently. All others, including the
                // messages thrown above, are shown as they are.
                if (ex.Message.Length > 0) System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The display is 35 plus 110 pixels shorter than the control, clamped at zero, and 10
            // pixels narrower. For example, a 500 high by 400 wide control gives a display 355
            // high and 390 wide.
            _display.Height = Math.Max(0, e.NewSize.Height - 35 - 110);
            _display.Width = e.NewSize.Width - 10;
        }

        private void btnSelectPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog t_FolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            t_FolderBrowserDialog.ShowNewFolderButton = false;
            if (t_FolderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _path.Text = t_FolderBrowserDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Picking a model enables both buttons and shows the NMP-specific panel only for NMP
        /// models. A null selection changes nothing, so the buttons keep their current state.
        /// </summary>
        private void cbModels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbModels.SelectedItem != null)
            {
                this._btnFirmwareUpgrade.IsEnabled = true;
                DeviceType t_ModelType = CommonAPI.GetRealModel(cbModels.SelectedItem.ToString());
                switch (t_ModelType)
                {
                    case DeviceType.NMP:
                        nmpField.Visibility = Visibility.Visible;
                        break;
                    default:
                        nmpField.Visibility = Visibility.Collapsed;
                        break;
                }
                btnSelectPath.IsEnabled = true;
            }
        }
        #endregion
    }
}
