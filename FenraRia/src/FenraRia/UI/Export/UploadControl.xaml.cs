/*
 * Runs one export job, shown as a panel in the export window, either to a networked player or to
 * local USB or compact-flash media. LocalExport and NetworkExport run on the UI thread to gather
 * settings, then start a below-normal-priority worker thread that reports through UpdateProgress,
 * UpdateProgressMessage and SetStatus. Those reporting methods marshal onto the dispatcher when
 * called from another thread. A progress value of 100 or -1 ends the job: the target is listed as
 * completed or aborted, this control removes itself, and the last control to leave shows the
 * finished message. The stored mode and arguments let Retry rerun the same export.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using System.Threading;
using ZennoLix.FenraRia.DeviceControlDriver;
using ZennoLix.Device;
using DeviceType = ZennoLix.Panda.DeviceType;

namespace FenraRia.UI.Export {
    /// <summary>
    /// Interaction logic for UploadControl.xaml
    /// </summary>
    public partial class UploadControl : UserControl {
        /// <summary>
        /// Maps each source path to its destination path for a local export. GetExportList fills it
        /// and _copy_files reads it; an entry whose key equals its value is counted but not copied.
        /// </summary>
        private Dictionary<string, string> CopyList = new Dictionary<string, string>();
        /// <summary>
        /// 0 = network export, 1 = local USB export, 2 = local compact flash export; Retry reads
        /// this to choose which export to run again.
        /// </summary>
        private int m_exportMode;
        public Thread _thread;
        public bool uploadFinished;
        private ZennoLix.Panda.Task.Schedule schedule;
        private string TargetDir;
        private delegate void ProgressCallback(int progress);
        private delegate void ProgressMessageCallback(string message);
        private ExportWindow m_parent;
        private DeviceType localType;
        private FenraRia.UI.UPnP.Device device;
        private string localPassword;
        private bool local_need_password;
        /// <summary>
        /// Together with m_iCurrentCopy this drives local progress as done*100/total in integer
        /// division; for example, 3 of 8 files gives 37.
        /// </summary>
        public int m_iTotalFile;
        public int m_iCurrentCopy;
        public string DataDir;
        public string RootDir;

        /// <summary>
        /// This overload also keeps the discovered device, so passwordInput_LostFocus can pass a
        /// newly typed password on to it.
        /// </summary>
        public UploadControl(ExportWindow parent, UI.UPnP.Device dev) {
            InitializeComponent();
            device = dev;
            m_parent = parent;
            DataDir = Global.Settings.DataDir;
            RootDir = Properties.Settings.Default.RootDir;
            btnCancel.Content = "Abort";
            btnRetry.Content = "Retry";
            passwordTitle.Text = "Password";
        }

        public UploadControl(ExportWindow parent) {
            InitializeComponent();
            m_parent = parent;
            DataDir = Global.Settings.DataDir;
            RootDir = Properties.Settings.Default.RootDir;
            btnCancel.Content = "Abort";
            btnRetry.Content = "Retry";
            passwordTitle.Text = "Password";            
        }

        //local export file
        private void _copy_files() {
            // Declared outside the try so the failure message can name the file that was being
            // copied.
            string sourceFilename = "";
            string destFilename = "";
            try {
                UpdateProgressMessage("Transferring");
                // With an empty CopyList the loop body never runs, so a zero m_iTotalFile is never
                // used as a divisor.
                foreach (KeyValuePair<string, string> item in CopyList) {
                    // Source and destination are the same, so nothing is copied, but progress
                    // still advances so the count can reach the total.
                    if (item.Key == item.Value) {
                        m_iCurrentCopy += 1;
                        UpdateProgress(m_iCurrentCopy * 100 / m_iTotalFile);                        
                        continue;
                    }
                    sourceFilename = item.Key;
                    destFilename = item.Value;
                    // Resets the status icon to the upload image for each file, clearing any
                    // earlier warning.
                    SetStatus(0);
                    if (File.Exists(sourceFilename)) {
                        // Playlist files, those ending in smil or starting with playlist, are
                        // shown as "playlist" rather than by their path.
                        if ((destFilename.EndsWith("smil", StringComparison.OrdinalIgnoreCase)) || (destFilename.StartsWith("playlist", StringComparison.OrdinalIgnoreCase))) {
                            UpdateProgressMessage("  playlist");
                        } else {
                            UpdateProgressMessage("  " + CommonAPI.SimplePath(sourceFilename));
                        }
                        if (!Directory.Exists(Path.GetDirectoryName(destFilename))) {
                            Directory.CreateDirectory(Path.GetDirectoryName(destFilename));
                        }
                        // Overwrite is true, so any file still at the destination is replaced.
                        File.Copy(sourceFilename, destFilename, true);
                    } else {
                        // A missing source is only reported; it still counts as done, so the job
                        // still reaches 100.
                        UpdateProgressMessage(sourceFilename + " does not exist");
                    }                    
                    m_iCurrentCopy += 1;
                    UpdateProgress(m_iCurrentCopy * 100 / m_iTotalFile);
                }
                // Needed for an empty CopyList, where no per-file update ran; otherwise the last
                // file has already reported 100.
                UpdateProgress(100);
                UpdateProgressMessage("Complete.");
            } catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException) {
                SetStatus(1);
                UpdateProgressMessage("Coping file" + sourceFilename + "Copy failed, please check if the directory or file is read only.");
                UpdateProgress(-1);
            }
        }

        //Init local export
        public bool LocalExport(ZennoLix.Panda.Task.Schedule schedule, string TargetDir, DeviceType type, ExportMedia Storage, string password, bool need_password) {
            // Kept in fields so Retry can call this method again with the same values.
            localType = type;
            localPassword = password;
            local_need_password = need_password;
            try {
                string _tmpFolder = Path.Combine(DataDir, "Tmp");
                if (!Directory.Exists(_tmpFolder)) {
                    Directory.CreateDirectory(_tmpFolder);
                }

                //get delete list and delete existing data 
                LocalExport local_export = null;
                // HMP and NMP use the same exporter class; any other device type returns false
                // before anything is deleted or copied.
                switch (type) {
                    case DeviceType.XMP:
                        local_export = new XMP_LocalExport();
                        break;
                    case DeviceType.HMP:
                        local_export = new NMP_LocalExport();
                        break;
                    case DeviceType.NMP:
                        local_export = new NMP_LocalExport();
                        break;
                    default:
                        return false;
                }
                local_export.Device = type;
                local_export.MediaType = Storage;
                local_export.MediaRoot = TargetDir;
                // Without need_password, the exporter's NullPassword and Password keep their own
                // defaults.
                if (need_password) {
                    local_export.NullPassword = false;
                    local_export.Password = password;
                }
                local_export.TemporaryFolder = Path.Combine(DataDir, "Tmp");

                // Mode 2 is for compact flash and 1 for any other local media; Retry maps mode 1
                // back to USB.
                m_exportMode = (Storage == ExportMedia.CompactFlash) ? 2 : 1;
                this.TargetDir = TargetDir;
                this.schedule = schedule;

                Dictionary<string,FileType> DeleteList = new  Dictionary<string,FileType>();                
                // A false return throws into the outer catch, so LocalExport returns false.
                if (!local_export.GetDeleteList(DeleteList)) {
                    throw new Exception("Init delete files failed");                        
                }                
                // Nothing is deleted until the user confirms with OK; Cancel shows a notice and
                // returns false with nothing removed.
                if (DeleteList.Count > 0) {
                    if (MessageBox.Show("Media directory or configuration file already exists.\r\nAll existing files in: " +
                        Path.Combine(TargetDir, Path.GetFileName(local_export.MediaPath)) +
                        " will be removed!\r\nProceed?", "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Warning) 
                        == MessageBoxResult.Cancel) {
                        MessageBox.Show("Export aborted", "Status", MessageBoxButton.OK);
                        return false;
                    }                    
                    foreach (var DeleteFile in DeleteList) {
                        switch (DeleteFile.Value) {
                            case FileType.Directory:
                                try {
                                    // Deletes recursively; on failure the error is shown and
                                    // rethrown, which ends in a false return and leaves later
                                    // entries undeleted.
                                    Directory.Delete(DeleteFile.Key, true);
                                } catch {
                                    UpdateProgress(1);
                                    UpdateProgressMessage("Cannot delete folder : " + DeleteFile.Key);
                                    throw;
                                }
                                break;
                            case FileType.File:
                                try {
                                    // The read-only attribute is cleared first because File.Delete
                                    // throws on read-only files.
                                    if ((File.GetAttributes(DeleteFile.Key) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
                                        File.SetAttributes(DeleteFile.Key, FileAttributes.Normal); 
                                    }
                                    File.Delete(DeleteFile.Key);
                                } catch {
                                    UpdateProgress(1);
                                    UpdateProgressMessage("Cannot delete file : " + DeleteFile.Key);
                                    throw;
                                }
                                break;
                        }
                    }
                }

                //get export list and copy files
                if (!local_export.GetExportList(schedule, CopyList)) {
                    MessageBox.Show("can not get export list");
                    throw new Exception();                                                
                }                           
                // The counters are set before the worker starts; after that, only the worker
                // advances m_iCurrentCopy.
                m_iTotalFile = CopyList.Count;
                m_iCurrentCopy = 0;                                
                dest.Text = "Destination : " + TargetDir;                
                _thread = new Thread(new ThreadStart(_copy_files));
                _thread.Priority = ThreadPriority.BelowNormal;
                _thread.Start();

                return true;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// When called off the UI thread, the value is re-posted by calling this same method on the
        /// dispatcher, and the code below still runs on the calling thread as well. The 100 and -1
        /// handling is therefore queued twice; the report methods skip the second pass.
        /// </summary>
        public void UpdateProgress(int progress) {
            try {
                if (m_progress.Dispatcher.CheckAccess()) {
                    m_progress.Value = progress;
                } else {
                    m_progress.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ProgressCallback(UpdateProgress), progress);
                }

                // Only 100 and -1 end the job; any other value just moves the bar.
                if (progress == 100) {
                    this.uploadFinished = true;
                    // Window-level changes are posted to the parent's dispatcher because this can
                    // run on the worker thread.
                    m_parent.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate() {
                        // Network mode labels the entry with the player's name, host and MAC; the
                        // local modes use the target directory.
                        if (m_exportMode == 0) {
                            if (deviceControl.Information.MAC != "") {
                                Report2Complete(deviceControl.Information.FriendlyName + " ( " + deviceControl.Information.Host + ", " + deviceControl.Information.MAC + " ) ");
                            } else {
                                Report2Complete(deviceControl.Information.FriendlyName + " ( " + deviceControl.Information.Host + ", " + deviceControl.Information.MAC + " ) ");
                            }
                        } else {
                            Report2Complete(TargetDir);
                        }

                        // The control removes itself, and if it was the last panel the window
                        // shows its done state.
                        m_parent.panel.Children.Remove(this);
                        if (m_parent.panel.Children.Count == 0) {
                            Finished();
                        }
                    });
                }

                else if (progress == -1) {
                    this.uploadFinished = true;  //Abort
                    m_parent.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate() {
                        if (m_exportMode == 0) {
                            if (deviceControl.Information.MAC != "") {
                                Report2Aborted(deviceControl.Information.FriendlyName + " ( " + deviceControl.Information.Host + ", " + deviceControl.Information.MAC + " ) ");
                            } else {
                                Report2Aborted(deviceControl.Information.FriendlyName + " ( " + deviceControl.Information.Host + ", " + deviceControl.Information.MAC + " ) ");
                            }
                        } else {
                            Report2Aborted(TargetDir);
                        }

                        m_parent.panel.Children.Remove(this);
                        if (m_parent.panel.Children.Count == 0) {
                            Finished();
                        }
                    });
                }

            } catch { }
        }

        /// <summary>
        /// Adds the target to the completed list at most once. It does nothing when the panel is
        /// already empty, which is how a second queued completion for the same control is ignored.
        /// </summary>
        private void Report2Complete(string target) {
            try {
                if (m_parent.panel.Children.Count != 0) {
                    foreach (string finishedDevice in m_parent.completedDevices.Items) {
                        if (finishedDevice == target) {
                            return;
                        }
                    }
                    m_parent.completedDevices.Items.Add(target);
                }
            } catch { }
        }

        /// <summary>
        /// Follows the same duplicate and empty-panel rules as Report2Complete, but for the aborted
        /// list.
        /// </summary>
        private void Report2Aborted(string target) {
            try {
                if (m_parent.panel.Children.Count != 0) {
                    foreach (string finishedDevice in m_parent.abortedDevices.Items) {
                        if (finishedDevice == target) {
                            return;
                        }
                    }
                    m_parent.abortedDevices.Items.Add(target);
                }
            } catch { }
        }

        /// <summary>
        /// Called only once the parent panel has no upload controls left.
        /// </summary>
        private void Finished() {
            m_parent.exportMessage.Visibility = Visibility.Visible;
            m_parent.exportMessage.Text = "Export complete.";
            m_parent.btnDone.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Appends a line and scrolls to the end on the UI thread, otherwise re-posts itself;
        /// exceptions are swallowed so reporting never stops a worker.
        /// </summary>
        public void UpdateProgressMessage(string message) {
            try {
                if (m_message.Dispatcher.CheckAccess()) {
                    ScrollViewer viewer = CommonAPI.FindScroll(m_message);
                    m_message.Items.Add(message);
                    viewer.ScrollToEnd();
                } else {
                    m_message.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ProgressMessageCallback(UpdateProgressMessage), message);
                }
            } catch { }
        }

        public void SetStatus(int Status) {
            //Status
            //0 = Normal
            //1 = Exception
            //2 = Connecting
            try {
                // Every case posts to the dispatcher, so this can be called from any thread;
                // status values other than 0, 1 and 2 change nothing.
                switch (Status) {
                    case 2:
                        statusIcon.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate() {
                            statusIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"\AppData\images\search.png", UriKind.Relative));
                        });
                        break;
                    case 1:
                        statusIcon.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate() {
                            statusIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"\AppData\images\warning.png", UriKind.Relative));
                        });
                        break;
                    case 0:
                        statusIcon.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate() {
                            statusIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"\AppData\images\Upload.png", UriKind.Relative));
                        });
                        break;
                }
            } catch { }
        }

        /// <summary>
        /// Abort interrupts the worker wherever it is; nothing here rolls back copies or uploads
        /// that have already finished.
        /// </summary>
        public void cancel() {
            if (_thread != null) {
                _thread.Abort();
            }
        }

        /// <summary>
        /// Reports -1 first so the window moves this job to the aborted list, then stops the
        /// worker.
        /// </summary>
        private void btnAbort_Click(object sender, RoutedEventArgs e) {
            UpdateProgress(-1);
            cancel();
        }

        private void btnRetry_Click(object sender, RoutedEventArgs e) {
            btnRetry.IsEnabled = false;
            // Waits for the aborted worker to reach Stopped before starting a new one, so two
            // workers never share the counters or CopyList.
            if (_thread != null) {
                _thread.Abort();
                while (_thread.ThreadState != ThreadState.Stopped) {
                }
            }
            // Hides the password prompt that _network_export shows after a failed login.
            passwordTitle.Visibility = Visibility.Hidden;
            passwordInput.Visibility = Visibility.Hidden;
            btnCancel.Visibility = Visibility.Visible;
            btnRetry.IsEnabled = true;
            // Adds an empty line to set the new attempt's messages apart from the previous ones.
            UpdateProgressMessage("");

            // Reruns the export chosen by m_exportMode using the arguments stored by the last
            // call.
            if (m_exportMode == 0) {
                NetworkExport(deviceControl, schedule);
            } else if (m_exportMode == 1) {
                LocalExport(schedule, TargetDir, localType, ExportMedia.USB, localPassword, local_need_password);
            } else if (m_exportMode == 2) {
                LocalExport(schedule, TargetDir, localType, ExportMedia.CompactFlash, localPassword, local_need_password);
            }
        }

        private void passwordInput_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            // Tab keeps normal focus movement; Return runs Retry directly with a null event
            // argument, which btnRetry_Click does not read.
            if (e.Key == System.Windows.Input.Key.Tab) {
                e.Handled = false;
                return;
            }
            if (e.Key == System.Windows.Input.Key.Return) {
                btnRetry_Click(sender, null);
            }
        }

        private void passwordInput_LostFocus(object sender, RoutedEventArgs e) {
            // Copies the typed password into the network driver and, when a discovered device was
            // given, into that device too.
            deviceControl.Information.Password = ((PasswordBox)sender).Password;
            if (device != null) {
                device.Password = deviceControl.Information.Password;
            }
        }

        /// <summary>
        /// The network worker connects, adjusts the HMP aspect ratio if needed, uploads the
        /// schedule's files, restarts playback, deletes stale files, and reboots when the
        /// configuration changed. Each failure throws, and the catch only logs the message, so the
        /// bar stays where it stopped and the job is not moved to either list.
        /// </summary>
        private void _network_export() {
            try {
                string _tmpFolder = Path.Combine(DataDir, "Tmp");
                if (!Directory.Exists(_tmpFolder)) {
                    Directory.CreateDirectory(_tmpFolder);
                }

                Dictionary<string, DeviceFile> _uploadList = new Dictionary<string, DeviceFile>();
                List<DeviceFile> _deleteList = new List<DeviceFile>();
                bool _reboot = false;

                UpdateProgress(0);
                UpdateProgressMessage("Locating device...");
                SetStatus(2);
                if (deviceControl == null) {
                    throw new Exception("Cannot find player:" + deviceControl.Information.Host);
                }

                UpdateProgress(5);
                UpdateProgressMessage("Logging into device...");
                // Any earlier session is dropped before connecting.
                deviceControl.Disconnect();
                if (!deviceControl.Connect()) {
                    // A failed login is told apart from an unreachable player by probing the host
                    // on port 80; a reachable host is treated as a credentials problem.
                    if (DeviceFinder.FindByHost(deviceControl.Information.Host, 80) == null) {
                        throw new Exception("Cannot find player");
                    }

                    // Shows the password prompt on the UI thread; the user edits the password and
                    // presses Retry or Return.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate() {
                        try {
                            passwordTitle.Visibility = Visibility.Visible;
                            passwordInput.Visibility = Visibility.Visible;
                            passwordInput.Password = deviceControl.Information.Password;
                            btnCancel.Visibility = Visibility.Visible;
                            SetStatus(1);
                        } catch { }
                    });

                    throw new Exception("Incorrect user name or password.");                    
                }             

                if (deviceControl.Information.Type == DeviceType.HMP) {
                    deviceControl.FetchConfig();
                    var strRatio = deviceControl.Configuration.GetCustom("aspect_ratio");
                    DeviceConfiguration cfg = new DeviceConfiguration();
                    // Only the first layout decides. An exact 4:3 width/height, such as 800x600,
                    // asks for "4 3", and anything else, such as 1920x1080, asks for "16 9". A
                    // value is set only when it differs from the player's current setting.
                    foreach (var layout in schedule.LayoutPool.Layouts) {
                        if ((double)layout.Size.Width / (double)layout.Size.Height == 4d / 3) {
                            if (strRatio != "4 3") {
                                cfg.SetCustom("aspect_ratio", "4 3");                             
                            }
                            break;         
                        } else { 
                            if (strRatio != "16 9") {
                                cfg.SetCustom("aspect_ratio", "16 9");
                            }
                            break;                            
                        }                        
                    }
                    // A successful submit marks the player for a reboot, which later takes the
                    // place of the play command.
                    if (cfg.ToDictionary().Count > 0) {
                        if (deviceControl.SubmitConfig(cfg)) {
                            _reboot = true;
                        }
                    }                    
                }
                
                SetStatus(0);
                UpdateProgress(6);
                UpdateProgressMessage("Configuring device...");
                if (!deviceControl.BeginAccessStorage()) {
                    throw new Exception("Can not access storage");
                }
                if (!deviceControl.FetchStatus(StatusType.Storage)) {
                    throw new Exception("Cannot query storage");
                }
                if (!deviceControl.GetUploadList(schedule, _tmpFolder, _uploadList)) {
                    throw new Exception("Cannot upload data");
                }
                UpdateProgress(10);
                UpdateProgressMessage("Transferring");
                // Upload progress spans 10 to 90: with 4 files the bar shows 30, 50, 70 and 90.
                int index = -1;
                foreach (var KeyValue in _uploadList) {
                    index += 1;
                    DeviceFile file = KeyValue.Value;

                    // Null entries are skipped but still take up a step of progress.
                    if (file != null) {
                        string fileName = string.Empty;
                        if ((KeyValue.Value.FileName.EndsWith("smil", StringComparison.OrdinalIgnoreCase)) || (KeyValue.Value.FileName.StartsWith("playlist", StringComparison.OrdinalIgnoreCase))) {
                            fileName = "playlist";
                        } else {
                            fileName = CommonAPI.SimplePath(KeyValue.Key);
                        }
                        UpdateProgress(((index + 1) * 80) / _uploadList.Count + 10);
                        UpdateProgressMessage("  " + fileName);
                        
                        // A failed upload stops the whole export, while a missing source is only
                        // logged and the loop continues.
                        if (File.Exists(KeyValue.Key)) {
                            if (!deviceControl.Upload(KeyValue.Key, file, true)) {
                                throw new Exception("File transfer failed");
                            }                     
                        } else {
                            UpdateProgressMessage("Source file does not exist: " + KeyValue.Key);
                        }
                    }
                }

                UpdateProgress(95);
                UpdateProgressMessage("Restarting playback...");
                // Play is skipped when a reboot follows.
                if (!_reboot) {
                    if (!deviceControl.Play()) {
                        throw new Exception("Cannot play new program");
                    }
                }
                // Storage status is fetched again after uploading, before the delete list is
                // built.
                if (!deviceControl.FetchStatus(StatusType.Storage)) {
                    throw new Exception("Cannot query storage");
                }
                if (!deviceControl.GetDeleteList(schedule, _deleteList)) {
                    throw new Exception("Cannot delete data");
                }

                if (!deviceControl.DeleteFiles(_deleteList)) {
                    throw new Exception("Cannot delete data");
                }

                // A failed PostAccessStorage stops the export only on NMP players; other types
                // continue.
                if ((!deviceControl.PostAccessStorage() && (deviceControl.Information.Type == DeviceType.NMP) )) {
                    throw new Exception("Cannot play new program");
                }

                if (_reboot) {
                    UpdateProgressMessage("Player(s) are rebooting for the changes to take effect");
                    if (deviceControl.Reboot()) {
                        // Waits five seconds before calling WaitReboot with 120.
                        System.Threading.Thread.Sleep(5000);
                        if (!deviceControl.WaitReboot(120)) {
                            throw new Exception("Player reboot failed");
                        }
                    } else {
                        throw new Exception("Player reboot failed");
                    }
                }
                deviceControl.Disconnect();
                UpdateProgress(100);
                UpdateProgressMessage("Complete.");
            } catch (Exception e) { 
                UpdateProgressMessage(e.Message);
            }
        }

        /// <summary>
        /// Set only by NetworkExport; also read by Retry, the password handlers and the completion
        /// labels.
        /// </summary>
        private ZennoLix.FenraRia.DeviceControlDriver.DeviceControl deviceControl;
        public bool NetworkExport(
            ZennoLix.FenraRia.DeviceControlDriver.DeviceControl device,
            ZennoLix.Panda.Task.Schedule schedule) {
            // A null device returns false without changing the mode or starting a thread.
            if (device == null) {
                return false;
            }

            m_exportMode = 0;
            deviceControl = device;
            this.schedule = schedule;
            
            dest.Text = "Destination : " + device.Information.FriendlyName + " ( " + device.Information.Host + " ) ";
            _thread = new Thread(new ThreadStart(_network_export));
            _thread.Priority = ThreadPriority.BelowNormal;
            _thread.Start();

            return true;
        }
    }
}
