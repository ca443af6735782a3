/*
 * A WPF control for local USB or CF work: the user picks a target folder and, where it is
 * supported, enters a password, while the control shows export notes or three-step upgrade
 * pictures and text. Update(working mode, device type, access mode) chooses those notes, decides
 * whether the password field is shown, relabels the Next button and then rechecks it.
 * UpdateButtonNext enables Next only when the target folder exists and can be written to; in
 * Upgrade mode it also needs IsFirmwareReady, which the caller sets. Pressing Next raises
 * LocalActionEvent with the folder and password, and SetProgress reports progress back. The chosen
 * folder is saved to ManagerService.Settings.LastUserExportFolder.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using ZennoLix.Panda;
using ZennoLix.Panda.UI;
using System.IO;
using ZennoLix.Utility;

namespace FenraRia.UI.PlayerAccessor.Control_Utility
{
    /// <summary>
    /// LocalManager.xaml 的互動邏輯
    /// </summary>
    public partial class LocalManager : UserControl
    {
        /// <summary>
        /// Raised only from btn_Next_Click, always with ActionMode.Start. With no subscriber,
        /// pressing Next does nothing.
        /// </summary>
        public event LocalActionEventHandler LocalActionEvent;

        // -----------------------------

        WorkingMode mWorkingMode = WorkingMode.Unknown;

        /// <summary>
        /// 初始化
        /// </summary>
        public LocalManager()
        {
            InitializeComponent();

            // 寬度
            this.img_step1.Width = 175;
            this.img_step2.Width = 175;
            this.img_step3.Width = 175;

            // 檢查上次紀錄匯出/升級的資料夾
            if (_checkFolder(ManagerService.Settings.LastUserExportFolder))
            {
                // The last saved folder is reused only if it still exists and can be written to.
                this.tbx_TargetFolderPath.Text = ManagerService.Settings.LastUserExportFolder;
    
            } else {

                // Otherwise the user's Personal (Documents) folder is used. This path is not
                // checked here, so Next can still stay disabled.
                this.tbx_TargetFolderPath.Text = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
        }

        /// <summary>
        /// 選擇本機目標位置
        /// </summary>
        private void btn_SelectDesitnationPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.ShowNewFolderButton = false;
            // Browsing starts from the current target so the user sees where they already are.
            dialog.SelectedPath = this.tbx_TargetFolderPath.Text;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The chained assignment writes the same path to the text box and to the saved
                // setting, then rechecks Next. If the dialog is cancelled, both stay unchanged.
                ManagerService.Settings.LastUserExportFolder = this.tbx_TargetFolderPath.Text = dialog.SelectedPath;
                UpdateButtonNext();
            }
        }

        /// <summary> 韌體檔案檢查</summary>
        public Boolean IsFirmwareReady
        {
            get { return bFirmwareReady; }
            set
            {
                bFirmwareReady = value;
                // Each set rechecks Next, but the flag only matters in Upgrade mode; Export and
                // Config ignore it.
                UpdateButtonNext();
            }
        } Boolean bFirmwareReady = false;

        /// <summary>
        /// 更新按下一步的按鍵
        /// </summary>
        private void UpdateButtonNext()
        {
            // In Unknown or any unlisted mode the button keeps its current state. For example, in
            // Upgrade with a writable folder but IsFirmwareReady false, Next is disabled.
            switch (mWorkingMode)
            {
                case WorkingMode.Export: btn_Next.IsEnabled = _checkTargetFolder(); break;
                case WorkingMode.Upgrade: btn_Next.IsEnabled = IsFirmwareReady && _checkTargetFolder(); break;
                case WorkingMode.Config: btn_Next.IsEnabled = _checkTargetFolder(); break;
                default: return;    // 一律不處理，無法判斷
            }
        }

        /// <summary> 開放可以開始匯出 </summary>
        public void EnableNextButton()
        {
            // This enables Next without the folder or firmware checks.
            btn_Next.IsEnabled = true;
        }

        /// <summary>
        /// 作業模式
        /// </summary>
        /// <param name="W_Mode"></param>
        /// <param name="type"></param>
        /// <param name="A_Mode"></param>
        public void Update(WorkingMode W_Mode, DeviceType type, AccessMode A_Mode)
        {
            // The mode is stored first so that the UpdateButtonNext call at the end uses the new
            // mode.
            mWorkingMode = W_Mode;

            switch (W_Mode)
            {
                case WorkingMode.Export: Update_Export(type, A_Mode); break;
                case WorkingMode.Upgrade: Update_Upgrade(type, A_Mode); break;
                case WorkingMode.Config: Update_Config(type, A_Mode); break;
                // Whether the password field shows is decided again just below, and that decision
                // wins.
                default: HidePasswordField(); break;
            }

            // The password field is shown only when the profile for this mode, device type and
            // access mode supports a password and the mode is not Upgrade. In Upgrade it is always
            // hidden, so Password returns null there.
            if (ProfileAdapter.AccessInfo.GetWorkingInfo(W_Mode).GetMediaInfo(type).GetAccessInfo(A_Mode).IsPasswordSupported && (W_Mode!= WorkingMode.Upgrade))
            {
                ShowPasswordField();
            } else
                HidePasswordField();

            // Only USB and CF relabel the button and the folder title; any other access mode keeps
            // the earlier text.
            switch (A_Mode)
            {
                case AccessMode.USB:
                    btn_Next.Content = "Prepare USB drive";
                    this.tb_title_Targetfolder.Text = "USB";
                    break;
                case AccessMode.CF:
                    btn_Next.Content = "Prepare CF card";
                    this.tb_title_Targetfolder.Text = "CF";
                    break;
            }

            UpdateButtonNext();
        }

        /// <summary>
        /// 【匯出】
        /// </summary>
        /// <param name="type"></param>
        /// <param name="A_Mode"></param>
        private void Update_Export(DeviceType type, AccessMode A_Mode)
        {
            this.gr_Upgrade_Instructions.Visibility = Visibility.Hidden;
            this.sp_ExportInstructions.Visibility = Visibility.Visible;

            // Step 2 starts hidden and is shown only for the families or APIs matched below, while
            // step 1 is always set for USB and CF.
            this.tb_Export_step2.Visibility = Visibility.Hidden;

            if (A_Mode == AccessMode.USB)
            {
                this.tb_Export_step1.Text = "1.   " + Application.Current.FindResource("Text.Export.Usb.Fat32");

                // NMP USB
                if (DeviceTypeUtility.FamilyOfType(type) == DeviceHardwareFamily.ES6425)
                {
                    // The family checks come before the API check, so an ES6425 or SMP862X type
                    // gets its family text even if its API would also match.
                    this.tb_Export_step2.Visibility = Visibility.Visible;
                    this.tb_Export_step2.Text = "2.   " + Application.Current.FindResource("Text.Export.Usb.Nmp");
                }
                else if (DeviceTypeUtility.FamilyOfType(type) == DeviceHardwareFamily.SMP862X)
                { 
                    this.tb_Export_step2.Visibility = Visibility.Visible;
                    this.tb_Export_step2.Text = "2.   " + Application.Current.FindResource("Text.Export.Usb.Hmp");
                }
                else if (DeviceTypeUtility.ApiOfType(type) == DeviceApi.Adapi10 || DeviceTypeUtility.ApiOfType(type) == DeviceApi.Adapi20)
                {
                    this.tb_Export_step2.Visibility = Visibility.Visible;
                    this.tb_Export_step2.Text = "2.   " + Application.Current.FindResource("Text.Export.Usb.Xmp");
                }
                
            }
            else if (A_Mode == AccessMode.CF)
            {
                // Over CF, only the ES6425 family gets a second step.
                this.tb_Export_step1.Text = "1.   " + Application.Current.FindResource("Text.Export.Cf.Fat32");

                // NMP CF
                if (DeviceTypeUtility.FamilyOfType(type) == DeviceHardwareFamily.ES6425)
                {
                    this.tb_Export_step2.Visibility = Visibility.Visible;
                    this.tb_Export_step2.Text = "2.   " + Application.Current.FindResource("Text.Export.Cf.Nmp");
                }
            }
        }

        /// <summary>
        /// 【升級】
        /// </summary>
        /// <param name="type"></param>
        /// <param name="A_Mode"></param>
        private void Update_Upgrade(DeviceType type, AccessMode A_Mode)
        {
            // Upgrade shows the picture grid and hides the export notes, the reverse of
            // Update_Export.
            this.gr_Upgrade_Instructions.Visibility = Visibility.Visible;
            this.sp_ExportInstructions.Visibility = Visibility.Hidden;

            DeviceHardwareFamily family = DeviceTypeUtility.FamilyOfType(type);

            // Only the family and access mode pairs listed here load new instructions. Any other
            // pair, such as ES6425 over USB, keeps the pictures and text from an earlier call or
            // from the XAML.
            switch (family)
            {
                case DeviceHardwareFamily.ES6425:
                    {
                        if (A_Mode == AccessMode.CF) SetNmpCfUpgradeInstructions();
                    }
                    break;
                case DeviceHardwareFamily.SMP862X:
                    {
                        if (A_Mode == AccessMode.USB) SetHmpUsbUpgradeInstructions();
                    }
                    break;
                // SMP863X and SMP864X share the same XMP instructions.
                case DeviceHardwareFamily.SMP863X:
                case DeviceHardwareFamily.SMP864X:
                    {
                        if (A_Mode == AccessMode.USB) SetXmpUsbUpgradeInstructions();
                    }
                    break;
                case DeviceHardwareFamily.SK8855:
                    {
                        if (A_Mode == AccessMode.USB) SetXDSUsbUpgradeInstructions();
                    }
                    break;
                case DeviceHardwareFamily.AML8726M3:
                    {
                        if (A_Mode == AccessMode.USB)
                        {
                            DeviceType x = type;
                            // Only XMP2200, XDS1062 and XDS_2062 have instructions of their own in this
                            // family; other types keep the previous content.
                            switch (x)
                            {
                                case DeviceType.XMP2200: SetXmp2200UsbUpgradeInstructions(); break;
                                case DeviceType.XDS1062: case DeviceType.XDS_2062: SetXDS1062UsbUpgradeInstructions(); break;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Configuration has no instructions of its own: both instruction panels are hidden.
        /// </summary>
        private void Update_Config(DeviceType type, AccessMode A_Mode)
        {
            // Both instruction panels are hidden. The steps already set stay in place, hidden,
            // until Export or Upgrade shows them again.
            this.gr_Upgrade_Instructions.Visibility = Visibility.Hidden;
            this.sp_ExportInstructions.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// NMP/CF設定
        /// </summary>
        private void SetNmpCfUpgradeInstructions()
        {
            // Each Set method fills all three pictures and all three texts, so one call replaces
            // everything an earlier call left behind.
            this.img_step1.Source = ImageResource.UpgradeNmpCf1;
            this.img_step2.Source = ImageResource.UpgradeNmpCf2;
            this.img_step3.Source = ImageResource.UpgradeNmpCf3;
            this.txtStep1desc.Text = Application.Current.FindResource("Text.Upgrade.Local.Nmp.1") as string;
            // Only the step 1 text has "{$ProductName}" replaced with the configured product name;
            // steps 2 and 3 are used as found.
            this.txtStep1desc.Text= this.txtStep1desc.Text.Replace("{$ProductName}", ManagerService.Settings.ProductName);
            this.txtStep2desc.Text = Application.Current.FindResource("Text.Upgrade.Local.Nmp.2") as string;
            this.txtStep3desc.Text = Application.Current.FindResource("Text.Upgrade.Local.Nmp.3") as string;
            
        }

        /// <summary>
        /// HMP/USB設定
        /// </summary>
        private void SetHmpUsbUpgradeInstructions()
        {
            this.img_step1.Source = ImageResource.UpgradeHmpUsb1;
            this.img_step2.Source = ImageResource.UpgradeHmpUsb2;
            this.img_step3.Source = ImageResource.UpgradeHmpUsb3;
            this.txtStep1desc.Text = Application.Current.FindResource("Text.Upgrade.Local.Hmp.1") as string;
            this.txtStep1desc.Text= this.txtStep1desc.Text.Replace("{$ProductName}", ManagerService.Settings.ProductName);
            this.txtStep2desc.Text = Application.Current.FindResource("Text.Upgrade.Local.Hmp.2") as string;
            this.txtStep3desc.Text = Application.Current.FindResource("Text.Upgrade.Local.Hmp.3") as string;
        }
        
        /// <summary>
        /// XMP/USB設定
        /// </summary>
        private void SetXmpUsbUpgradeInstructions()
        {
            this.img_step1.Source = ImageResource.UpgradeXmpUsb1;
            this.img_step2.Source = ImageResource.UpgradeXmpUsb2;
            this.img_step3.Source = ImageResource.UpgradeXmpUsb3;
            this.txtStep1desc.Text = Application.Current.FindResource("Text.Upgrade.Local.Xmp.1") as string;
            this.txtStep1desc.Text = this.txtStep1desc.Text.Replace("{$ProductName}", ManagerService.Settings.ProductName);
            this.txtStep2desc.Text = Application.Current.FindResource("Text.Upgrade.Local.Xmp.2") as string;
            this.txtStep3desc.Text = Application.Current.FindResource("Text.Upgrade.Local.Xmp.3") as string;
        }

        /// <summary>
        /// XDS/USB設定
        /// </summary>
        private void SetXDSUsbUpgradeInstructions()
        {
            this.img_step1.Source = ImageResource.UpgradeXdsUsb1;
            this.img_step2.Source = ImageResource.UpgradeXdsUsb2;
            this.img_step3.Source = ImageResource.UpgradeXdsUsb3;
            this.txtStep1desc.Text = Application.Current.FindResource("Text.Upgrade.Local.Xds.1") as string;
            this.txtStep1desc.Text = this.txtStep1desc.Text.Replace("{$ProductName}", ManagerService.Settings.ProductName);
            this.txtStep2desc.Text = Application.Current.FindResource("Text.Upgrade.Local.Xds.2") as string;
            this.txtStep3desc.Text = Application.Current.FindResource("Text.Upgrade.Local.Xds.3") as string;
        }

        /// <summary>
        /// XMP-2200/USB設定
        /// </summary>
        private void SetXmp2200UsbUpgradeInstructions()
        {
            // XMP2200 reuses the general XMP picture for step 1 but has its own pictures and texts
            // for steps 2 and 3.
            this.img_step1.Source = ImageResource.UpgradeXmpUsb1;
            this.img_step2.Source = ImageResource.UpgradeXmp2200Usb2;
            this.img_step3.Source = ImageResource.UpgradeXmp2200Usb3;
            this.txtStep1desc.Text = Application.Current.FindResource("Text.Upgrade.Local.Xmp2200.1") as string;
            this.txtStep1desc.Text = this.txtStep1desc.Text.Replace("{$ProductName}", ManagerService.Settings.ProductName);
            this.txtStep2desc.Text = Application.Current.FindResource("Text.Upgrade.Local.Xmp2200.2") as string;
            this.txtStep3desc.Text = Application.Current.FindResource("Text.Upgrade.Local.Xmp2200.3") as string;
        }

        /// <summary>
        /// XDS-1062/USB設定
        /// </summary>
        private void SetXDS1062UsbUpgradeInstructions()
        {
            // XDS1062 and XDS_2062 reuse the general XDS pictures for steps 1 and 3; only the step
            // 2 picture and the texts are their own.
            this.img_step1.Source = ImageResource.UpgradeXdsUsb1;
            this.img_step2.Source = ImageResource.UpgradeXds1062Usb2;
            this.img_step3.Source = ImageResource.UpgradeXdsUsb3;
            this.txtStep1desc.Text = Application.Current.FindResource("Text.Upgrade.Local.Xds1062.1") as string;
            this.txtStep1desc.Text = this.txtStep1desc.Text.Replace("{$ProductName}", ManagerService.Settings.ProductName);
            this.txtStep2desc.Text = Application.Current.FindResource("Text.Upgrade.Local.Xds1062.2") as string;
            this.txtStep3desc.Text = Application.Current.FindResource("Text.Upgrade.Local.Xds1062.3") as string;
        }

        #region Password Contorls

        private void DisablePasswordField()
        {
            this.tb_Passwd.IsEnabled = false;
            this.pb_Passwd.IsEnabled = false;
        }

        /// <summary>
        /// This changes only visibility and leaves IsEnabled as it is. Password still returns null,
        /// because it also checks visibility.
        /// </summary>
        private void HidePasswordField()
        {
            this.tb_Passwd.Visibility = Visibility.Hidden;
            this.pb_Passwd.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Showing the field also enables it again, so Password returns the typed text.
        /// </summary>
        private void ShowPasswordField()
        {
            this.tb_Passwd.IsEnabled = true;
            this.pb_Passwd.IsEnabled = true;

            this.tb_Passwd.Visibility = Visibility.Visible;
            this.pb_Passwd.Visibility = Visibility.Visible;
        }

        #endregion

        /// <summary>
        /// This rechecks Next and sets the progress bar back to zero, but the log text and header
        /// from SetProgress stay as they are.
        /// </summary>
        public void Reset()
        {
            UpdateButtonNext();
            this.pbar_Status.Value = 0;
        }

        /// <summary>
        /// 目標位置選取
        /// </summary>
        private void btn_Next_Click(object sender, RoutedEventArgs e)
        {
            if(LocalActionEvent !=null)
                this.LocalActionEvent(this, new LocalActionEventArgs(LocalActionEventArgs.ActionMode.Start, tbx_TargetFolderPath.Text, Password));
        }

        private bool _checkFolder(string path)
        {
            // A folder counts as usable only if it exists and ZennoLix.Utility.File.IsWritableDir
            // accepts it; the existence check comes first.
            if (Directory.Exists(path) && ZennoLix.Utility.File.IsWritableDir( new DirectoryInfo(path) ) ) return true;
            return false;
        }

        private bool _checkTargetFolder()
        {
            return _checkFolder(tbx_TargetFolderPath.Text);
        }

        public string Password
        {
            get
            {
                // Returns null when the field is hidden or disabled, so a password goes out only
                // when the field is in use. A visible but blank field gives an empty string, not
                // null.
                if (pb_Passwd.Visibility != Visibility.Visible || !pb_Passwd.IsEnabled) return null;
                return this.pb_Passwd.Password;
            }
        }

        public void SetProgress(double Percentage, String Message)
        {
            // The header shows only the latest message, while tb_progress_msg keeps every message.
            // Each one gets a line starting with the local long time, and nothing here clears it.
            this.ex_Log.Header = Message;
            this.pbar_Status.Value = Percentage;
            this.tb_progress_msg.Text += DateTime.Now.ToLongTimeString() + " " + Message + Environment.NewLine;  
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {  
            if (this.tbx_TargetFolderPath.Text.Length > 0) _checkTargetFolder();
        }

        public bool IsControlsEnabled
        {
            set
            {
                // This has only a setter. Passing true enables Next without the folder or firmware
                // checks, so UpdateButtonNext or Reset is needed to apply them again.
                pnlParameters.IsEnabled = value;
                btn_Next.IsEnabled = value;
            }
        }
    }

    /// <summary>
    /// 本機作業事件參數
    /// </summary>
    public class LocalActionEventArgs : EventArgs
    {
        public ActionMode Action;
        /// <summary>
        /// StructInformation is a struct, so this field already exists and the constructor can set
        /// its members without creating it.
        /// </summary>
        public StructInformation Information;

        public LocalActionEventArgs(ActionMode mode, String FolderPath, String Passwd)
        {
            // The folder and password are stored exactly as passed; the password may be null when
            // the field is not in use.
            this.Action = mode;
            this.Information.Password = Passwd;
            this.Information.TargetFolder = FolderPath;
        }

        public enum ActionMode        
        {
            Start, Abort
        };

        public struct StructInformation
        {
            public String TargetFolder;
            public String Password;
        }
    }
}
