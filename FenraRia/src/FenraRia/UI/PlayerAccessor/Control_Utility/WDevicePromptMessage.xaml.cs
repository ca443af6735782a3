/*
 * Lists the given devices in a window and reports the user's choice through DialogResult. Each
 * Device wraps a PlayerStatus and exposes read-only values for binding, all computed from
 * DeviceStatus on every read. Only ClearStatus raises PropertyChanged: it blanks the job error,
 * status and detail values and tells bindings to refresh them. Replacing DeviceStatus or changing
 * Work raises nothing, so bound views refresh only when they read again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace FenraRia.UI.PlayerAccessor.Control_Utility
{
    /// <summary>
    /// WDevicePromptMessage.xaml 的互動邏輯
    /// </summary>
    public partial class WDevicePromptMessage : Window
    {
        /// <summary>
        /// Devices are added in list order; a null list throws at the foreach.
        /// </summary>
        public WDevicePromptMessage(List<Device> DeviceList)
        {
            InitializeComponent();
            foreach (Device ds in DeviceList)
            {
                lv_Devices.Items.Add(ds);
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // OK is the only path that sets DialogResult to true. Cancel leaves it unset, so a
            // ShowDialog caller gets false.
            this.DialogResult = true;
            Close();
        }

        /// <summary>
        /// Cancel Event 
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }        
       
    }

    /// <summary>
    /// Device class is for the items shown in ListView "lv_Devices".
    /// </summary>
    public class Device : INotifyPropertyChanged
    {
        /// <summary>
        /// Every property below reads this field when it is read, so it must be set before binding.
        /// </summary>
        public ZennoLix.Panda.PlayerStatus DeviceStatus;

        //Notify property change
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The only caller is ClearStatus, which passes the names of the three properties it
        /// affects.
        /// </summary>
        void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }


        /// <summary>
        /// Only IsExport reads this value.
        /// </summary>
        public WorkingMode Work = WorkingMode.Unknown;

        string m_location = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="status">Status of a device</param>
        public Device(ZennoLix.Panda.PlayerStatus status)
        {
            DeviceStatus = status;
        }

        #region Basic player info
        public string Log { get { return DeviceStatus.Log; } }
        public string JobStateMessage { get { return DeviceStatus.JobStateMessage; } }
        public ZennoLix.Panda.DeviceType TYPE { get { return DeviceStatus.Type; } }
        /// <summary>
        /// Shows "N/A" when Version is empty. A null Version would throw on Length.
        /// </summary>
        public string Firmware { get { return DeviceStatus.Version.Length > 0 ? DeviceStatus.Version : "N/A"; } }
        public Guid UUID { get { return DeviceStatus.Uuid; } }
        public BitmapSource PlayerModelIconPath
        {
            // The icon is looked up again on every read rather than cached.
            get { return CommonAPI.ModelIcon(DeviceStatus.Type); }
        }
        public string OnLineStatusIconPath
        {
            get
            {
                // Online and Idle both show green. Missing and any unlisted state fall through to
                // red. The value returned is the relative path that ImageResource built the image
                // from.
                switch (DeviceStatus.OnlineState)
                {
                    case ZennoLix.Panda.OnlineState.Online:
                    case ZennoLix.Panda.OnlineState.Idle:
                        return ZennoLix.Panda.UI.ImageResource.GreenLed.UriSource.ToString();
                    case ZennoLix.Panda.OnlineState.InvalidPassword:
                        return ZennoLix.Panda.UI.ImageResource.InvalidPassword.UriSource.ToString();
                    case ZennoLix.Panda.OnlineState.Missing:
                    default:
                        return ZennoLix.Panda.UI.ImageResource.RedLed.UriSource.ToString();
                }
            }
        }
        public string IP { get { return DeviceStatus.Host; } }
        public string DeviceName { get { return DeviceStatus.Name; } }
        public string MAC { get { return DeviceStatus.Mac; } }
        /// <summary>
        /// DateTime.MinValue means no time was reported. Other values format in the current
        /// culture.
        /// </summary>
        public string LocalTime { get { return DeviceStatus.LocalTime == DateTime.MinValue ? "N/A" : DeviceStatus.LocalTime.ToString(); } }
        /// <summary>
        /// Falls back to the MAC when Host is empty, so a device without an address is still
        /// identified.
        /// </summary>
        public string Location { get { return DeviceStatus.Host.Length > 0 ? DeviceStatus.Host : DeviceStatus.Mac; } }
        public string MODEL
        {
            get
            {                
                // For whitebox units, the name comes from settings keyed by device type instead of
                // the model the device reports.
                return DeviceStatus.IsWhitebox ? ManagerService.Settings.ProductModelName(DeviceStatus.Type) : DeviceStatus.Model;
            }
        }
        #endregion

        #region Bool

        //If log available
        public bool IsLogAvailable { get { return DeviceStatus.Log.Length > 0; } }

        public bool IsExport 
        { 
            get { return Work == WorkingMode.Export; } 
        }

        public bool IsOnline
        {
            get
            {
                // This uses the same Online/Idle grouping as the green LED, so IsOnline is true
                // exactly when the green icon shows.
                switch (DeviceStatus.OnlineState)
                {
                    case ZennoLix.Panda.OnlineState.Online:
                    case ZennoLix.Panda.OnlineState.Idle:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool IsPasswdError
        {
            get
            {
                return DeviceStatus.OnlineState == ZennoLix.Panda.OnlineState.InvalidPassword;
            }
        }

        public bool IsErrorOccured
        {
            get
            {
                // While ClearStatus is set, a Failed job reads as no error.
                if (bClearStatus == true)
                {
                    return false;
                }

                var state = DeviceStatus.JobState;
                return state == ZennoLix.Panda.JobState.Failed;
            }
        }

        public bool IsWorking
        {
            // Pending counts as working, but bShowProgressBar is true only for Executing. A
            // pending job therefore shows as busy with no bar.
            get { return DeviceStatus.JobState == ZennoLix.Panda.JobState.Pending || DeviceStatus.JobState == ZennoLix.Panda.JobState.Executing; }
        }

        public double Progress
        {
            get { return Convert.ToDouble(DeviceStatus.JobProgressPercentage); }
        }

        //Handle flags. NotifyPropertyChaged when bClearStatus changed.
        public string titleInputPasswd { get { return "Input password below"; } }
        public bool bShowProgressBar { get { return DeviceStatus.JobState == ZennoLix.Panda.JobState.Executing; } }
        bool bClearStatus = false;
        /// <summary>
        /// Write-only. Setting it to false restores the real job values. It notifies even when the
        /// value has not changed.
        /// </summary>
        public bool ClearStatus
        {
            set
            {
                bClearStatus = value;
                NotifyPropertyChanged("IsErrorOccured");
                NotifyPropertyChanged("JobStatus");
                NotifyPropertyChanged("Job_Detail");
            }
        }
        #endregion

        #region String

        public string OnlineStatus
        {
            get
            {
                // Unlike the LED icon, an unlisted state reads "unknown" here rather than offline.
                switch (DeviceStatus.OnlineState)
                {
                    case ZennoLix.Panda.OnlineState.Online:
                    case ZennoLix.Panda.OnlineState.Idle:
                        return "On line";
                    case ZennoLix.Panda.OnlineState.Missing:
                        return "Off line";
                    case ZennoLix.Panda.OnlineState.InvalidPassword:
                        return "InvalidPassword";
                    default:
                        return "unknown";
                }
            }
        }

        public string JobStatus
        {
            get
            {
                // None and any unlisted job state also give an empty string.
                if (bClearStatus == true) return string.Empty;
                switch (DeviceStatus.JobState)
                {
                    case ZennoLix.Panda.JobState.None: return string.Empty;
                    case ZennoLix.Panda.JobState.Pending: return "Preparing...";
                    case ZennoLix.Panda.JobState.Executing: return "Processing...";
                    case ZennoLix.Panda.JobState.Completed: return "Completed.";
                    case ZennoLix.Panda.JobState.Failed: return "Failed.";
                    case ZennoLix.Panda.JobState.Canceled: return "Canceled.";
                    default: return string.Empty;
                }
            }
        }

        public string Job_Detail
        {
            get
            {
                // This carries the same text as JobStateMessage, but it is blanked while
                // ClearStatus is set.
                if (bClearStatus == true) return string.Empty;
                return DeviceStatus.JobStateMessage; 
            }
        }

        #endregion
    }

}
