/*
 * Represents one discovered network device as a bindable WPF row holding its address, MAC, model,
 * name, firmware, password and a status image. Setting ListenStatus to true starts a background
 * thread that probes the IP on port 80 every 30 seconds. The thread keeps the found DeviceControl
 * only when its type and MAC match this entry. Assigning DevCtrl copies the control's details into
 * the row and raises notices, so STATUS and Enable follow whether a matching device answered.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Threading;
using ZennoLix.FenraRia.DeviceControlDriver;
using DeviceType = ZennoLix.Panda.DeviceType;

namespace FenraRia.UI.UPnP {
	public class Device : INotifyPropertyChanged {
		private String m_IP;
		private string m_Authentication;
		private bool m_enable;
		private bool m_checked;
		private string m_model;
		private string m_mac;
		private string m_DevName;
		private DeviceType m_type;
		private Uri m_descUri;
		private DeviceControl m_DevCtrl;
		private Brush m_color;
		private Thread T_PingStatus;
		private UPnPFinder upnp;

		private bool m_enable_auth=true;
		private string m_firmware="";

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(String info) {
			if(PropertyChanged!=null) {
				this.PropertyChanged(this,new PropertyChangedEventArgs(info));
			}
		}

		/// <summary>
		/// TYPE is set through its property, so an XMP type turns authentication off and greys
		/// DisplayColor.
		/// </summary>
		public Device(string mac,String ip,string auth,string model,DeviceType type,UPnPFinder upnp) {
			this.upnp=upnp;
			m_mac=mac;
			m_IP=ip;
			m_Authentication=auth;
			m_model=model;
			TYPE=type;
		}
		/// <summary>
		/// Stops the polling thread when the object is finalized.
		/// </summary>
		~Device() {
			ListenStatus=false;
		}

		private void ThreadingPingStatus() {
			while(true) {
				DeviceControl ctrl=DeviceFinder.FindByHost(this.IP,80);
				if(ctrl!=null) {
					// A host at the same IP that reports a different type or MAC is treated as
					// absent, not as this device.
					if(ctrl.Information.Type!=TYPE || ctrl.Information.MAC!=MAC) {
						DevCtrl=null;
					}else {
						DevCtrl=ctrl;
					}
				}else {
					DevCtrl=null;
				}
				// Raised on every pass, even when nothing changed, so the status image is re-read.
				NotifyPropertyChanged("STATUS");
				Thread.Sleep(30000);
			}

		}
		public bool ListenStatus {
			set {
				if(value) {
					if(T_PingStatus!=null) {
						// An existing thread is replaced only if its state is exactly Background.
						// Any other state returns and leaves it running, such as Background
						// combined with WaitSleepJoin during its sleep.
						if(T_PingStatus.ThreadState!=ThreadState.Background) {
							return;
						}else {
							ListenStatus=false;
						}
					}

					T_PingStatus=new Thread(new ThreadStart(ThreadingPingStatus));
					T_PingStatus.Priority=ThreadPriority.BelowNormal;
					T_PingStatus.IsBackground=true;
					T_PingStatus.Start();
					// Spins until the new thread is alive, so it is running when the setter
					// returns.
					do {
						;
					} while(!T_PingStatus.IsAlive);
				}else if(!value && T_PingStatus!=null) {
					T_PingStatus.Abort();
					// Join waits for the aborted thread to end before the field is cleared.
					T_PingStatus.Join();
					T_PingStatus=null;
				}
			}
		}

		public DeviceControl DevCtrl {
			get {
				return m_DevCtrl;
			}
			set {
				m_DevCtrl=value;
				// A null control keeps the previously copied details and only changes STATUS.
				if(m_DevCtrl!=null) {
					this.MODEL=m_DevCtrl.Information.ModelName;
					this.DeviceName=m_DevCtrl.Information.FriendlyName;
					this.MAC=m_DevCtrl.Information.MAC;
					this.FIRMWARE=m_DevCtrl.Information.FirmwareVersion.ToString();
				}
				NotifyPropertyChanged("STATUS");
			}
		}

		public DeviceType TYPE {
			get {
				return m_type;
			}
			set {
				m_type=value;
				if(m_type==DeviceType.XMP) {
					this.AuthEnable=false;
				}
			}
		}


		public bool AuthEnable {
			get {
				return m_enable_auth;
			}
			set {
				m_enable_auth=value;
				if(m_enable_auth) {
					DisplayColor=new SolidColorBrush(Colors.Black);
				}else {
					DisplayColor=new SolidColorBrush(Colors.Gray);
				}
			}
		}

		public bool Enable {
			get {
				// The getter ignores the stored flag and reports only whether a matching control
				// is set. The setter only changes the colour.
				if(DevCtrl==null) m_enable=false;
				else m_enable=true;
				return m_enable;
			}
			set {
				m_enable=value;
				if(m_enable) {
					DisplayColor=new SolidColorBrush(Colors.Black);
				}else {
					DisplayColor=new SolidColorBrush(Colors.Gray);
				}
			}
		}

		public Brush DisplayColor {
			get {
				return m_color;
			}
			set {
				m_color=value;
			}
		}

		public bool Checked {
			get {
				return m_checked;
			}
			set {
				m_checked=value;
				NotifyPropertyChanged("Checked");
			}
		}

		public string IP {
			get {
				return m_IP;
			}
		}

		public string FIRMWARE {
			get {
				return m_firmware;
			}
			set {
				m_firmware=value;
				NotifyPropertyChanged("FIRMWARE");
			}
		}

		public string DeviceName {
			get {
				return m_DevName;
			}
			set {
				m_DevName=value;
				NotifyPropertyChanged("DeviceName");
			}
		}

		public string MAC {
			get {
				// An empty MAC reads as "Unknown", but a null one is returned as null.
				if(m_mac=="") {
					return "Unknown";
				}
				return m_mac;
			}
			set {
				m_mac=value;
				NotifyPropertyChanged("MAC");
			}
		}

		public string MODEL {
			get {
				if(m_model=="") {
					// An empty model falls back to a name derived from the finder's target type,
					// so upnp must be non-null here.
					return CommonAPI.GetUIModel(this.upnp.targetType);
				}
				return m_model;
			}
			set {
				m_model=value;
				NotifyPropertyChanged("MODEL");
			}
		}

		public string Password {
			get {
				return m_Authentication;
			}
			set {
				m_Authentication=value;
				NotifyPropertyChanged("Password");
				CommonAPI.SaveDeviceHistory(this.upnp);
			}
		}

		public string STATUS {
			get {
				if(DevCtrl==null) {
					// Red LED image when no matching device answered the last probe, green
					// otherwise.
					return "/MgrExp;component/AppData/images/redled.png";
				}else {
					return "/MgrExp;component/AppData/images/greenled.png";
				}
			}
		}

		public Uri DESCURI {
			get {
				return m_descUri;
			}
			set {
				m_descUri=value;
			}
		}
	}
}
