/*
 * A WPF user control that exports content, upgrades firmware or applies configuration to players,
 * either by copying files into a local removable-storage folder or by queuing jobs over the
 * network. The host calls SetWorkingMode and SetExportDatas to set the mode, model and files; the
 * child selectors then raise events that update CurrentModel, CurrentAccessMode and the right-hand
 * page. A local action first deletes the files LocalAdapter lists for the model's API on the UI
 * thread, then copies a source-to-destination map on a BackgroundWorker whose progress returns
 * through UpdateLocalMessage. A network action hands device Guids to PlayerAdapter and shows a
 * dialog for devices that could not take a job. EnableUtilityControls locks or unlocks the child
 * controls and raises PlayerAccessorEvent so the host can follow the busy state.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ZennoLix.Panda;
using ZennoLix.Panda.Controls;
using MessageBoxResult = System.Windows.MessageBoxResult;
using ZennoLix.Device;
using FenraRia.UI.PlayerAccessor.Control_Utility;

namespace FenraRia.UI.PlayerAccessor
{
    /// <summary>
    /// PlayerAccessor.xaml 的互動邏輯
    /// </summary>
    public partial class PlayerAccessor : UserControl
    {
        /// <summary>
        /// Export files keyed by path; CheckExportList passes each key to File.Exists, so the keys
        /// must be source file paths.
        /// </summary>
        private Dictionary<string, DeviceFile> ExportList;
        private Dictionary<string, DeviceFile> PlaylistList;
        /// <summary>
        /// Union of ExportList and PlaylistList built in SetExportDatas, with the playlist entry
        /// kept on a duplicate key; both local and network export send this dictionary rather than
        /// ExportList.
        /// </summary>
        private Dictionary<string, DeviceFile> TotalExportList;

        /// <summary>
        /// Holds the enum's default value until SetWorkingMode assigns it, and SelectModel reads it
        /// to find the profile's media info.
        /// </summary>
        WorkingMode CurrentWorkingMode;
        DeviceType CurrentModel = DeviceType.Cabby;
        AccessMode CurrentAccessMode = AccessMode.Network;
        /// <summary>
        /// The child controls are created once and moved in and out of the named layout hosts, so
        /// their state survives page and mode changes.
        /// </summary>
        Control_Utility.ModelSelector mModelSelector = new Control_Utility.ModelSelector();
        Control_Utility.AccessModeSelector mAccessModeSelector = new Control_Utility.AccessModeSelector();
        Control_Utility.ExportContent mExportContent = new Control_Utility.ExportContent();
        Control_Utility.FirmwareSelector mFirmwareSelector = new Control_Utility.FirmwareSelector();
        Control_Utility.NetworkManager mNetworkManager = new Control_Utility.NetworkManager();
        Control_Utility.LocalManager mLocalManager = new Control_Utility.LocalManager();
        /// <summary>
        /// Set by SetExportDatas; local export passes it to the copy list and network export uses
        /// it to verify and configure aspect ratio.
        /// </summary>
        string CurrentAspectRatio = string.Empty;
        /// <summary>
        /// Guids from the most recent network action other than AllDone or Abort;
        /// UpgradeConfirmPrompt reads this field, so it must be assigned before that prompt runs.
        /// </summary>
        Guid[] PreProcessDeviceListUuids;
        public PlayerAccessor()
        {
            InitializeComponent();
            // Runs after InitializeComponent because the named hosts such as _SettingMode and
            // _Model only exist once the XAML is loaded.
            Init_ChildControls();
        }
        private void Init_ChildControls()
        {
            // Only the access mode and model selectors are placed here; _ExtraInfo is filled by
            // SetWorkingMode and _right by ChangePage.
            _SettingMode.Child = mAccessModeSelector;
            mAccessModeSelector.ModeChangedEvent += new Control_Utility.ModeChangedEventHandler(mAccessMode_ModeChangedEvent);
            _Model.Child = mModelSelector;
            mModelSelector.ModelPreviewChangedEvent += new Control_Utility.ModelPreviewChangedEventHandler(mModelSelector_ModelChangedEvent);
            mFirmwareSelector.FirmwareChangedEvent += new Control_Utility.FirmwareChangedEventHandler(mFirmwareSelector_FirmwareChangedEvent);

            this.mLocalManager.LocalActionEvent += new Control_Utility.LocalActionEventHandler(LocalActionEventHandler);
            this.mNetworkManager.NetworkActionEvent += new Control_Utility.NetworkActionEventHandler(NetworkActionEventHandler);
        }
        /// <summary>
        /// Tries to apply the previewed model; if SelectModel fails, the previous CurrentModel is
        /// applied again so the selector and player filter go back to the last model that worked.
        /// </summary>
        private void mModelSelector_ModelChangedEvent(object sender, Control_Utility.ModelPreviewChangedEventArgs e)
        {
            if (SelectModel(e.Type))
            {
                CurrentModel = e.Type;
            }
            else
            {
                SelectModel(CurrentModel);
            }
        }
        /// <summary>
        /// Records the mode, swaps the right page, and refreshes the firmware file filter from the
        /// profile for the current working mode, model and new access mode.
        /// </summary>
        private void mAccessMode_ModeChangedEvent(object sender, Control_Utility.ModeChangedEventArgs e)
        {
            CurrentAccessMode = e.Mode;
            ChangePage(e.Mode);
            FilterInfo filter = ProfileAdapter.AccessInfo.GetWorkingInfo(CurrentWorkingMode).GetMediaInfo(CurrentModel).GetAccessInfo(e.Mode).Filter;
            mFirmwareSelector.UpdateFilter(CurrentModel, filter);
        }
        /// <summary>
        /// Firmware counts as ready only for a non-empty path; both managers get the same flag so
        /// whichever page is showing can enable its action.
        /// </summary>
        private void mFirmwareSelector_FirmwareChangedEvent(object sender, Control_Utility.FirmwareChangedEventArgs e)
        {
            bool flag = false;
            if (e.FirmwarePath != string.Empty)
            {
                flag = true;
            }
            mLocalManager.IsFirmwareReady = flag;
            mNetworkManager.IsFirmwareReady = flag;
        }
        /// <summary>
        /// A new BackgroundWorker is made for each action, so its three handlers are attached
        /// exactly once. Export first asks about missing source files, Upgrade goes straight on,
        /// and no other working mode has a case here. Exceptions thrown synchronously by the
        /// checks, the deletion or the copy-list building are shown as both log and dialog, and the
        /// controls are unlocked.
        /// </summary>
        private void LocalActionEventHandler(object sender, Control_Utility.LocalActionEventArgs e)
        {
            try
            {
                string TargetFolder = e.Information.TargetFolder;
                BackgroundWorker bgw_CopyFiles = new BackgroundWorker();
                bgw_CopyFiles.WorkerReportsProgress = true;
                bgw_CopyFiles.WorkerSupportsCancellation = true;
                bgw_CopyFiles.DoWork += new DoWorkEventHandler(bgw_CopyFiles_DoWork);
                bgw_CopyFiles.ProgressChanged += new ProgressChangedEventHandler(bgw_CopyFiles_ProgressChanged);
                bgw_CopyFiles.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgw_CopyFiles_RunWorkerCompleted);

                switch (this.CurrentWorkingMode)
                {
                    case WorkingMode.Export:
                        if (PromptExportFileLost(ExportList) == MessageBoxResult.OK)
                        {
                            LocalExport(bgw_CopyFiles, e);
                        }
                        break;
                    case WorkingMode.Upgrade:
                        LocalUpgrade(bgw_CopyFiles, e);
                        break;
                }
            }
            catch (Exception ex)
            {
                this.UpdateLocalMessage(0, new ProgressResult(ex.Message, ex.Message));
                this.EnableUtilityControls(true);
            }
        }
        /// <summary>
        /// Returns false only when LocalAdapter reports the folder as not clean and the user closes
        /// the warning with anything other than OK; a clean folder returns true without a dialog.
        /// </summary>
        private bool CheckFolderClean(string TargetFolder)
        {
            if (!LocalAdapter.IsFolderClean(CurrentModel, TargetFolder))
            {
                MessageBoxResult Result = ZennoLix.Panda.Controls.MessageBox.Show((Application.Current.FindResource("Text.CleanRemovableStorage.1") as string) + System.Environment.NewLine
                    + (Application.Current.FindResource("Text.CleanRemovableStorage.2")) + System.Environment.NewLine
                    + (Application.Current.FindResource("Text.CleanRemovableStorage.3")) + System.Environment.NewLine,
                    MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);

                if (Result != MessageBoxResult.OK )
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Collects every key of ExportDic whose file is missing; an empty dictionary or one with
        /// all files present yields an empty array.
        /// </summary>
        public string[] CheckExportList(Dictionary<string, DeviceFile> ExportDic)
        {
            List<string> notFoundList = new List<string>();
            string key;
            foreach (KeyValuePair<string, DeviceFile> pair in ExportDic)
            {
                key = pair.Key;
                if (!File.Exists(key))
                {
                    notFoundList.Add(key);
                }
            }
            return notFoundList.ToArray();
        }
        /// <summary>
        /// Compares the needed size with the free space of the drive whose root equals the folder's
        /// root, e.g. "E:\Media" has root "E:\"; needing 500 MB with 200 MB free shows the warning
        /// and returns false. If no listed drive matches the root, the method returns true.
        /// </summary>
        private bool CheckDriveSize(string TargetFolder, long size)
        {
            string RootDir = Directory.GetDirectoryRoot(TargetFolder);
            foreach (DriveInfo Drive in DriveInfo.GetDrives())
            {
                if (Drive.RootDirectory.FullName == RootDir && size > Drive.AvailableFreeSpace)
                {
                    ZennoLix.Panda.Controls.MessageBox.Show("There is not enough space on selected drive, please remove some files and retry.", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Runs after DoWork ends, including its early return after a copy error, so controls are
        /// unlocked and the local page reset whether the copy finished or not.
        /// </summary>
        private void bgw_CopyFiles_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.EnableUtilityControls(true);
            this.mLocalManager.Reset();
        }
        /// <summary>
        /// BackgroundWorker raises ProgressChanged through the synchronization context captured
        /// when the work started, which here is the UI thread, so the control can be updated
        /// directly.
        /// </summary>
        private void bgw_CopyFiles_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            UpdateLocalMessage(e.ProgressPercentage, e.UserState as ProgressResult);
        }
        /// <summary>
        /// The log line always goes to the progress display; a dialog appears only when Message is
        /// not null. Note that ProgressResult takes the log first and the message second.
        /// </summary>
        private void UpdateLocalMessage(int progress, ProgressResult result)
        {

            mLocalManager.SetProgress(progress, result.Log);

            if (result.Message != null)
            {
                System.Windows.MessageBox.Show(result.Message);
            }
        }
        /// <summary>
        /// The argument is a source-to-destination path map. Progress is computed from the count
        /// before the current copy, so four copies report 0, 25, 50 and 75, then a final 100.
        /// Entries whose source equals the destination or whose source file is missing are skipped
        /// without counting, so the final 100 and "Files copied." appear only when every entry was
        /// copied. The first failed copy reports progress 0 with "Copy failed" as the dialog text
        /// and ends the work.
        /// </summary>
        private void bgw_CopyFiles_DoWork(object sender, DoWorkEventArgs e)
        {
            Dictionary<string, string> dic = e.Argument as Dictionary<string, string>;

            BackgroundWorker worker = sender as BackgroundWorker;
            if (worker == null) { return; }

            int index = 0;

            foreach (KeyValuePair<string, string> item in dic)
            {
                // Integer division truncates, e.g. index 1 of 3 entries gives 33.
                int progress = (index * 100 / dic.Count);
                string src = item.Key;
                string des = item.Value;

                if (!src.Equals(des))
                {
                    if (File.Exists(src))
                    {
                        try
                        {
                            // File.Copy does not create missing directories, so the destination
                            // folder is created first.
                            DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(des));

                            if (!dir.Exists)
                                dir.Create();

                            // Overwrite is true, so an existing destination file is replaced.
                            File.Copy(src, des, true);

                            index++;
                            worker.ReportProgress(progress, new ProgressResult("Copied from [" + src + "] → [" + des + "]", null));
                            if (index == dic.Count)
                                worker.ReportProgress(100, new ProgressResult("Files copied.", null));

                        }
                        catch (Exception ex)
                        {
                            worker.ReportProgress(0, new ProgressResult(ex.Message, "Copy failed"));
                            return;
                        }
                    }
                }

            }



        }
        /// <summary>
        /// Order of steps: require a firmware path, check free space for the firmware file, confirm
        /// an unclean folder, lock the controls, delete old device files, then build the copy list
        /// and start the worker. A return before EnableUtilityControls(false) leaves the controls
        /// as they were; a failed deletion unlocks them again.
        /// </summary>
        private void LocalUpgrade(BackgroundWorker bgw_worker, Control_Utility.LocalActionEventArgs e)
        {

            string TargetFolder = e.Information.TargetFolder;
            string LocalFirmware = mFirmwareSelector.FirmwarePath;
            string Password = e.Information.Password;

            // An empty firmware path ends the action without any message.
            if (LocalFirmware.Length <= 0)
                return;

            // Only the firmware file's own size is checked against the drive's free space.
            if (!CheckDriveSize(TargetFolder, (new FileInfo(LocalFirmware)).Length))
                return;

            if (!CheckFolderClean(TargetFolder))
                return;


            EnableUtilityControls(false);

            if (!DeleteFiles(DeviceTypeUtility.ApiOfType(CurrentModel), TargetFolder))
            {
                EnableUtilityControls(true);
                return;
            }

            string[] param = { Password, TargetFolder, LocalFirmware };

            Dictionary<string, string> CopyList = LocalAdapter.GetUpgradeCopyList(CurrentModel, CurrentAccessMode, param);

            if (CopyList != null)
                bgw_worker.RunWorkerAsync(CopyList);
        }
        /// <summary>
        /// Same order as LocalUpgrade, but the free-space check uses the total size of the export
        /// files, and the copy list is built from TotalExportList with a flag telling LocalAdapter
        /// whether the target is CF storage.
        /// </summary>
        private void LocalExport(BackgroundWorker bgw_worker, Control_Utility.LocalActionEventArgs e)
        {
            string TargetFolder = e.Information.TargetFolder;
            if (!CheckDriveSize(TargetFolder, mExportContent.TotalExportFilesSize))
                return;

            if (!CheckFolderClean(TargetFolder))
                return;

            EnableUtilityControls(false);

            if (!DeleteFiles(DeviceTypeUtility.ApiOfType(CurrentModel), TargetFolder))
            {
                EnableUtilityControls(true);
                return;
            }


            Dictionary<string, string> ContentConvert = LocalAdapter.GetExportCopyList(
                CurrentModel,
                mAccessModeSelector.CurrentMode == AccessMode.CF,
                TotalExportList,
                TargetFolder,
                e.Information.Password,
                CurrentAspectRatio);

            // The saved string is read back by UpdateAccessModeSelector to preselect this mode; it
            // is written before the copy runs, and network export stores "LAN" instead.
            if (mAccessModeSelector.CurrentMode == AccessMode.CF)
            {
                ManagerService.Settings.LastUserExportMode = "CF";
            }
            else if (mAccessModeSelector.CurrentMode == AccessMode.USB)
            {
                ManagerService.Settings.LastUserExportMode = "USB";
            }

            if (ContentConvert != null)
                bgw_worker.RunWorkerAsync(ContentConvert);
        }

        /// <summary>
        /// Runs synchronously on the UI thread before any copy starts. The divisor is the file
        /// count plus two, so three files report 20, 40 and 60, and the folder removal reports 80.
        /// The loop stops at the first file that cannot be deleted, and the folder step is then
        /// skipped.
        /// </summary>
        private bool DeleteFiles(DeviceApi api, string usbMessStoragePath)
        {
            string[] DeleteList = LocalAdapter.GetDeleteFiles(api, usbMessStoragePath);

            bool isDeleteSucceed = true;
            int idx = 0;
            int progress = 0;
            int totalFiles = DeleteList.Length + 2;
            foreach (string deleteItem in DeleteList)
            {
                try
                {
                    // File.Delete fails on a read-only file, so that attribute is cleared first.
                    if ((File.GetAttributes(deleteItem) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        File.SetAttributes(deleteItem, FileAttributes.Normal);
                    }

                    File.Delete(deleteItem);

                    idx++;
                    progress = idx * 100 / totalFiles;
                    UpdateLocalMessage(progress, new ProgressResult("File deleted : [" + deleteItem + "] ", null));
                }
                catch (Exception e)
                {
                    UpdateLocalMessage(progress, new ProgressResult(e.Message, null));
                    isDeleteSucceed = false;
                    break;
                }
            }

            string DeletePath = string.Empty;

            if (isDeleteSucceed)
            {
                // Adapi10 and Adapi20 clear the SMIL folder, LanModeApi clears Sync\media; for any
                // other API DeletePath stays empty, Directory.Exists returns false for it and
                // nothing is removed.
                if (api == DeviceApi.Adapi10 || api == DeviceApi.Adapi20)
                    DeletePath = Path.Combine(usbMessStoragePath, "SMIL");

                if (api == DeviceApi.LanModeApi)
                {
                    string SyncPath = Path.Combine(usbMessStoragePath, "Sync");
                    DeletePath = Path.Combine(SyncPath, "media");
                }
                try
                {
                    // The recursive flag removes the folder together with all its contents.
                    if (Directory.Exists(DeletePath))
                        Directory.Delete(DeletePath, true);

                    idx++;
                    progress = idx * 100 / totalFiles;
                    UpdateLocalMessage(progress, new ProgressResult("Folder deleted : [" + DeletePath + "] ", null));
                }
                catch (Exception e)
                {
                    isDeleteSucceed = false;
                    UpdateLocalMessage(progress, new ProgressResult(e.Message, null));
                    UpdateLocalMessage(progress, new ProgressResult("Folder delete failed [" + DeletePath + "] ", null));
                }
            }

            // The final report resets progress to 0; only the failure result carries a Message, so
            // only a failure opens a dialog.
            if (!isDeleteSucceed)
                UpdateLocalMessage(0, new ProgressResult("File delete failed", "Deletion failed. Please terminate related program and try again."));
            else
                UpdateLocalMessage(0, new ProgressResult("File deletion complete. ", null));

            return isDeleteSucceed;
        }
        #region Add Job
        /// <summary>
        /// AllDone unlocks the controls. Abort cancels the jobs of the given devices and unlocks
        /// only when no player is executing or pending. Every other action stores the device Guids,
        /// but only Start queues work; each branch returns the Guids that could not get a job.
        /// </summary>
        private void NetworkActionEventHandler(object sender, Control_Utility.NetworkActionEventArgs e)
        {
            if (e.Action == Control_Utility.NetworkActionEventArgs.ActionMode.AllDone)
            {
                EnableUtilityControls(true);
                return;
            }

            if (e.Action == Control_Utility.NetworkActionEventArgs.ActionMode.Abort)
            {
                Control_Utility.PlayerAdapter.CancelJob(e.Information.DeviceGuids);
                int NoOfExecViewer = ManagerService.PlayerManager.PlayerExecutingCount + ManagerService.PlayerManager.PlayerPendingCount;
                if (NoOfExecViewer == 0)
                    EnableUtilityControls(true);

                return;
            }

            this.PreProcessDeviceListUuids = e.Information.DeviceGuids;

            if (e.Action == Control_Utility.NetworkActionEventArgs.ActionMode.Start)
            {
                EnableUtilityControls(false);

                // Starts empty so that a cancelled prompt, or a mode with no case, produces no
                // failure dialog.
                Guid[] FailedUuids = new Guid[] { };

                switch (e.Information.Work)
                {
                    case WorkingMode.Export:
                        if (PromptExportFileLost(ExportList) == MessageBoxResult.OK)
                        {
                            FailedUuids = Control_Utility.PlayerAdapter.Export(this.PreProcessDeviceListUuids, TotalExportList);

                            ManagerService.Settings.LastUserExportMode = "LAN";

                            // The aspect-ratio step runs only when the first player status entry
                            // is of type Cabby; the Guids returned by VerifyAspectRatio then get a
                            // configure job that sets "aspect_ratio" to CurrentAspectRatio.
                            if (ManagerService.PlayerManager.PlayerStatus.Count > 0 && ManagerService.PlayerManager.PlayerStatus[0].Type == DeviceType.Cabby)
                            {
                                Guid[] ARFailedUuids = Control_Utility.PlayerAdapter.VerifyAspectRatio(this.PreProcessDeviceListUuids, CurrentAspectRatio);

                                Dictionary<string, string> Settings = new Dictionary<string, string>();
                                Settings.Add("aspect_ratio", CurrentAspectRatio);
                                Control_Utility.PlayerAdapter.Configure(Control_Utility.NetworkActionEventArgs.ActionMode.Start, ARFailedUuids, Settings);
                            }
                        }
                        else
                            EnableUtilityControls(true);
                        break;

                    case WorkingMode.Config:
                        FailedUuids = Control_Utility.PlayerAdapter.Configure(e.Action, this.PreProcessDeviceListUuids, e.Information.ConfigSettings);
                        break;

                    case WorkingMode.Upgrade:
                        if (UpgradeConfirmPrompt())
                            FailedUuids = Control_Utility.PlayerAdapter.Upgrade(e.Action, this.PreProcessDeviceListUuids, this.mFirmwareSelector.FirmwarePath);
                        else
                            EnableUtilityControls(true);
                        break;
                }


                // Failed devices are listed in a dialog, and the controls are unlocked only if no
                // job is still executing or pending.
                if (FailedUuids.Length > 0)
                {
                    this.PromptAddJobFail(FailedUuids, CurrentWorkingMode);
                    int NoOfExecViewer = ManagerService.PlayerManager.PlayerExecutingCount + ManagerService.PlayerManager.PlayerPendingCount;
                    if (NoOfExecViewer == 0)
                        EnableUtilityControls(true);
                }
            }
        }

        /// <summary>
        /// Returns OK without a dialog when every source file exists; otherwise lists each missing
        /// path on its own line and returns the user's OK or Cancel.
        /// </summary>
        public MessageBoxResult PromptExportFileLost(Dictionary<string, DeviceFile> ExportDic)
        {
            string[] missingFile = CheckExportList(ExportDic);
            if (missingFile.Length > 0)
            {
                string notFoundMessage = string.Empty;
                foreach (string item in missingFile)
                {
                    notFoundMessage = notFoundMessage + item + "\n";
                }

                return ZennoLix.Panda.Controls.MessageBox.Show("Files not found.\n" + notFoundMessage + "\r\nPress OK to proceed ignore missing files, press cancel to abort export.", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }

            return MessageBoxResult.OK;
        }

        /// <summary>
        /// Warns in red when any selected device of family SNAP1 or SNAIL1 has firmware below
        /// 1.4.7; for example "1.4.6" sets the warning while "1.5.0" does not, and firmware that
        /// does not parse is skipped. Returns true only when the dialog closes with a true
        /// DialogResult; a null result counts as false.
        /// </summary>
        private bool UpgradeConfirmPrompt()
        {
            bool IsNeedWarn = false;
            List<Control_Utility.Device> DeviceList = GetDeviceList(this.PreProcessDeviceListUuids);

            foreach (Control_Utility.Device Dev in DeviceList)
            {
                if (DeviceTypeUtility.FamilyOfType(Dev.TYPE) == DeviceHardwareFamily.SNAP1 ||
                    DeviceTypeUtility.FamilyOfType(Dev.TYPE) == DeviceHardwareFamily.SNAIL1)
                {
                    DeviceVersion firmwareVer = DeviceVersion.Parse(Dev.Firmware);

                    if (firmwareVer == null)
                        continue;

                    if (firmwareVer < DeviceVersion.Parse("1.4.7"))
                    {
                        IsNeedWarn = true;
                        break;
                    }
                }
            }

            Control_Utility.WDevicePromptMessage DeviceMessage = new Control_Utility.WDevicePromptMessage(DeviceList);
            DeviceMessage.Title = "Continue to update?";

            DeviceMessage.txB_msg.Text = (Application.Current.FindResource("Text.Upgrade.Network.WarningBeforeStart") as string) + " " + this.mFirmwareSelector.FirmwarePath;
            DeviceMessage.txB_confirm.Foreground = IsNeedWarn ? Brushes.Red : Brushes.Black;
            DeviceMessage.txB_confirm.Text = (IsNeedWarn ? "All players with firmware version earlier than 1.4.7, its contents will be erased after firmware update and playback may not resume. Please resend schedule if player stay at black screen after update.\n" : string.Empty) + "Continue to update?";
            DeviceMessage.ShowInTaskbar = false;
            DeviceMessage.Owner = Window1.Instance;
            DeviceMessage.ShowDialog();

            return DeviceMessage.DialogResult ?? false;
        }

        /// <summary>
        /// true sends AllDone and false sends working; the initial Abort value is always
        /// overwritten. Only the manager currently shown in _right is toggled, and the selectors
        /// are always set to the same state.
        /// </summary>
        private void EnableUtilityControls(bool flag)
        {
            PlayerAccessorEventArgs.ActionMode mode = PlayerAccessorEventArgs.ActionMode.Abort;

            if (flag)
                mode = PlayerAccessorEventArgs.ActionMode.AllDone;
            else
                mode = PlayerAccessorEventArgs.ActionMode.working;


            if(PlayerAccessorEvent != null)
                PlayerAccessorEvent(this, new PlayerAccessorEventArgs(mode));

            // Network
            if (_right.Child == mNetworkManager)
            {
                mNetworkManager.IsButtonsEnabled = flag;
            }
            else if (_right.Child == mLocalManager)
            {
                mLocalManager.IsControlsEnabled = flag;
            }

            mAccessModeSelector.IsEnabled = flag;
            mModelSelector.IsEnabled = flag;
            mFirmwareSelector.IsEnabled = flag;


        }

        /// <summary>
        /// Shows an OK-only dialog listing the devices whose Guids could not get a job; an empty
        /// array shows nothing.
        /// </summary>
        private void PromptAddJobFail(Guid[] failedUuids, WorkingMode mode)
        {
            if (failedUuids.Length == 0)
            {
                return;
            }


            List<Control_Utility.Device> DeviceList = GetDeviceList(failedUuids);

            Control_Utility.WDevicePromptMessage DeviceMessage = new Control_Utility.WDevicePromptMessage(DeviceList);
            DeviceMessage.Title = Application.Current.FindResource("Header.Warning") as string;

            DeviceMessage.txB_msg.Text = "At least one of the players you selected is not accessible:";
            DeviceMessage.btnOkCancel.CancelButtonVisibility = false;
            DeviceMessage.txB_confirm.Text = "Press OK for further proceed";
            DeviceMessage.ShowInTaskbar = false;
            DeviceMessage.Owner = Window1.Instance;
            DeviceMessage.ShowDialog();
        }

        /// <summary>
        /// For each Guid, takes the first player status with the same Uuid; Guids with no status
        /// are dropped, and the result follows the input order.
        /// </summary>
        private static List<Control_Utility.Device> GetDeviceList(Guid[] failedUuids)
        {
            List<Control_Utility.Device> dList = new List<Control_Utility.Device>();

            foreach (Guid uuid in failedUuids)
            {
                foreach (PlayerStatus pStatus in ManagerService.PlayerManager.PlayerStatus)
                {
                    if (pStatus.Uuid == uuid)
                    {
                        dList.Add(new Control_Utility.Device(pStatus));
                        break;
                    }
                }
            }

            return dList;
        }
        #endregion
        /// <summary>
        /// Export File Setting
        /// </summary>
        /// <param name="PlaylistData">Playlist List</param>
        /// <param name="ExportData">Export File List</param>
        /// <param name="ContentFileList">Content File List</param>
        public void SetExportDatas(Dictionary<string, DeviceFile> PlaylistData, Dictionary<string, DeviceFile> ExportData, string[] ContentFileList, string AspectRatio)
        {
            ExportList = ExportData;
            PlaylistList = PlaylistData;

            TotalExportList = new Dictionary<string, DeviceFile>(ExportList);
            foreach (KeyValuePair<string, DeviceFile> pair in PlaylistList)
            {
                if (TotalExportList.ContainsKey(pair.Key))
                    TotalExportList.Remove(pair.Key);
                TotalExportList.Add(pair.Key, pair.Value);
            }

            mExportContent.SetFileInfos(PlaylistList, ExportData, ContentFileList);

            this.CurrentAspectRatio = AspectRatio;
        }
        /// <summary>
        /// Mode and model are stored and the available models set before SelectModel, because
        /// SelectModel checks availability and reads CurrentWorkingMode to find the profile. Export
        /// hides the model selector and shows the export content, Config hides the extra area, and
        /// Upgrade shows the firmware selector there.
        /// </summary>
        public void SetWorkingMode(WorkingMode mode, DeviceType type)
        {
            this.CurrentWorkingMode = mode;
            this.CurrentModel = type;

            mNetworkManager.SetWorkingMode(this.CurrentWorkingMode);

            List<DeviceType> AvailableModels = ProfileAdapter.AccessInfo.GetWorkingInfo(mode).SupportedModels;
            mModelSelector.SetAvailableModels(AvailableModels);

            if (!SelectModel(type))
            {
                System.Windows.MessageBox.Show("Model Filter setting failed");
            }

            switch (mode)
            {
                case WorkingMode.Export:
                    mModelSelector.Selectable = false;
                    this._Model.Visibility = Visibility.Collapsed;
                    this._ExtraInfo.Child = mExportContent;
                    this._ExtraInfo.Visibility = Visibility.Visible;
                    break;
                case WorkingMode.Config:
                    mModelSelector.Selectable = true;
                    this._Model.Visibility = Visibility.Visible;
                    this._ExtraInfo.Visibility = Visibility.Collapsed;
                    break;
                case WorkingMode.Upgrade:
                    mModelSelector.Selectable = true;
                    this._Model.Visibility = Visibility.Visible;
                    this._ExtraInfo.Child = mFirmwareSelector;
                    this._ExtraInfo.Visibility = Visibility.Visible;
                    break;
            }
        }
        /// <summary>
        /// The local manager is updated with the current mode, model and access mode before it is
        /// shown; the network manager is shown as it is.
        /// </summary>
        private void ChangePage(AccessMode mode)
        {
            if (mode == AccessMode.Network)
            {
                _right.Child = mNetworkManager;
            }
            else
            {
                mLocalManager.Update(this.CurrentWorkingMode, this.CurrentModel, mode);
                _right.Child = mLocalManager;
            }
        }
        private enum ConfigStateMode : int
        {
            SelectPlayer = 0,
            EditConfig = 1
        }

        /// <summary>
        /// An unavailable model is replaced by the selector's first menu item before the player
        /// filter is set. Returns false when the filter cannot be set or the profile has no media
        /// info; in the second case CurrentModel and the selectors have already moved to the new
        /// model.
        /// </summary>
        public bool SelectModel(DeviceType type)
        {
            DeviceType selected = DeviceType.Adpack080;
            if (mModelSelector.IsAvailableModel(type))
            {
                selected = type;
            }
            else
            {
                selected = mModelSelector.FirstModelMenuItem;
            }

            bool IsSetSucceed = ManagerService.PlayerManager.SetModelFilter(selected);

            if (IsSetSucceed)
            {
                CurrentModel = selected;
                mModelSelector.SelectModel(selected);
                mNetworkManager.UpdateModel(selected);
                MediaInfos infos = ProfileAdapter.AccessInfo.GetWorkingInfo(CurrentWorkingMode).GetMediaInfo(CurrentModel);
                if (infos != null)
                {
                    UpdateAccessModeSelector(infos);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps the saved export mode string to an access mode, with anything unrecognised,
        /// including empty, becoming Network. If the model's media info does not offer that mode,
        /// the selector falls back to its first mode and the filter is taken from that mode; the
        /// right page is switched only when the saved mode was accepted.
        /// </summary>
        private void UpdateAccessModeSelector(MediaInfos info)
        {
            AccessMode LastAccessMode = AccessMode.Unknown;
            string LastAccessString = ManagerService.Settings.LastUserExportMode;
            switch (LastAccessString)
            {
                case "LAN":
                    LastAccessMode = AccessMode.Network;
                    break;
                case "USB":
                    LastAccessMode = AccessMode.USB;
                    break;
                case "CF":
                    LastAccessMode = AccessMode.CF;
                    break;
                default:
                    LastAccessMode = AccessMode.Network;
                    break;
            }

            mAccessModeSelector.SetWorkingAccessModes(info);
            FilterInfo filter = new FilterInfo(string.Empty, string.Empty);

            if (mAccessModeSelector.SetMode(LastAccessMode))
            {
                ChangePage(mAccessModeSelector.CurrentMode);
                filter = info.GetAccessInfo(LastAccessMode).Filter;
            }
            else
            {
                mAccessModeSelector.SetFristMode();
                filter = info.GetAccessInfo(mAccessModeSelector.CurrentMode).Filter;
            }
            mFirmwareSelector.UpdateFilter(CurrentModel, filter);
        }
        #region PlayerAccessorEventHandler Event
        /// <summary>
        /// Raised by EnableUtilityControls so the host can follow whether a job is working or all
        /// done.
        /// </summary>
        public event PlayerAccessorEventHandler PlayerAccessorEvent;
        #endregion
    }
    /// <summary>
    /// Carries the busy state sent to the host; this control only ever sends working or AllDone.
    /// </summary>
    public class PlayerAccessorEventArgs : EventArgs
    {
        public PlayerAccessorEventArgs(ActionMode mode)
        {
            this.Action = mode;
        }
        public ActionMode Action;
        public enum ActionMode : int
        {
            working = 0,
            Abort = 1,
            AllDone = 2
        }
    }
    /// <summary>
    /// Log is written to the local progress display, and a non-null Message is also shown in a
    /// dialog.
    /// </summary>
    public class ProgressResult
    {
        public string Message = string.Empty;
        public string Log = string.Empty;

        public ProgressResult(string log, string message)
        {
            this.Message = message;
            this.Log = log;
        }
    }


}
