/*
 * A WPF list of network players that lets the user add players by IP or auto-detect them, choose
 * some, and ask for export, configuration or upgrade jobs on them. IP adds and detection run on a
 * BackgroundWorker while a modal progress dialog shows per-IP results. Each manager StatusChanged
 * rebuilds the list from scratch. Per-player UI state lives in a UUID-keyed dictionary that
 * outlives those rebuilds, and checked flags are kept as "checked" player metadata. Jobs are
 * requested through NetworkActionEvent as Start, Abort or AllDone. The Loaded handler subscribes
 * to status changes, and Unloaded unsubscribes and saves the checked flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using FenraRia.UI.PlayerAccessor.ConfigSettings;

using ZennoLix.Panda;
using ZennoLix.Panda.Controls;
using MessageBox = ZennoLix.Panda.Controls.MessageBox;
using ZennoLix.Panda.PlayerSupport;
using System.Windows.Threading;

namespace FenraRia.UI.PlayerAccessor.Control_Utility
{
    /// <summary>
    /// Interaction logic for NetworkManager.xaml
    /// </summary>
    public partial class NetworkManager : UserControl
    {
        /// <summary>
        /// Raised with Start for the chosen UUIDs and mode (configuration starts also carry one
        /// device's settings), with Abort for a single working device, and with AllDone when
        /// nothing is pending or executing while buttons are disabled.
        /// </summary>
        public event NetworkActionEventHandler NetworkActionEvent;

        //播放器工作模式
        private WorkingMode CurrentWorkingMode = WorkingMode.Unknown;
        /// <summary>
        /// Mode of the last job actually started. Retry and Abort use it, so they still target that
        /// job after SetWorkingMode changes CurrentWorkingMode.
        /// </summary>
        private WorkingMode CurrentJobMode = WorkingMode.Unknown;
        /// <summary>
        /// Compared in UpdateModel. Only a different type causes the save, reset and rebuild there.
        /// </summary>
        private DeviceType CurrentModel = DeviceType.MR_1900;

        //播放器管理對像(用來答到對播放器的基本功能)
        private PlayerManager manager = ManagerService.PlayerManager;

        /// <summary>
        /// Runs one Add or Detect command at a time. btn_Add_Click returns early while it is busy,
        /// because RunWorkerAsync throws when called on a busy worker.
        /// </summary>
        private BackgroundWorker bgw_WaitPlayer = new BackgroundWorker();
        /// <summary>
        /// Created by ShowProgressbar and set back to null by the completion handler once it has
        /// closed the dialog or left it open with its log showing.
        /// </summary>
        private ProgressDialog m_ProgressBarDialog;
        private enum PlayerCommand
        {
            Detect,
            Add,
            None
        }

        /// <summary>
        /// Passed boxed as the RunWorkerAsync argument. argument holds the string[] of IPs for Add
        /// and null for Detect.
        /// </summary>
        private struct PlayerCommandParameter
        {
            public PlayerCommand command;
            public object argument;
        }

        /// <summary>
        /// False while a password box has focus. UpdateDeviceStatus then returns at once, so status
        /// updates don't clear and refill the list during typing.
        /// </summary>
        private bool Flag_UpdatePasswd = true;
        /// <summary>
        /// Backing field for IsButtonsEnabled. When false it disables Remove, Option and Next, and
        /// it lets OnDutyPlayerCount raise AllDone.
        /// </summary>
        private bool Flag_EnableButtons = true;

        /// <summary>
        /// Remembered UI state for each player. The entries outlive list rebuilds, which make new
        /// Device objects, and are emptied only when the model changes.
        /// </summary>
        Dictionary<Guid, PlayerDisplayStatus> PlayerStatusParameters = new Dictionary<Guid, PlayerDisplayStatus>();
        /// <summary>
        /// Refilled on every rebuild so that a UUID maps to the Device instance currently shown.
        /// </summary>
        Dictionary<Guid, Device> PlayerDictionary = new Dictionary<Guid, Device>();
        /// <summary>
        /// Set by SetWorkingMode so the next rebuild clears the status display of every device.
        /// UpdateDeviceStatus resets it after one pass.
        /// </summary>
        private bool Flag_ClearAllStatus = false;
        private bool IsConfigSupported = false;
        /// <summary>
        /// Last password typed, taken when a password box loses focus. Submit sends it for
        /// whichever row's button was clicked.
        /// </summary>
        private string Password = string.Empty;
        /// <summary>
        /// Tells the completion handler whether to call Done on the dialog, which happens only for
        /// Add. It goes back to None afterwards.
        /// </summary>
        private PlayerCommand CurrentPlayerCommand = PlayerCommand.None;
        /* Constructor/Init */
        public NetworkManager()
        {
            InitializeComponent();
            InitBackgroundworker();
            // Gives the list's ControlBrushKey the highlight brush, so selected rows keep the
            // highlight colour when the list is not focused.
            lb_Devices.Resources[SystemColors.ControlBrushKey] = SystemColors.HighlightBrush;
        }

        //初始化背景worker
        private void InitBackgroundworker()
        {
            bgw_WaitPlayer.DoWork += new DoWorkEventHandler(bgw_WaitPlayer_DoWork);
            bgw_WaitPlayer.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgw_WaitPlayer_RunWorkerCompleted);
            bgw_WaitPlayer.ProgressChanged += new ProgressChangedEventHandler(bgw_WaitPlayer_ProgressChanged);
            // Cancellation lets a closed progress dialog stop the Add loop. Progress reporting
            // sends one log line per IP.
            bgw_WaitPlayer.WorkerSupportsCancellation = true;
            bgw_WaitPlayer.WorkerReportsProgress = true;
        }

        void bgw_WaitPlayer_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState is the two-element array built in DoWork: a status of "ok" or "failed",
            // then the IP. A failed IP is logged with the localized NotFound text after it.
            string[] args = e.UserState as string[];
            string status = args[0];
            string ip = args[1];
            if (status == "ok")
            // A情況是IP已成功添加
            {
                m_ProgressBarDialog.UpdateLog(ip);
            }
            else
            {// B情況是沒有偵測到此IP列表
                m_ProgressBarDialog.UpdateLog(ip + " " + Application.Current.FindResource("Text.NotFound") as string);
            }
        }

        void bgw_WaitPlayer_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Turns Search and Add back on after ShowProgressbar disabled them, whatever the
            // outcome.
            m_EditorToolbar.SearchButtonVisibility = ControlVisibility.Visible;
            m_EditorToolbar.AddButtonVisibility = ControlVisibility.Visible;
            if (this.m_ProgressBarDialog != null)
            {
                // 增加IP時結束進度條
                if (CurrentPlayerCommand == PlayerCommand.Add)
                {
                    m_ProgressBarDialog.Done();
                }
                CurrentPlayerCommand = PlayerCommand.None;
                // Result is read only when the run was not cancelled, because reading it after
                // cancellation throws. Detect always leaves Result true, so only an Add with at
                // least one failed IP keeps the dialog open with its log showing. Every other
                // outcome closes it.
                if (!e.Cancelled && (bool)e.Result == false)
                {// true=沒有失敗的, false=有某些IP是無法搜尋到的
                    m_ProgressBarDialog.LogExpenderVisibility = true;
                }
                else
                {
                    m_ProgressBarDialog.Close();
                }
                // Cleared so the next command builds a new dialog.
                this.m_ProgressBarDialog = null;
            }
        }

        /// <summary>
        /// 這是一個進度條跳動的backgroworker，可以知道IP尋找的進度，及搜尋到的數量
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bgw_WaitPlayer_DoWork(object sender, DoWorkEventArgs e)
        {
            // Starts as true. The Add loop sets it to false at the first IP that fails and never
            // sets it back.
            e.Result = true;
            // 參數有兩個： 1）使用者指派的命令
            //              2）輸入的IP列表
            // 輸出則上「失敗的IP」
            PlayerCommandParameter parameter = (PlayerCommandParameter)e.Argument;
            PlayerCommand command = parameter.command;
            string[] IpList;
            switch (command)
            {
                case PlayerCommand.Detect:
                    // Runs on the worker thread, and its return value is not used. The list
                    // changes only through manager status changes.
                    manager.AutoDetect();
                    return;
                case PlayerCommand.Add:
                    IpList = parameter.argument as string[];
                        foreach (string ip in IpList)
                        {
                            // Checked before each IP, so a cancel takes effect between AddPlayer
                            // calls and not during one. Setting e.Cancel makes the completion
                            // handler skip reading Result.
                            if (bgw_WaitPlayer.CancellationPending)
                            {
                                e.Cancel = true;
                                break;
                            }
                            // Every IP is added with the default service port from settings.
                            if (manager.AddPlayer(ip, ManagerService.Settings.PlayerDefaultServicePortNumber))
                            {
                                // 有成功添加的
                                string[] param = new string[2] { "ok", ip };
                                bgw_WaitPlayer.ReportProgress(0, param);
                            }
                            else
                            {
                                // 有失敗的
                                e.Result = false;
                                string[] param = new string[2] { "failed", ip };
                                bgw_WaitPlayer.ReportProgress(0, param);
                            }
                        }
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// The event may arrive off the UI thread. The rebuild then runs on the list's dispatcher,
        /// and it runs directly when already on it.
        /// </summary>
        void manager_StatusChanged(object sender, EventArgs e)
        {
            if (lb_Devices.Dispatcher.CheckAccess())
            {
                UpdateDeviceStatus();
            }
            else
            {
                lb_Devices.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new UpdateDeviceStatusCallback(UpdateDeviceStatus));
            }
        }

        /// <summary>
        /// 更新播放器的列表
        /// </summary>
        /// 
        private delegate void UpdateDeviceStatusCallback();

        /// <summary>
        /// Clears the items and the UUID map, makes a new Device for each manager status, and
        /// restores each one's check, clear and work state. It then refreshes counts, config
        /// support, status bar and buttons.
        /// </summary>
        private void UpdateDeviceStatus()
        {
            if (!Flag_UpdatePasswd)
            {
                return;
            }
            lb_Devices.Items.Clear();
            PlayerDictionary.Clear();
            foreach (PlayerStatus status in manager.PlayerStatus)
            {
                 
                Device device = new Device(status);
                lb_Devices.Items.Add(device);
                PlayerDictionary.Add(device.UUID, device);
                SetPlayerDisplayStatus(device);
            }
            Flag_ClearAllStatus = false;
            // This property has only a setter. Assigning to it runs the AllDone check and
            // refreshes the pending and executing text.
            OnDutyPlayerCount = ManagerService.PlayerManager.PlayerPendingCount + ManagerService.PlayerManager.PlayerExecutingCount;
            // Has to run after the list is filled, because it inspects the first item.
            SetConfigNotSupported();
            UpdateStatusBar();
            UpdateButtons();
        }

        //更新型號(update the model)
        public void UpdateModel(DeviceType type)
        {
            // Acts only on a real change. Checked flags go to metadata first and then all
            // remembered state is dropped, so after the rebuild checks come back from metadata
            // while clear and work states start fresh.
            if (CurrentModel != type)
            {
                CurrentModel = type;
                SaveManagerMetas();
                PlayerStatusParameters.Clear(); 
                UpdateDeviceStatus();
            }
        }

        /// <summary>
        /// 設定及更新播放器的顯示狀態
        /// 首先： 檢查已選的是哪個播放被勾選起來
        /// 再來： 檢查最新狀態能不能更改，像上傳中、下載中、轉送中等等。
        /// </summary>
        /// <param name="_device"></param>
        private void SetPlayerDisplayStatus(Device _device)
        {
            // PlayerStatusParameters是一個Dictionary
            if (!PlayerStatusParameters.ContainsKey(_device.UUID))
            {
                // A player seen for the first time starts unchecked, not cleared, and with Unknown
                // work.
                PlayerStatusParameters.Add(_device.UUID, new PlayerDisplayStatus(false, false, WorkingMode.Unknown));
            }
            // Metadata can only turn a check on here. A stored "false" does not uncheck a player
            // that is already checked in memory.
            if (manager.GetPlayerMetadata(_device.UUID, "checked") == "true")
            {
                PlayerStatusParameters[_device.UUID].IsChecked = true;
            }
            // If users have already checked some players, highlight them
            if (PlayerStatusParameters[_device.UUID].IsChecked)
            {
                // Adding to SelectedItems raises SelectionChanged, which marks the player checked
                // and saves the metadata again.
                lb_Devices.SelectedItems.Add(_device);
            }
            // If working mode changed, clear status notifications
            if (Flag_ClearAllStatus)
            {
                _device.ClearStatus = true;
            }
            else
            {
                // Keeps the clear flag from before the rebuild, so the new Device shows the same
                // state as the one it replaced.
                _device.ClearStatus = PlayerStatusParameters[_device.UUID].IsClear;
            }
            _device.Work = PlayerStatusParameters[_device.UUID].Work;
        }

        /// <summary>
        /// 監控播放器的命令
        /// 統計等待(Pending)和執行中(Executing)的命令
        /// </summary>
        private int OnDutyPlayerCount
        {
            set
            {
                // While buttons are disabled, a zero count means the running job has ended.
                // AllDone is raised, and every remembered Work goes back to Unknown.
                if (IsButtonsEnabled == false && value == 0)
                {// When executing all is finished, fire AllDone event
                    NetworkActionEvent(this, new NetworkActionEventArgs(NetworkActionEventArgs.ActionMode.AllDone));
                    ClearWorkingMode();
                }
                // The assigned value is used only for the zero check. The counts shown are read
                // again from the manager.
                int[] param = { ManagerService.PlayerManager.PlayerPendingCount, ManagerService.PlayerManager.PlayerExecutingCount };
                UpdateStatusBar(param);
            }
        }

        // 基本上是設定組態是否支援此播放器型號 
        private void SetConfigNotSupported()
        {
            // The first listed device alone decides support for the whole list. An empty list
            // counts as unsupported.
            _WorkingInfos info = ProfileAdapter.AccessInfo.GetWorkingInfo(WorkingMode.Config);
            if (lb_Devices.Items.Count > 0)
            {
                Device d = lb_Devices.Items[0] as Device;
                if (info.SupportedModels.Contains(d.TYPE))
                {
                    IsConfigSupported = true;
                }
                else
                {
                    IsConfigSupported = false;
                }
            }
            else
            {
                IsConfigSupported = false;
            }
        }

        /// <summary>
        /// 是否韌體檔案準備好了
        /// </summary>
        private bool bFirmwareReady = false;
        /// <summary>
        /// This property has only a setter. Setting it also clears every device's status display.
        /// In Upgrade mode Next stays disabled until it is true.
        /// </summary>
        public bool IsFirmwareReady
        {
            set
            {
                bFirmwareReady = value;
                ClearPlayerStatus();
                UpdateButtons();
            }
        }

        //按鍵是否啟用
        public bool IsButtonsEnabled
        {
            get { return Flag_EnableButtons; }
            // Buttons are updated as soon as the value changes.
            set
            {
                Flag_EnableButtons = value;
                UpdateButtons();
            }
        }

        private void ClearWorkingMode()
        {
            // Changes the PlayerDisplayStatus objects in place. The dictionary itself is not
            // modified, so editing inside the foreach is allowed.
            foreach (KeyValuePair<Guid, PlayerDisplayStatus> param in PlayerStatusParameters)
            {
                param.Value.Work = WorkingMode.Unknown;
            }
        }

        /// <summary>
        /// 設定首頁
        /// 這是工作模式設定
        /// </summary>
        /// <param name="mode"></param>
        public void SetWorkingMode(WorkingMode mode)
        {
            // The flag makes the next rebuild clear every device, and ClearPlayerStatus clears the
            // devices shown now. Modes other than the three listed leave the Next label as it is.
            CurrentWorkingMode = mode;
            Flag_ClearAllStatus = true;
            ClearPlayerStatus();
            switch (CurrentWorkingMode)
            {
                case WorkingMode.Export:  //上傳
                    btn_Next.Content = Application.Current.FindResource("Button.Export");
                    break;
                case WorkingMode.Config: //Config
                    btn_Next.Content = Application.Current.FindResource("Menu.Player.Configure");
                    break;
                case WorkingMode.Upgrade: //升級
                    btn_Next.Content = Application.Current.FindResource("Menu.Player.Upgrade");
                    break;
            }
        }

        /* GUI controls */

        //使用者的新增按鈕事件
        //----------------------
        private void btn_Add_Click(object sender, RoutedEventArgs e)
        {
            if (bgw_WaitPlayer.IsBusy)
            {
                return;
            }
            AddPlayerDialog dialog = new AddPlayerDialog();
            dialog.Owner = Window1.Instance;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.ShowInTaskbar = false;
            dialog.ShowDialog();
            // The parameter is built before the dialog result is checked but is used only when the
            // result is true.
            PlayerCommandParameter param;
            param.command = PlayerCommand.Add;
            param.argument = dialog.IPs;
            if (dialog.DialogResult == true)
            {
                // The worker starts before ShowProgressbar because ShowDialog blocks until the
                // dialog closes. Progress and completion events run while it is open.
                bgw_WaitPlayer.RunWorkerAsync(param);
                ShowProgressbar(PlayerCommand.Add);
            }
        }

        private void lb_Devices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 被UI指派存檔的播放器是被勾選的
            foreach (Device device in e.AddedItems)
            {
                // Only players already in the dictionary are tracked. Items it doesn't know are
                // ignored.
                if (PlayerStatusParameters.ContainsKey(device.UUID))
                {
                    PlayerStatusParameters[device.UUID].IsChecked = true;
                }
            }
            // Removals are ignored when the list is empty. Otherwise Items.Clear during a rebuild,
            // which deselects everything, would erase the remembered checks.
            if (lb_Devices.Items.Count != 0)
            {
                foreach (Device device in e.RemovedItems)
                {
                    if (PlayerStatusParameters.ContainsKey(device.UUID))
                    {
                        PlayerStatusParameters[device.UUID].IsChecked = false;
                    }
                }
            }
            SaveManagerMetas();
            UpdateButtons();
            UpdateStatusBar();
        }

        private void UpdateButtons()
        {
            // false is not selected, true selected
            bool has_selected_items = false;
            if (lb_Devices.SelectedItems.Count > 0)
            {
                has_selected_items = true;
            }
            // Config button logic
            if (IsConfigSupported && has_selected_items && Flag_EnableButtons)
            {
                m_EditorToolbar.OptionButtonVisibility = ControlVisibility.Visible;
            }
            else if (IsConfigSupported)
            {
                m_EditorToolbar.OptionButtonVisibility = ControlVisibility.Disabled;
            }
            else
            {
                m_EditorToolbar.OptionButtonVisibility = ControlVisibility.Collapsed;
            }
            // Remove button logic
            m_EditorToolbar.RemoveButtonVisibility=(has_selected_items && Flag_EnableButtons) ? ControlVisibility.Visible : ControlVisibility.Disabled;
            // Change/Replay button logic
            switch (CurrentWorkingMode)
            {
                case WorkingMode.Export: //上傳
                case WorkingMode.Config://Config
                    btn_Next.IsEnabled = (has_selected_items && Flag_EnableButtons);
                    break;
                case WorkingMode.Upgrade://升級
                    btn_Next.IsEnabled = (has_selected_items && Flag_EnableButtons && bFirmwareReady);
                    break;
                default:
                    break;
            }
        }

        private void UpdateStatusBar()
        {
            // Shows selected count over listed count, for example "2 / 5".
            tb_SelectionInfo.Text = lb_Devices.SelectedItems.Count.ToString() + " / " + lb_Devices.Items.Count.ToString();
        }

        private void UpdateStatusBar(int[] parameters)
        {
            tb_StatusInfo.Text = string.Empty;
            // Executing is shown before pending, and a zero count is left out. When both are zero
            // the text stays empty.
            if (parameters != null && parameters.Length >= 2)
            {
                int count_pending = parameters[0];
                int count_executing = parameters[1];
                if (count_executing > 0)
                {
                    tb_StatusInfo.Text += Application.Current.FindResource("Header.Executing") as string + ": " + count_executing.ToString() + "   ";
                }
                if (count_pending > 0)
                {
                    tb_StatusInfo.Text += Application.Current.FindResource("Header.Pending") as string + ": " + count_pending.ToString();
                }
            }
        }

        // Reset Page to initial state
        private void Reset()
		{
			bFirmwareReady = false;
			btn_Next.IsEnabled = false;
		}
		
		// "Next" button event handler
        private void btn_Next_Click(object sender, RoutedEventArgs e)
        {

            // Snapshot of the selection. Config mode hands the devices to the configuration
            // dialog, and every other mode raises one Start for all selected UUIDs.
            List<Device> device_list = new List<Device>();
            List<Guid> uuid_list = new List<Guid>();
            foreach (Device device in lb_Devices.SelectedItems)
            {
                device_list.Add(device);
                uuid_list.Add(device.UUID);
            }

            if (CurrentWorkingMode == WorkingMode.Config)
            {
                DoConfiguration(device_list.ToArray());
            }
            else
            {
                // Clears every device first, then un-clears only the selected ones and tags them
                // with the mode. The tag is set in the remembered state and on the live Device, so
                // the row updates without a rebuild.
                ClearPlayerStatus();
                foreach (Guid uuid in uuid_list)
                {
                    if (PlayerStatusParameters.ContainsKey(uuid))
                    {
                        PlayerStatusParameters[uuid].IsClear = false;
                        PlayerStatusParameters[uuid].Work = CurrentWorkingMode;
                    }
                    if (PlayerDictionary.ContainsKey(uuid))
                    {
                        PlayerDictionary[uuid].Work = CurrentWorkingMode;
                    }
                }
                Guid[] arr = uuid_list.ToArray();
                // No event is raised for an empty selection or when there are no subscribers.
                // CurrentJobMode changes only when a job actually starts.
                if (arr.Length > 0 && (NetworkActionEvent != null))
                {
                    CurrentJobMode = CurrentWorkingMode;
                    NetworkActionEvent(this, new NetworkActionEventArgs(NetworkActionEventArgs.ActionMode.Start, CurrentWorkingMode, arr));
                }
            }
        }

        private void btn_Retry_Click(object sender, RoutedEventArgs e)
        {
            // Retries only the clicked row's device, in the mode of the last job. A configuration
            // retry sends that device's settings from the last configuration dialog again.
            Device device = GetDevice(sender);
            Guid[] Uuid_List = new Guid[1] { device.UUID };
            if (CurrentJobMode == WorkingMode.Config)
            {
                if (configer == null)
                {
                    MessageBox.Show("oops, retry config failed, configer=null.");
                    return;
                }
                else
                {
                    if (configer.DevicesSettings.Count > 0)
                    {
                        NetworkActionEvent(this, new NetworkActionEventArgs(NetworkActionEventArgs.ActionMode.Start, CurrentJobMode, Uuid_List, configer.DevicesSettings[device.UUID]));
                    }
                }
            }
            else
            {
                NetworkActionEvent(this, new NetworkActionEventArgs(NetworkActionEventArgs.ActionMode.Start, CurrentJobMode, Uuid_List));
            }
            // The retried device's remembered state is un-cleared so a later rebuild keeps showing
            // its progress.
            if (PlayerStatusParameters.ContainsKey(device.UUID))
            {
                PlayerStatusParameters[device.UUID].IsClear = false;
            }
        }

        private void btn_Abort_Click(object sender, RoutedEventArgs e)
        {
            Device device = GetDevice(sender);
            Guid[] Uuid_List = new Guid[1] { device.UUID };
            // Abort is raised only for a device that reports IsWorking.
            if (device.IsWorking)
            {
                NetworkActionEvent(this, new NetworkActionEventArgs(NetworkActionEventArgs.ActionMode.Abort, CurrentJobMode, Uuid_List));
            }
        }

        /// <summary>
        /// Row buttons sit in the item template, so their DataContext is the Device for that row.
        /// </summary>
        private static Device GetDevice(object sender)
        {
            FrameworkElement element = sender as FrameworkElement;
            return element.DataContext as Device;
        }

        private void ShowLog(Device device)
        {
            if (device == null)
            {
                return;
            }
            LogViewer.Show(device);
        }

        private void btn_Detect_Click(object sender, RoutedEventArgs e)
        {
            // Detect runs with a null argument. Its dialog has no border chrome, no log and no
            // cancel button.
            PlayerCommandParameter param;
            param.command = PlayerCommand.Detect;
            param.argument = null;
            bgw_WaitPlayer.RunWorkerAsync(param);
            ShowProgressbar(PlayerCommand.Detect);
        }

        private void ShowProgressbar(PlayerCommand cmd)
        {
            // Must be set before ShowDialog blocks, because the completion handler reads it.
            CurrentPlayerCommand = cmd;

            // 偵測之後，將 Add＼Detect＼Refresh按鈕取消
            this.m_ProgressBarDialog= ProgressDialog.Create(Window1.Instance, string.Empty);
            // Closing the dialog in any way asks the worker to cancel. For Add, the loop then
            // stops before the next IP.
            this.m_ProgressBarDialog.Closing += new CancelEventHandler(m_ProgressBarDialog_Closing);
            this.m_ProgressBarDialog.IsProgressBarIndeterminate = true;

            m_EditorToolbar.SearchButtonVisibility = ControlVisibility.Disabled;
            m_EditorToolbar.AddButtonVisibility = ControlVisibility.Disabled;
           
            if (cmd == PlayerCommand.Add)
            {
                this.m_ProgressBarDialog.LogExpenderVisibility = true;
                this.m_ProgressBarDialog.CancalButtonVisibility = true;
            }
            else
            {
                this.m_ProgressBarDialog.WindowStyle = WindowStyle.None;
                this.m_ProgressBarDialog.ResizeMode = ResizeMode.NoResize;
                this.m_ProgressBarDialog.BorderBrush = SystemColors.ActiveBorderBrush;
                this.m_ProgressBarDialog.BorderThickness = new Thickness(2);
                this.m_ProgressBarDialog.LogExpenderVisibility = false;
                this.m_ProgressBarDialog.CancalButtonVisibility = false;
            }

            // Modal. It returns once the completion handler closes the dialog, or once the user
            // closes it.
            this.m_ProgressBarDialog.ShowDialog();
        }


        void m_ProgressBarDialog_Closing(object sender, CancelEventArgs e)
        {
            bgw_WaitPlayer.CancelAsync();
        }



        private void btn_Remove_Click(object sender, RoutedEventArgs e)
        {
            // Removes players only after the user confirms the prompt. Their remembered entries
            // are unchecked but kept, and the list is not edited here.
            List<Device> device_list = new List<Device>();
            foreach (Device device in lb_Devices.SelectedItems)
            {
                device_list.Add(device);
            }
            WDevicePromptMessage prompt_message = new WDevicePromptMessage(device_list);
            prompt_message.Title = Application.Current.FindResource("Button.Remove") as string;
            prompt_message.txB_msg.Text = "The following player(s) will be removed from list";
            prompt_message.ShowInTaskbar = false;
            prompt_message.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            prompt_message.Owner = Window1.Instance;
            prompt_message.ShowDialog();
            
            if (prompt_message.DialogResult == true)
            {
                foreach (Device device in device_list)
                {
                    manager.RemovePlayer(device.UUID);
                    if (PlayerStatusParameters.ContainsKey(device.UUID))
                    {
                        PlayerStatusParameters[device.UUID].IsChecked = false;
                    }
                }
            }
        }

        private void btn_Config_Click(object sender, RoutedEventArgs e)
        {
            // Path from the toolbar Option button into DoConfiguration with the selected devices.
            List<Device> device_list = new List<Device>();
            List<Guid> uuid_list = new List<Guid>();
            foreach (Device device in lb_Devices.SelectedItems)
            {
                device_list.Add(device);
                uuid_list.Add(device.DeviceStatus.Uuid);
            }
            DoConfiguration(device_list.ToArray());
        }

        /// <summary>
        /// Kept after its dialog closes so Retry can reuse its DevicesSettings. It is null until
        /// the first configuration.
        /// </summary>
        private W_DeviceConfig configer;
        private void DoConfiguration(Device[] deviceList)
        {
            List<Device> validDevice = new List<Device>();
            // 這種情形是播放器SupportedModels.xml跟metadata.xml的設定不同
            // 自動跳出訊息把錯制設備列出來（給trace有錯誤的設備時）
            List<Device> invalidDevice = new List<Device>();
            foreach (Device d in deviceList)
            {
                // A device whose status has no settings can't be configured. Such devices are
                // listed in an error prompt that has only OK, and are then skipped.
                if (d.DeviceStatus.Settigns.Length > 0)
                {
                    validDevice.Add(d);
                }
                else
                {
                    invalidDevice.Add(d);
                }
            }
            if (invalidDevice.Count > 0)
            {
                WDevicePromptMessage m = new WDevicePromptMessage(invalidDevice);
                m.Title = Application.Current.FindResource("Header.Error") as string;
                m.txB_msg.Text = "At least one of the players you selected is not accessible:";
                m.btnOkCancel.CancelButtonVisibility = false;
                m.txB_confirm.Text = "Settings you are about to make will not apply to the player(s) listed above.";
                m.ShowInTaskbar = false;
                m.Owner = Window1.Instance; 
                m.ShowDialog();
            }
            // Stops here if no configurable device remains.
            if (validDevice.Count <= 0)
            {
                return;
            }
            configer = new W_DeviceConfig();
            configer.ShowInTaskbar = false;
            configer.Owner = Window1.Instance;
            configer.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            configer.ShowInTaskbar = false;
            configer.Owner = Window1.Instance;

            configer.SetDeviceList(validDevice.ToArray());
            configer.ShowDialog();

            if (configer.DialogResult == true)
            {// user click ok button
                ClearPlayerStatus();
                if (NetworkActionEvent != null)
                {
                    CurrentJobMode = WorkingMode.Config;
                    // Raises one Start per device, each with that device's own settings dictionary
                    // and a one-element UUID array.
                    foreach (KeyValuePair<Guid, Dictionary<string, string>> param in configer.DevicesSettings)
                    {
                        Guid uuid = param.Key;
                        Guid[] uuids = new Guid[] { uuid };
                        if (PlayerStatusParameters.ContainsKey(uuid))
                        {
                            PlayerStatusParameters[uuid].IsClear = false;
                            PlayerStatusParameters[uuid].Work = CurrentJobMode;
                        }
                        NetworkActionEvent(this, new NetworkActionEventArgs(NetworkActionEventArgs.ActionMode.Start, CurrentJobMode, uuids, param.Value));
                    }
                }

            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // 取消訂閱播放器狀態變更事件
            ManagerService.PlayerManager.StatusChanged -= new EventHandler<EventArgs>(manager_StatusChanged);
            SaveManagerMetas();
        }

        //Per player has a metadata that records UI editing context, 
        //like whether it is checked,and so on.
        //This method saves all players' metadatas.
        private void SaveManagerMetas()
        {
            // Writes "true" or "false" for every remembered player, including players no longer
            // listed.
            foreach (KeyValuePair<Guid, PlayerDisplayStatus> status in PlayerStatusParameters)
            {
                if (status.Value.IsChecked == true)
                {
                    manager.SetPlayerMetadata(status.Key, "checked", "true");
                }
                else
                {
                    manager.SetPlayerMetadata(status.Key, "checked", "false");
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribes on every load. The Unloaded handler unsubscribes.
            manager.StatusChanged += new EventHandler<EventArgs>(manager_StatusChanged);        
        }


        private void btn_SubmitPasswd_Click(object sender, RoutedEventArgs e)
        {
            Device device = GetDevice(sender);
            ManagerService.PlayerManager.SetPlayerPassword(device.DeviceStatus.Uuid, Password);
        }

        private void PasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Pauses list rebuilds while a password is typed. Rebuilding starts again only with
            // the next status change after focus is lost.
            Flag_UpdatePasswd = false;
        }

        private void PasswordBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Flag_UpdatePasswd = true;
            PasswordBox passwd = sender as PasswordBox;
            // Only the most recent password box's text is kept, whatever row it belongs to.
            Password = passwd.Password;
        }

        private void ClearPlayerStatus()
        {
            // Marks every listed device cleared, both in remembered state and on the live Device.
            foreach (Device device in lb_Devices.Items)
            {
                if (PlayerStatusParameters.ContainsKey(device.UUID))
                {
                    PlayerStatusParameters[device.UUID].IsClear = true;
                }
                device.ClearStatus = true;
            }
        }

        private void btn_QueryLog_Click(object sender, RoutedEventArgs e)
        {
            ShowLog(GetDevice(sender));
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Selection changes go through SelectionChanged, which updates checked flags,
            // metadata, buttons and counts.
            lb_Devices.SelectAll();
        }

        private void btnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            lb_Devices.SelectedItems.Clear();
        }
    }

    //播放器顯示的狀態，用來描述哪個是被選取出來的播放器或是被勾選起來的播放器
    //----------------------
    class PlayerDisplayStatus
    {
        /// <summary>
        /// IsChecked follows the selection and the "checked" metadata. IsClear says whether the
        /// status display was cleared. Work is the job mode the row shows, and becomes Unknown
        /// after AllDone.
        /// </summary>
        public bool IsChecked;
        public bool IsClear;
        public WorkingMode Work;
        public PlayerDisplayStatus(bool Checked, bool Cleared, WorkingMode mode)
        {
            IsChecked = Checked;
            IsClear = Cleared;
            Work = mode;
        }
        
    }

    //UI事件的參數
    //------------------
    public class NetworkActionEventArgs:EventArgs
    {
        public enum ActionMode
        {
            Start,
            Abort,
            AllDone
        }

        /// <summary>
        /// A struct field, so it always exists. Members that a constructor doesn't set keep their
        /// default values.
        /// </summary>
        public struct StructInformation
        {
            public Guid[] DeviceGuids;
            public Dictionary<string, string> ConfigSettings;
            public WorkingMode Work;
        }

        public StructInformation Information;
        public ActionMode Action;
        /// <summary>
        /// Used for AllDone, so Information keeps null GUIDs, null settings and the default work
        /// mode.
        /// </summary>
        public NetworkActionEventArgs(ActionMode mode)
        {
            Action = mode;
        }
        public NetworkActionEventArgs(ActionMode mode, WorkingMode work, Guid[] uuids)
        {
            Action = mode;
            Information.DeviceGuids = uuids;
            Information.Work = work;
        }
        /// <summary>
        /// Only configuration starts use this overload. Elsewhere ConfigSettings stays null.
        /// </summary>
        public NetworkActionEventArgs(ActionMode mode, WorkingMode work, Guid[] uuids, Dictionary<string, string> settings)
        {
            Action = mode;

            Information.Work = work;
            Information.DeviceGuids = uuids;
            Information.ConfigSettings = settings;

        }
    }
}
