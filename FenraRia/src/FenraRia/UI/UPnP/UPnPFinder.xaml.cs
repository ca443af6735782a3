/*
 * Shows network players of one target device type in a grid and lets the user add, remove,
 * auto-detect and configure them. Entries come from saved history, from an add-device dialog, and
 * from UPnP discovery. During discovery, one background thread sends SSDP M-SEARCH requests every
 * five seconds. A listener thread passes each reply's description URI to the UI thread, and a
 * timer thread advances a modal progress window and then calls AbortDetect. Every insertion goes
 * through AddDevice, which replaces entries with the same MAC, enforces the device cap and the
 * target type, and re-sorts by MAC.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ZennoLix.FenraRia.DeviceControlDriver;
using ZennoLix.Utilities;
using DeviceType = ZennoLix.Panda.DeviceType;

namespace FenraRia.UI.UPnP
{
    /// <summary>
    /// Interaction logic for UPnPFinder.xaml
    /// </summary>
    public partial class UPnPFinder : UserControl
    {
        #region Private Member Variables

        /// <summary>
        /// Detection runs for _timeout seconds in ticks of _time_unit seconds, so ThreadingTimeout
        /// makes 20 / 0.5 = 40 ticks, each adding 2.5 percent to the progress bar.
        /// </summary>
        private double _timeout = 20.0;
        private double _time_unit = 0.5;

        /// <summary>
        /// Bound as the grid's ItemsSource in the constructor; every add, remove and re-sort goes
        /// through this collection, and each change raises itemsource_CollectionChanged to
        /// recompute column widths.
        /// </summary>
        private ObservableCollection<Device> itemsource = new ObservableCollection<Device>();
        /// <summary>
        /// Loop condition for the send and receive threads; AbortDetect clears it first so both
        /// loops end at their next check.
        /// </summary>
        public bool isDetect = false;
        public bool isLaunchFirstDetect = false;
        /// <summary>
        /// One UDP socket per detection run: created in Detect, sent on by ThreadingDetect, read by
        /// ThreadingListen and closed by AbortDetect after those threads have stopped.
        /// </summary>
        public Socket s;
        private Thread T_listen, T_detect, T_manager;
        public WDetectProgressBar _progressWindow;
        public WDetectProgressBar _progressLoadingDevices;
        /// <summary>
        /// Cleared before the add-device dialog opens and read after it closes; each entry is then
        /// passed through AddDevice, so duplicates, the device cap and the type filter still apply.
        /// </summary>
        public List<Device> addDeviceList = new List<Device>();
        /// <summary>
        /// Let Clear-All-Device-CheckBox be aware of the flow inside Item-Header-Row-CheckBox's checked and unchecked event or not.
        /// </summary>
        private bool b_Clear_All_Device_CheckBox = true;
        /// <summary>
        /// Built in code rather than markup; Init_Appearance installs it as the header of the first
        /// column, and its Checked and Unchecked handlers select or clear every row.
        /// </summary>
        CheckBox cbxSelectAll = new CheckBox();
        public bool hasPromptUploadLimitedMsg;//prevents showing more than one device upload limited message when doing autoDetection
        public static string modelType;
        public static string whiteboxModelName;
        public DeviceType targetType;
        /// <summary>
        /// Recounts checked rows on each read, so UpdateControlStatus may scan the list twice per
        /// call.
        /// </summary>
        private int CheckedDeviceCounter
        {
            get
            {
                int counter = 0;
                foreach (Device item in view_UPnPFinder.Items)
                {
                    if (item.Checked)
                    {
                        counter++;
                    }
                }
                return counter;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// InitializeComponent must run first because Init_Appearance and the ItemsSource binding
        /// use named elements from the markup. The context menu's single entry goes through the
        /// same removal path as the Delete key and the remove button.
        /// </summary>
        public UPnPFinder()
        {
            InitializeComponent();
            Init_Appearance();
            view_UPnPFinder.ItemsSource = itemsource;
            itemsource.CollectionChanged += new NotifyCollectionChangedEventHandler(itemsource_CollectionChanged);
            cbxSelectAll.Checked += new RoutedEventHandler(cb_SelectAllChecked);
            cbxSelectAll.Unchecked += new RoutedEventHandler(cb_SelectAllUnchecked);
            ContextMenu menu = new ContextMenu();
            MenuItem item = new MenuItem();
            item.Header = "Remove from list";
            item.Click += new RoutedEventHandler(btn_Remove_Click);
            menu.Items.Add(item);
            view_UPnPFinder.ContextMenu = menu;
        }

        void Init_Appearance()
        {
            img_detect.Source = new BitmapImage(new Uri("/MgrExp;component/AppData/images/search.png", UriKind.Relative));
            img_addDev.Source = new BitmapImage(new Uri("/MgrExp;component/AppData/images/add.png", UriKind.Relative));
            img_delDev.Source = new BitmapImage(new Uri("/MgrExp;component/AppData/images/delete.png", UriKind.Relative));
            img_modify.Source = new BitmapImage(new Uri("/MgrExp;component/AppData/images/edit.png", UriKind.Relative));
            txt_AddDevice.Text = "Add device";
            txt_RemoveDevice.Text = "Remove device";
            txt_AutoDetect.Text = "Auto-detect player";
            txt_ModSettings.Text = "Modify settings";
            btn_AddDevice.IsEnabled = true;
            btn_AutoDetect.IsEnabled = true;
            // Column headers are set by index 0 through 7, so the GridView must define at least
            // eight columns or this indexing throws.
            GridViewColumnCollection gc = ((GridView)view_UPnPFinder.View).Columns;
            gc[0].Header = cbxSelectAll;
            gc[1].Header = "Status";
            gc[2].Header = "Player name";
            gc[3].Header = "MAC";
            gc[4].Header = "Password";
            gc[5].Header = "IP";
            gc[6].Header = "Model";
            gc[7].Header = "Firmware";
        }

        /// <summary>
        /// The flag tells a user's uncheck of the header apart from UpdateControlStatus clearing
        /// the header after one row was unchecked. Example: three rows checked and the user
        /// unchecks row 2; cb_SingleUnchecked sets the flag false, UpdateControlStatus clears the
        /// header, and this handler skips the loop, so rows 1 and 3 stay checked. The flag is then
        /// restored to true.
        /// </summary>
        private void cb_SelectAllUnchecked(object sender, RoutedEventArgs e)
        {
            if (b_Clear_All_Device_CheckBox == true)
            {
                foreach (Device dev in view_UPnPFinder.Items)
                    dev.Checked = false;
            }
            b_Clear_All_Device_CheckBox = true;//Restore to original assignment (Initial= true)
        }

        private void cb_SelectAllChecked(object sender, RoutedEventArgs e)
        {
            foreach (Device dev in view_UPnPFinder.Items)
                dev.Checked = true;
            b_Clear_All_Device_CheckBox = true;//Restore to original assignment (Initial= true)
        }

        private void cb_SingleUnchecked(object sender, RoutedEventArgs e)
        {
            b_Clear_All_Device_CheckBox = false;
            this.UpdateControlStatus();
        }

        private void cb_SingleChecked(object sender, RoutedEventArgs e)
        {
            this.UpdateControlStatus();
        }

        public void StopUpdateStatus()
        {
            StopUpdateStatus(false);
        }

        /// <summary>
        /// Acts on the checked devices, or on every device when none are checked or when all is
        /// true. Example: five devices with two checked and all false stops two; with none checked,
        /// all five stop.
        /// </summary>
        public void StopUpdateStatus(bool all)
        {
            int counter = 0;
            foreach (Device itm in view_UPnPFinder.Items)
            {
                if (itm.Checked)
                {
                    counter++;
                }
            }
            AM_Message prom = null;
            // The wait window is best effort. If creating or showing it throws, prom is set to
            // null, so the status loop still runs and Close is skipped.
            try
            {
                prom = new AM_Message("Please wait...");
                prom.ShowInTaskbar = false;
                prom.Owner = CommonInfo.AM;
                prom.Show();
            }
            catch
            {   //Need to keep background thread
                prom = null;
            }
            foreach (Device itm in view_UPnPFinder.Items)
            {
                if (itm.Checked || counter == 0 || all)
                {
                    itm.ListenStatus = false;
                }
            }
            if (prom != null)
            {
                prom.Close();           //Close previous "Please wait..." window
            }
        }

        public void StartUpdateStatus()
        {
            StartUpdateStatus(false);
        }

        /// <summary>
        /// Uses the same selection rule as StopUpdateStatus, but sets ListenStatus to true.
        /// </summary>
        public void StartUpdateStatus(bool all)
        {
            int counter = 0;
            foreach (Device itm in view_UPnPFinder.Items)
            {
                if (itm.Checked)
                {
                    counter++;
                }
            }
            AM_Message prom = null;
            try
            {
                prom = new AM_Message("Please wait...");
                prom.ShowInTaskbar = false;
                prom.Owner = CommonInfo.AM;
                prom.Show();
            }
            catch
            {   //Need to keep background thread
                prom = null;
            }
            foreach (Device itm in view_UPnPFinder.Items)
            {
                if (itm.Checked || counter == 0 || all)
                {
                    itm.ListenStatus = true;
                }
            }
            if (prom != null)
            {
                prom.Close();           //Close previous "Please wait..." window
            }
        }

        public void ClearSource()
        {
            itemsource.Clear();
        }

        /// <summary>
        /// An empty list gives every auto-width (NaN) column an equal share of the control width
        /// minus 20; for example, a width of 820 and eight columns gives (820 - 20) / 8 = 100 each.
        /// Double.CompareTo treats NaN as equal to NaN, so the test picks exactly the auto-sized
        /// columns. Once rows exist, every column goes back to NaN so it sizes to its content.
        /// </summary>
        private void itemsource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (view_UPnPFinder.Items.Count == 0)
            {
                foreach (GridViewColumn gvc in ((GridView)view_UPnPFinder.View).Columns)
                {
                    if (gvc.Width.CompareTo(Double.NaN) == 0)
                        gvc.Width = (this.Width - 20) / ((GridView)view_UPnPFinder.View).Columns.Count;
                }
            }
            else
            {
                foreach (GridViewColumn gvc in ((GridView)view_UPnPFinder.View).Columns)
                {
                    gvc.Width = Double.NaN;
                }
            }
        }

        /// <summary>
        /// Stops listening on all devices while the modal dialog is open, adds what it collected
        /// once it closes, and then restarts listening on all devices. The upload-limit message
        /// flag is reset before and after, so the dialog and the following adds can each show that
        /// message once.
        /// </summary>
        private void btn_AddDev_Click(object sender, RoutedEventArgs e)
        {
            this.StopUpdateStatus(true);
            hasPromptUploadLimitedMsg = false;
            addDeviceList.Clear();
            new AddDeviceWindow(this)
            {
                Owner = CommonInfo.AM,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            }.ShowDialog();
            CommonInfo.AM.Activate();
            foreach (Device dev in addDeviceList)
            {
                this.AddDevice(dev);
            }
            hasPromptUploadLimitedMsg = false;
            this.StartUpdateStatus(true);
            this.UpdateControlStatus();
        }

        /// <summary>
        /// Persists the current list each time focus leaves the control.
        /// </summary>
        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            CommonAPI.SaveDeviceHistory(this);
        }

        /// <summary>
        /// Applies the same equal-share width rule as itemsource_CollectionChanged, but uses
        /// e.NewSize.Width, the size after the change.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (view_UPnPFinder.Items.Count == 0)
            {
                foreach (GridViewColumn gvc in ((GridView)view_UPnPFinder.View).Columns)
                {
                    if (gvc.Width.CompareTo(Double.NaN) == 0)
                        gvc.Width = (e.NewSize.Width - 20) / ((GridView)view_UPnPFinder.View).Columns.Count;
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Retrieves the device type.
        /// </summary>
        /// <returns>Device type.</returns>
        public DeviceType GetDeviceType()
        {
            return targetType;
        }

        /// <summary>
        /// Set device type.
        /// </summary>
        /// <param name="type">Device type.</param>
        public void SetDeviceType(DeviceType type)
        {
            // The order matters. The list is cleared and listening stopped, and targetType changes
            // before LoadDeviceHistory runs, because AddDevice drops devices whose TYPE differs
            // from targetType and GetUIModel is called with it.
            this.ClearSource();
            this.StopUpdateStatus(true);
            this.targetType = type;
            this.LoadDeviceHistory();
            this.StartUpdateStatus(true);
            this.UpdateControlStatus();
        }

        /// <summary>
        /// Control buttons enabled or disabled
        /// </summary>
        /// <param name="bIsItemChecked">whether item is checked or not</param>
        public void SetCtrl_IsEnable(bool bIsItemChecked)
        {
            // Remove follows whether any row is checked; Modify settings is enabled only for the
            // HMP and NMP device types, and then only when a row is checked.
            bool bIsNakedMiniPlayer = targetType == DeviceType.HMP || targetType == DeviceType.NMP;
            btn_RemoveDevice.IsEnabled = bIsItemChecked;
            btn_ModifySettings.IsEnabled = (bIsNakedMiniPlayer == false) ? false : bIsItemChecked;
        }

        #region btn_Modify

        /// <summary>
        /// Returns false only when no row is checked. Otherwise it lists checked devices that have
        /// no controller and returns true, even if none of them have one. Example: two checked, one
        /// with a null DevCtrl, warns about that one and returns true. onlines starts as null, and
        /// concatenating onto null yields the new text.
        /// </summary>
        private bool CheckDeviceAvailable()
        {
            int counter = 0;
            string onlines = null;
            foreach (Device itm in view_UPnPFinder.Items)
            {
                if (itm.Checked)
                {
                    if (itm.DevCtrl != null)
                    {
                        counter++;
                    }
                    else
                    {
                        onlines += itm.DeviceName + "(IP:" + itm.IP + ", MAC:" + itm.MAC + ")\n";
                    }
                }
            }
            if (counter == 0 && onlines == null)
            {
                MessageBox.Show("Please select at least one device", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            if (onlines != null)
                MessageBox.Show("Devices below are offline or not connected properly, not going to be processed:\n" + onlines, "warning");
            return true;
        }

        /// <summary>
        /// Handle modify settings button click event.
        /// </summary>
        private void btn_Modify_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckDeviceAvailable()) return;
            // Stops listening only for the checked devices, or for all of them when none are
            // checked, matching the StartUpdateStatus call at the end.
            this.StopUpdateStatus();
            List<Device> devs = new List<Device>();
            string text = "";
            foreach (Device itm in view_UPnPFinder.Items)
            {
                if (itm.Checked && itm.DevCtrl != null)
                {
                    string current_error = String.Empty;
                    // Up to three attempts per device; the first attempt that passes every step
                    // adds the device and breaks out, and current_error keeps the text of the
                    // latest failed attempt.
                    for (int i = 0; i < 3; i++)
                    {
                        try
                        {
                            // The password from the list is copied to the controller before the
                            // reconnect, so Connect uses the value the user sees and may have
                            // edited.
                            itm.DevCtrl.Information.Password = itm.Password;
                            if (!itm.DevCtrl.Ping()) throw new Exception("Cannot find player");
                            // Disconnecting before Connect makes each attempt open a new session
                            // that checks the current password.
                            itm.DevCtrl.Disconnect();
                            if (!itm.DevCtrl.Connect()) throw new Exception("Password error");
                            if (!itm.DevCtrl.FetchStatus(StatusType.Common)) throw new Exception("Cannot query device information");
                            if (itm.DevCtrl.Status.Configurable == State.NotAvailable) throw new Exception("The player requires a firmware update to support this function ");
                            if (!itm.DevCtrl.FetchConfig()) throw new Exception("Cannot query current configuration");
                            devs.Add(itm);
                            break;
                        }
                        catch (Exception ex)
                        {
                            // Adds the device name, IP and MAC plus two blank lines, so messages
                            // from several devices stay apart in the single dialog shown
                            // afterward.
                            if (ex.Message.Length > 0)
                                current_error = ex.Message + "\n-" + itm.DeviceName + " : (" + itm.IP + ",  " + itm.MAC + " )  " + System.Environment.NewLine + System.Environment.NewLine;
                            Debug.Output(current_error);
                        }
                    }
                    if (current_error.Length > 0)
                    {
                        text += current_error;
                    }
                }
            }
            if (text.Length > 0)
            {
                MessageBox.Show(text, "Device error");
            }
            // The configuration dialog receives only the devices that passed every check; it is
            // modal, so listening restarts only after it closes.
            if (devs.Count > 0)
            {
                new DeviceSetting.Network.W_DeviceConfig(devs) { ShowInTaskbar = false, Owner = CommonInfo.AM, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog();
            }
            this.StartUpdateStatus();
        }

        #endregion

        #region autoDetect

        public void Detect(string internalModel)
        {
            if (!isLaunchFirstDetect)
            {
                isLaunchFirstDetect = true;
            }
            // Broadcast must be enabled before sending to 255.255.255.255. The 5-second receive
            // timeout makes Receive in ThreadingListen throw periodically, and the listener
            // catches that, so the loop rechecks isDetect.
            s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            s.ReceiveTimeout = 5000;
            T_detect = new Thread(new ThreadStart(this.ThreadingDetect));
            T_detect.Priority = ThreadPriority.Highest;
            T_detect.IsBackground = true;
            // The sender thread starts before ShowDialog, because ShowDialog does not return until
            // the progress window closes, which AbortDetect triggers. Callers such as
            // autoDetect_Click therefore resume only after detection has finished.
            T_detect.Start();
            _progressWindow = new WDetectProgressBar();   //Detect progress bar
            _progressWindow.progress.Value = 0;
            _progressWindow.Owner = CommonInfo.AM;
            _progressWindow.ShowInTaskbar = false;
            _progressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _progressWindow.ShowDialog();
        }

        private void LoadDeviceHistory()
        {
            List<Device> HistoryDeviceList = CommonAPI.LoadDeviceHistory(this);
            for (int i = 0; i < HistoryDeviceList.Count; i++)
            {
                if (HistoryDeviceList[i].MODEL == "Unknown")
                {
                    // Set model as class name when the model is "Unknown".
                    HistoryDeviceList[i].MODEL = CommonAPI.GetUIModel(targetType);
                }
                // Invoke is synchronous, so the delegate runs before the loop advances and the
                // captured loop variable i still points at the current history entry.
                this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(delegate()
                {
                    this.AddDevice(HistoryDeviceList[i]);
                }));
            }
        }

        /// <summary>
        /// Starts the timeout thread and the listener, then sends the same discovery request to the
        /// limited broadcast address and to the SSDP multicast group on port 1900, with the
        /// multicast send made twice. Send errors are ignored, and the round repeats every five
        /// seconds, so a 20-second run sends about four rounds.
        /// </summary>
        private void ThreadingDetect()
        {
            isDetect = true;
            // A standard SSDP discovery request for root devices; MX:3 lets responders spread
            // their replies over up to three seconds.
            String header = "M-SEARCH * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\nST:upnp:rootdevice\r\nMAN:\"ssdp:discover\"\r\nMX:3\r\n\r\n";
            Byte[] message = System.Text.Encoding.ASCII.GetBytes(header);
            T_manager = new Thread(new ThreadStart(this.ThreadingTimeout));
            T_manager.Priority = ThreadPriority.Highest;
            T_manager.Start();
            T_listen = new Thread(new ThreadStart(this.ThreadingListen));
            T_listen.Priority = ThreadPriority.Highest;
            T_listen.IsBackground = true;
            hasPromptUploadLimitedMsg = false;//prevents showing more than one device upload limited message when doing autoDetection
            T_listen.Start();
            while (isDetect)
            {
                try
                {
                    s.SendTo(message, new IPEndPoint(System.Net.IPAddress.Parse("255.255.255.255"), 1900));
                    s.SendTo(message, new IPEndPoint(System.Net.IPAddress.Parse("239.255.255.250"), 1900));
                    s.SendTo(message, new IPEndPoint(System.Net.IPAddress.Parse("239.255.255.250"), 1900));
                }
                catch
                {
                }
                Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// Each reply that mentions upnp:rootdevice, in any letter case, has its Location header
        /// value cut out: the text after the first "location:" up to the next carriage return,
        /// trimmed. Only values containing ".xml" are used. Any exception, including receive
        /// timeouts and bad URIs, is swallowed, and the loop sleeps 500 ms before checking isDetect
        /// again.
        /// </summary>
        private void ThreadingListen()
        {
            byte[] data = new byte[8192];
            while (isDetect)
            {
                try
                {
                    string temp;
                    int read = s.Receive(data);
                    temp = Encoding.ASCII.GetString(data, 0, read);
                    if (temp.ToLower().Contains("upnp:rootdevice"))
                    {
                        // The index is found in a lowercased copy but applied to the original
                        // string; for ASCII text both have the same length, so the positions
                        // match.
                        temp = temp.Substring(temp.ToLower().IndexOf("location:") + "Location:".Length);
                        temp = temp.Substring(0, temp.IndexOf("\r")).Trim();
                        if (temp.ToLower().Contains(".xml"))
                        {
                            Uri dev_loc = new Uri(temp);
                            // AddDeviceFromUri runs on the UI thread because it changes
                            // itemsource, which is bound to the grid.
                            this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(delegate()
                            {
                                this.AddDeviceFromUri(dev_loc);
                            }));
                        }
                    }
                }
                catch
                {
                }
                Thread.Sleep(500);
            }
        }

        private void ThreadingTimeout()
        {
            // Ticks i = 1 to 40; each tick sets the bar to i / 40 * 100, so for example i = 10
            // gives 25 percent.
            for (double i = 1; i <= _timeout / _time_unit; i++)
            {
                Thread.Sleep((int)(_time_unit * 1000));
                this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(delegate
                {
                    _progressWindow.progress.Value = i / (_timeout / _time_unit) * 100;
                }));
            }
            // AbortDetect runs on the UI thread, because it closes windows and updates the list.
            this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(delegate
            {
                this.AbortDetect();
            }));
        }

        /// <summary>
        /// Returns at once when detection is not running, so repeated calls after the timeout or a
        /// user cancel do nothing.
        /// </summary>
        public void AbortDetect()
        {
            if (isDetect == false)
            {
                return;
            }
            isDetect = false;
            AM_Message prom = new AM_Message("Stop detecting...please wait");
            prom.ShowInTaskbar = false;
            prom.Owner = CommonInfo.AM;
            prom.Show();
            if (T_detect != null)
            {
                // Each thread is aborted and then polled until it reports Stopped, so the socket
                // is closed only after no thread still uses it.
                T_detect.Abort();
                while (T_detect.ThreadState != ThreadState.Stopped)
                {
                    //Do nothing
                }
            }
            if (T_listen != null)
            {
                T_listen.Abort();
                while (T_listen.ThreadState != ThreadState.Stopped)
                {
                    //do nothing
                }
            }
            if (T_manager != null)
            {
                T_manager.Abort();
                while (T_manager.ThreadState != ThreadState.Stopped)
                {
                    //do nothing
                }
            }
            prom.Close();
            if (s != null)
            {
                s.Close();
            }
            // Closing the progress window ends the ShowDialog call in Detect.
            txt_AutoDetect.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(delegate()
            {
                if (_progressWindow != null)
                {
                    _progressWindow.progress.Value = 100;
                    _progressWindow.Close();
                }
            }));
            this.StartUpdateStatus();
        }

        private void autoDetect_Click(object sender, RoutedEventArgs e)
        {
            this.StopUpdateStatus(true);
            this.Detect(CommonInfo.SelectedModel);
            this.StartUpdateStatus(true);
        }

        #endregion

        /// <summary>
        /// Any failure, including a null result from FindByUPnPDescUri, ends in the empty catch, so
        /// unreachable players and players of another type are dropped without a message.
        /// </summary>
        public void AddDeviceFromUri(Uri location)
        {
            try
            {
                DeviceControl uPnPDevBase = DeviceFinder.FindByUPnPDescUri(location);
                if (uPnPDevBase == null) throw new Exception();                

                string interpretedModel = uPnPDevBase.Information.Type.ToString();

                if (uPnPDevBase.Information.Type == targetType )
                {
                    // When the model name is empty, use the UI friendly name of the matching model.
                    if (uPnPDevBase.Information.ModelName == "")
                    {
                        // The loop does not break, so when several models share the type, the last
                        // match in the list supplies the name, with newlines replaced by spaces.
                        foreach (Model modelobj in CommonAPI.GetModelList(Window1.buildType))
                        {
                            if (uPnPDevBase.Information.Type == modelobj.Type)
                            {
                                interpretedModel = modelobj.NAME.Replace("\n", " ");
                            }
                        }
                    }                    
                    else
                    {
                        interpretedModel = uPnPDevBase.Information.ModelName;
                    }
                    if (interpretedModel == "" || interpretedModel == "Unknown")
                    {
                        // Set model as class name when the model is "Unknown".
                        interpretedModel = CommonAPI.GetUIModel(targetType);
                    }

                    // The device is created with the default password, then takes the stored
                    // password looked up by the player's UUID.
                    Device dev = new Device(uPnPDevBase.Information.MAC, uPnPDevBase.Information.Host,
                        Global.Settings.PlayerDefaultPassword, interpretedModel, uPnPDevBase.Information.Type, this);
                    {
                        // Fetch stored password from config
                        dev.Password = CommonAPI.GetDevicePassword(uPnPDevBase.Information.UUID.ToString());

                        // Device control
                        dev.DevCtrl = uPnPDevBase;

                        dev.FIRMWARE = uPnPDevBase.Information.FirmwareVersion.ToString();

                        dev.DESCURI = location;

                        dev.DeviceName = uPnPDevBase.Information.FriendlyName;
                        // MODEL is finally set to the UI model for targetType, replacing the
                        // interpreted model passed to the constructor.
                        dev.MODEL = CommonAPI.GetUIModel(targetType);
                        AddDevice(dev);
                    }
                }
            }
            catch
            {

            }
        }

        public void AddDevice(Device dev)
        {
            // A device with the same MAC, compared case-insensitively, is replaced: its password
            // carries over to the new entry, and the old row is removed before the capacity check.
            // Example: with the list at MaximumDevices and A present, re-adding A drops the count
            // by one, so the new A fits. The old row stays removed even if the new device is then
            // rejected for its type.
            for (int i = 0; i < view_UPnPFinder.Items.Count; i++)
            {
                if (((Device)view_UPnPFinder.Items[i]).MAC.Equals(dev.MAC, StringComparison.OrdinalIgnoreCase))
                {
                    dev.Password = ((Device)view_UPnPFinder.Items[i]).Password;
                    itemsource.RemoveAt(i);
                    break;
                }
            }

            // When the list is full, a new MAC is not added and no message is shown.
            if (itemsource.Count < CommonInfo.MaximumDevices)
            {
                if (dev.TYPE == targetType)
                {
                    itemsource.Add(dev);
                }
            }
            // Every add re-sorts the whole list by MAC, so rows stay ordered regardless of arrival
            // order.
            Sort("MAC");
        }

        /// <summary>
        /// Remove checked sources.
        /// </summary>
        public void RemoveCheckedDevice()
        {
            // Stops listening on each selected device and takes at most 30 checked devices per
            // call; the rest stay checked for a later removal.
            List<Device> devlist = new List<Device>();
            foreach (Device itm in view_UPnPFinder.Items)
            {
                if (itm.Checked)
                {
                    itm.ListenStatus = false;
                    devlist.Add(itm);
                    if (devlist.Count >= 30) break;
                }
            }
            RemoveDevices(devlist);
            this.UpdateControlStatus();
            CommonAPI.SaveDeviceHistory(this);
        }

        /// <summary>
        /// Keeps the header box and buttons in step with the rows. An empty list unchecks and
        /// disables the header. With no row checked, the buttons are disabled and the header
        /// cleared. With every row checked, the header is checked. With some checked, the header is
        /// cleared and the buttons enabled.
        /// </summary>
        private void UpdateControlStatus()
        {
            if (view_UPnPFinder.Items.Count == 0)
            {
                cbxSelectAll.IsChecked = false;
                cbxSelectAll.IsEnabled = false;
            }
            else
            {
                cbxSelectAll.IsEnabled = true;
                /* Foreach the item to check if all item's checkbox are checked */
                if (CheckedDeviceCounter == 0)
                {
                    this.SetCtrl_IsEnable(false);
                    // When this clears a checked header, cb_SelectAllUnchecked fires; after a
                    // single-row uncheck the flag is false, so the remaining rows keep their
                    // checks.
                    cbxSelectAll.IsChecked = false; //Clear-All-Item-Header-CheckBox
                    return;
                }
                else if (CheckedDeviceCounter == view_UPnPFinder.Items.Count)
                {
                    cbxSelectAll.IsChecked = true;
                }
                else
                {
                    cbxSelectAll.IsChecked = false; //Clear-All-Item-Header-CheckBox
                }
                this.SetCtrl_IsEnable(true);
            }
        }
        #endregion

        #region MultiSelection Involved

        private void RemoveDevices(List<Device> DeviceList)
        {
            if (DeviceList.Count > 0)
            {
                // The dialog receives the bound collection and the device list.
                new WRemoveMessage(itemsource, DeviceList)
                {
                    ShowInTaskbar = false,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = CommonInfo.AM
                }.ShowDialog();
            }
            else
            {
                MessageBox.Show("Please select at least one device", "Warning", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Get the index of the listviewitem which the mouse on it currently
        /// </summary>
        /// <param name="listView"></param>
        /// <returns>index of listviewitem</returns>
        private int IndexUnderDragCursor(ListView listView)
        {
            // Returns -1 when no row is under the pointer or containers are not yet generated;
            // otherwise returns the first row whose bounds contain the pointer.
            int index = -1;

            for (int i = 0; i < listView.Items.Count; i++)
            {
                ListViewItem item = GetListViewItem(listView, i);
                if (IsMouseOver(item))
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        public ListViewItem GetListViewItem(ListView listView, int index)
        {
            // Returns null until the generator has produced containers, so callers must handle
            // null; the as cast also yields null for a container that is not a ListViewItem.
            if (listView.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                return null;

            return listView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
        }

        private bool IsMouseOver(Visual target)
        {
            if (target == null)
            {
                return false;
            }

            // The hit test compares the descendant bounds of target with the point MouseUtilities
            // returns for target.
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            Point mousePos = MouseUtilities.GetMousePosition(target);
            return bounds.Contains(mousePos);
        }

        private void view_UPnPFinder_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                this.RemoveCheckedDevice();
            }
        }

        private void btn_Remove_Click(object sender, RoutedEventArgs e)
        {
            this.RemoveCheckedDevice();
        }
        #endregion

        #region Sort

        /// <summary>
        /// The sort key is taken from the column's DisplayMemberBinding path. The Status column has
        /// none, so a copy of its cell template is created and the path of the Image Source binding
        /// is used. Other template columns, including the checkbox column, are ignored.
        /// </summary>
        private void view_UPnPFinder_Column_Click(object sender, RoutedEventArgs e)
        {
            string sortColumn = String.Empty;

            ListCollectionView lcv = CollectionViewSource.GetDefaultView(this.view_UPnPFinder.ItemsSource) as ListCollectionView;
            if (null == lcv) return;

            GridViewColumnHeader _headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (null == _headerClicked) return;

            if (null != _headerClicked.Column.DisplayMemberBinding)
            {
                sortColumn = ((Binding)_headerClicked.Column.DisplayMemberBinding).Path.Path;
            }
            else if (_headerClicked.Column.Header.ToString() == "Status")
            {
                Image im = (Image)_headerClicked.Column.CellTemplate.LoadContent();
                sortColumn = BindingOperations.GetBinding(im, Image.SourceProperty).Path.Path;
            }
            else return;

            Sort(sortColumn);
        }

        /// <summary>
        /// Sort by specified property.
        /// </summary>
        /// <param name="sortBy">Sorting property</param>
        private void Sort(string sortBy)
        {
            // Copies the rows, sorts the copy with DeviceComparer keyed by sortBy, then clears and
            // refills itemsource. Each Clear and Add raises CollectionChanged, so the column
            // widths are recomputed along the way.
            List<Device> devs = new List<Device>();
            foreach (Device itm in itemsource)
            {
                devs.Add(itm);
            }
            DeviceComparer _comparer = new DeviceComparer();
            _comparer.CompareType = sortBy;
            devs.Sort(_comparer);

            itemsource.Clear();
            foreach (Device itm in devs)
            {
                itemsource.Add(itm);
            }
        }

        #endregion
    }
}
