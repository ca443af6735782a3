/*
 * Collects up to five IP and password pairs, probes each address on a worker thread, and gives the
 * finder the devices whose type matches its target type. The click handler builds Device entries
 * from valid rows and starts lookingDevices on a thread. While that thread runs, WaitForLookup
 * keeps the UI dispatcher pumping. The worker fills _notFound and sets DevCtrl and TYPE on each
 * found entry. The handler then drops the entries that were not found or do not match, reports all
 * three groups in one message box, appends the rest to the finder's addDeviceList and closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;

using ZennoLix.Utilities;
using ZennoLix.FenraRia.DeviceControlDriver;
using DeviceType = ZennoLix.Panda.DeviceType;
using StringCheck = ZennoLix.Utility.StringCheck;

namespace FenraRia.UI.UPnP
{
    /// <summary>
    /// AddDeviceWindow.xaml 的互動邏輯
    /// </summary>
    public partial class AddDeviceWindow : Window
    {
        /// <summary>
        /// Supplied by the caller; its targetType decides which located devices are kept, and its
        /// addDeviceList receives them.
        /// </summary>
        public UPnPFinder m_finder;
        /// <summary>
        /// Filled by the click handler, read by the worker thread while the UI waits, then pruned
        /// down to the devices that were found and match the target type.
        /// </summary>
        public List<Device> addDeviceList = new List<Device>();
        /// <summary>
        /// Written only by lookingDevices, which clears it at the start of each run.
        /// </summary>
        private List<Device> _notFound = new List<Device>();

        public AddDeviceWindow(UPnPFinder _finder)
        {
            m_finder = _finder;
            this.InitializeComponent();
            this.Title = "Add device";
            txtDescription.Text = "Please enter device IP and device password (if set different than default) in table below.";
            Title_ip.Text = "Player IP";
            Title_auth.Text = "Password";
            btn_AddDev.Content = "Add device";
            _ip01.Focus();
            // All five password boxes start with the configured default, so a row needs only an IP
            // when the device keeps that password.
            _auth01.Password = _auth02.Password = _auth03.Password = _auth04.Password = _auth05.Password = Global.Settings.PlayerDefaultPassword;
            // For the XMP model the password boxes are disabled, so every row sends the default
            // password.
            if (CommonAPI.GetRealModel(CommonInfo.SelectedModel) == DeviceType.XMP)
            {
                _auth01.IsEnabled = false;
                _auth02.IsEnabled = false;
                _auth03.IsEnabled = false;
                _auth04.IsEnabled = false;
                _auth05.IsEnabled = false;
            }
        }

        private void btn_AddDev_Click(object sender, RoutedEventArgs e)
        {
            // Each row is checked on its own and skipped silently if its text fails IsIPString;
            // for example, valid IPs in rows 1 and 4 produce two devices. Each new device has type
            // Unknown until the lookup sets TYPE.
            if (StringCheck.IsIPString(_ip01.Text) == true)
            {
                Device _device = new Device("", _ip01.Text, _auth01.Password, "", DeviceType.Unknown, m_finder);
                addDeviceList.Add(_device);
            }
            if (StringCheck.IsIPString(_ip02.Text) == true)
            {
                Device _device = new Device("", _ip02.Text, _auth02.Password, "", DeviceType.Unknown, m_finder);
                addDeviceList.Add(_device);
            }
            if (StringCheck.IsIPString(_ip03.Text) == true)
            {
                Device _device = new Device("", _ip03.Text, _auth03.Password, "", DeviceType.Unknown, m_finder);
                addDeviceList.Add(_device);
            }
            if (StringCheck.IsIPString(_ip04.Text) == true)
            {
                Device _device = new Device("", _ip04.Text, _auth04.Password, "", DeviceType.Unknown, m_finder);
                addDeviceList.Add(_device);
            }
            if (StringCheck.IsIPString(_ip05.Text) == true)
            {
                Device _device = new Device("", _ip05.Text, _auth05.Password, "", DeviceType.Unknown, m_finder);
                addDeviceList.Add(_device);
            }
            // With no valid IP the dialog stays open and nothing is probed.
            if (addDeviceList.Count == 0)
            {
                return;
            }
            else
            {
                AM_Message _msg = new AM_Message("Locating devices from IP, please wait!");
                _msg.Owner = CommonInfo.AM;
                _msg.ShowInTaskbar = false;
                _msg.Show();
                // WaitForLookup keeps processing input, so without this a second click could run
                // this handler again while the lookup is still in progress.
                btn_AddDev.IsEnabled = false;
                Thread thread = new Thread(new ThreadStart(lookingDevices));
                thread.Priority = ThreadPriority.Highest;
                thread.Start();
                // This handler waits, while still processing window messages, until every lookup
                // has finished, so _notFound and each TYPE are complete before they are read below.
                WaitForLookup(thread);
                thread.Abort();
                foreach (Device _d in addDeviceList)
                {
                    // Runs on every entry, including ones removed below as not found or
                    // mismatched.
                    CommonAPI.TransformDeviceToUI(_d, CommonInfo.SelectedModel);
                }
                string _addDevList = "";
                string _notFoundList = "";
                string _typeNotMatch = "";
                // Entries are removed in loops separate from the enumeration of addDeviceList,
                // because removing from a List inside its own foreach throws.
                foreach (Device _d in _notFound)
                {
                    addDeviceList.Remove(_d);
                    _notFoundList += _d.IP + "\r\n";
                }
                List<Device> _typeNotMatchList = new List<Device>();
                foreach (Device _d in addDeviceList)
                {
                    // A found device whose reported type differs from the finder's targetType is
                    // listed as a model mismatch and not added.
                    if (_d.TYPE != this.m_finder.targetType)
                    {
                        _typeNotMatchList.Add(_d);
                        _typeNotMatch += _d.IP + "\r\n";
                    }
                    else
                    {
                        _addDevList += _d.IP + "\r\n";
                    }
                }
                foreach (Device _d in _typeNotMatchList)
                {
                    addDeviceList.Remove(_d);
                }
                _msg.Close();
                // Only non-empty sections appear, each heading followed by its IPs separated by
                // CRLF.
                MessageBox.Show(CommonInfo.AM, (_addDevList.Length > 0 ? "Device added\r\n" + _addDevList + "\n" : "") + (_notFoundList.Length > 0 ? "Cannot find player\r\n" + _notFoundList + "\n" : "") + (_typeNotMatch.Length > 0 ? "Model does not match\r\n" + _typeNotMatch + "\n" : ""), "Welcome", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                foreach (Device _d in addDeviceList)
                {
                    // Entries are appended without checking for duplicates, so the same IP typed
                    // in two rows yields two devices.
                    this.m_finder.addDeviceList.Add(_d);
                }
                this.Close();
            }
        }

        /// <summary>
        /// Runs on the worker thread and probes each host on port 80; a null result marks the
        /// device as not found.
        /// </summary>
        private void lookingDevices()
        {
            _notFound.Clear();
            foreach (Device _d in addDeviceList)
            {
                DeviceControl _deviceCtrl = DeviceFinder.FindByHost(_d.IP, 80);
                if (_deviceCtrl == null)
                {
                    _d.DevCtrl = null;
                    _notFound.Add(_d);
                }
                else
                {
                    _d.DevCtrl = _deviceCtrl;
                    _d.TYPE = _deviceCtrl.Information.Type;
                }
            }
        }
        /// <summary>
        /// Join(50) returns true once the thread ends. Each time it is still running, a frame is
        /// pushed and then ended by a Background-priority callback, so pending higher-priority UI
        /// work runs in every 50 ms slice.
        /// </summary>
        private static void WaitForLookup(Thread thread)
        {
            while (!thread.Join(50))
            {
                DispatcherFrame frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate { frame.Continue = false; }));
                Dispatcher.PushFrame(frame);
            }
        }
        #region 輸入處理
        /// <summary>
        /// Set when Ctrl is pressed; the next key, whatever it is, then passes unfiltered and the
        /// flag resets, so shortcuts such as Ctrl+V work in the IP boxes.
        /// </summary>
        private bool IsCtrl = false;

        private void _ip_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                e.Handled = false;
                return;
            }
            if (IsCtrl == true)
            {
                e.Handled = false;
                IsCtrl = false;
                return;
            }
            if ((e.Key == Key.LeftCtrl) || (e.Key == Key.RightCtrl))
            {
                IsCtrl = true;
                e.Handled = false;
                return;
            }
            // Return moves focus but does not exit, so the filter below still runs and marks
            // Return handled.
            if (e.Key == Key.Return)
            {
                this.btn_AddDev.Focus();
            }
            // Only digits, dots and editing keys reach the box; pasted text bypasses this filter,
            // which is why the click handler still checks IsIPString.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) ||
                (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) ||
                (e.Key == Key.OemPeriod || e.Key == Key.Decimal ||
                 e.Key == Key.Left || e.Key == Key.Right ||
                 e.Key == Key.Home || e.Key == Key.End ||
                 e.Key == Key.Delete || e.Key == Key.Back))
            {
                e.Handled = false;
                return;
            }
            e.Handled = true;
        }
        /// <summary>
        /// Password boxes accept any key; only Return is intercepted, to move focus, and it is left
        /// unhandled.
        /// </summary>
        private void _password_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                e.Handled = false;
                return;
            }
            if (e.Key == Key.Return)
            {
                this.btn_AddDev.Focus();
            }
        }
        #endregion
    }
}
