/*
 * Runs a firmware upgrade for one network device on a background thread and shows its progress and
 * log in this control. Start launches Cpoy on a worker thread, Cancel aborts and joins it, and
 * Retry does both in turn. The worker reports only through UpdateProgress and UpdateMessage, which
 * move each call onto the UI thread. Progress 100 reports completion to the owning Manager, and -1
 * re-enables the Abort and Retry buttons.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using ZennoLix.FenraRia.DeviceControlDriver;
using ZennoLix.Device;


namespace FenraRia.UI.DeviceSetting.UploadManager
{
	public partial class Lan : UserControl, IUpload
	{
		public string MESSAGE
		{
			get { return message; }
			set { message = value; }
		}
		private string message = "test";
		private DeviceControl devCtrl;
		private Thread T_Copy;
		private Manager mgr;
		
		public Lan(DeviceControl devCtrl, string uploadDescription)
		{
			this.devCtrl = devCtrl;
			this.MESSAGE = uploadDescription;
			this.InitializeComponent();
			this.Btn_Cancel.Content = "Abort";
			this.Btn_Retry.Content = "Retry";
			StatusIcon(Lan.Status.upload);
		}
		
		/// <summary>
		/// The finalizer aborts any worker that is still running when the control is finalized.
		/// </summary>
		~Lan()
		{
			Cancel();
		}

		#region "Action condition"
		public void SetBelong(Manager mgr)
		{
			this.BelongTo = mgr;
		}

		public Manager BelongTo
		{
			get { return this.mgr; }
			set { this.mgr = value; }
		}
		
		public bool Start()
		{
			// T_Copy doubles as the running flag, and only Cancel clears it. Start therefore
			// returns false both while a copy is running and after one has finished, until Cancel
			// or Retry is called.
			if(T_Copy == null)
			{
				dest.Text = "IP:" + devCtrl.Information.Host;
				T_Copy		   = new Thread(this.Cpoy);
				T_Copy.Priority = ThreadPriority.Highest;
				T_Copy.Start();
				// Spin until the worker has started (it may already have ended), so true means the copy
				// has begun.
				do
				{}while((T_Copy.ThreadState & ThreadState.Unstarted) != 0);
				return true;
			}
			else
				return false;
		}
		
		public void Cancel()
		{
			if(T_Copy != null)
			{
				// Join waits for the aborted worker to unwind, so Retry's Start never overlaps an
				// old worker. The abort also reaches the catch in Cpoy, so the log shows its
				// message and progress is set to -1.
				T_Copy.Abort();
				T_Copy.Join();
				T_Copy = null;
			}
		}
		
		public void Retry()
		{
			Cancel();
			Start();
		}
		#endregion

        public void Cpoy()
		{
            try
            {
                if (!devCtrl.Information.Firmware.File.Exists)
                    throw new Exception("Firmware not found");
                // version1 is kept so the end of the run can confirm that the reported version
                // actually changed.
                DeviceVersion version1 = devCtrl.Information.FirmwareVersion;
                if ((version1 > new DeviceVersion("")) && (version1 == devCtrl.Information.Firmware.Version))
                    throw new Exception("Firmware is up to date");

                UpdateProgress(5);
                UpdateMessage("Connecting...");
                // Disconnect and reconnect
                if (!devCtrl.Ping())
                    throw new Exception("Cannot find player");
                devCtrl.Disconnect();
                if (!devCtrl.Connect())
                    throw new Exception("Password error");


                // The progress steps are 5, 30, 60, 90 and 100, and 100 triggers the completion
                // report.
                UpdateProgress(30);
                UpdateMessage("Update stage 1...");
                if (!devCtrl.FirmwareUpgrade(devCtrl.Information.Firmware.File.FullName))
                    throw new Exception("Firmware transfer failed.");

                UpdateProgress(60);
                UpdateMessage("Update stage 2...");
                if (!devCtrl.WaitReboot(400))
                    throw new Exception("Player is not responding.");

                UpdateProgress(90);
                // Device information is re-read after the reboot, so the comparison below sees the
                // version that is now installed.
                if (!devCtrl.FetchInformation())
                    throw new Exception("Cannot query device information");
                if (devCtrl.Information.FirmwareVersion == version1)
                    throw new Exception("The firmware has not been modified.");

                UpdateProgress(100);
            }
            catch (Exception ex)
            {
                // Every failure ends here, including the up-to-date case: the message is logged
                // and -1 re-enables the buttons.
                UpdateMessage(ex.Message);
                UpdateProgress(-1);
            }
		}
		
		#region "Animation"
		public void UpdateProgress(int progress)
		{
			// A call from the worker thread is posted asynchronously to the dispatcher with the
			// same argument and then returns. Controls are only touched on their own thread.
			if(m_progress.Dispatcher.CheckAccess() == false)
			{
				m_progress.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
					new ProgressCallback(UpdateProgress), progress);
				return;
			}
			this.m_progress.Value = progress;
			// BelongTo must already be set through SetBelong when a run reaches 100.
			if (progress == 100)
				BelongTo.Report2Complete(this);
			else if (progress == -1)
			{
				Btn_Cancel.IsEnabled = true;
				Btn_Retry.IsEnabled = true;
			}
		}
		
		#region "Change Status"
		public enum Status
		{
			upload	= 0
		}
		
		// Change status icon
		public void StatusIcon(Lan.Status s)
		{
			switch (s)
			{
				case Lan.Status.upload:
					// Only the upload case marshals to the dispatcher. Other values fall through
					// to default and do nothing.
					if(statusIcon.Dispatcher.CheckAccess() == false)
					{
						statusIcon.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
							new StatusIconCallback(StatusIcon), s);
						return;
					}
					statusIcon.Source = new BitmapImage( new Uri(CommonInfo.iconUpload, UriKind.Relative) );
					break;
				default:
					break;
			}
		}
		
		public void UpdateMessage(string msg)
		{
			if(m_message.Dispatcher.CheckAccess() == false)
			{
				m_message.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
					new MessageCallback(UpdateMessage), msg);
				return;
			}
			this.m_message.Items.Add(msg);
			// If no ScrollViewer is found, the entry is still added but the list is not scrolled
			// to it.
			ScrollViewer sView = CommonAPI.FindScroll(this.m_message);
			if (sView == null)
				return;
			sView.ScrollToEnd();
		}
		#endregion
		#endregion

		#region "events"
		private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
		{
			// Abort does not stop the worker itself. It only reports this control to the owning
			// Manager.
			BelongTo.Report2Aborted(this);
		}
		
		private void Btn_Retry_Click(object sender, RoutedEventArgs e)
		{
			Retry();
		}
		#endregion

		#region "Delegate"
		private delegate void ProgressCallback(int progress);
		private delegate void StatusIconCallback(Lan.Status s);
		private delegate void MessageCallback(string msg);
		#endregion
	}
}
