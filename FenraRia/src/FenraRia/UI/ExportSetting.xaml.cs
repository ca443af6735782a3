/*
 * Lets the user send a schedule and its media to players, either over the network to devices
 * listed by a UPnPFinder or as files written to a USB or CF folder. The constructor lists the
 * content files that exist and totals their count and size. The model type decides which export
 * modes the combo offers, and the last used mode is selected again. The host must hand over the
 * finder through Set_upnp before Export is pressed, because the click handler and the network
 * export use it. On export the schedule view is taken, PowerPoint items and, for HMP, text items
 * are converted on a worker thread that the UI thread waits for, and the result goes to one of
 * three export methods that fill an ExportWindow with UploadControl items and show it modally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using FenraRia.UI.UPnP;
using ZennoLix.Panda.Task;
using FenraRia.UI.Export;
using ZennoLix.Panda.Translator;
using System.Threading;
using ZennoLix.FenraRia.DeviceControlDriver;
using DeviceType = ZennoLix.Panda.DeviceType;
using PlayitemType = ZennoLix.Panda.PlayitemType;
namespace FenraRia.UI
{
    /// <summary>
    /// Interaction logic for ExportSetting.xaml
    /// </summary>
    public partial class ExportSetting : UserControl
    {
		/// <summary>
		/// Finder shown in the network panel. Set_upnp assigns it and Release_upnp clears it.
		/// btnExport_Click calls AbortDetect on it in every mode, so it must be set before
		/// exporting.
		/// </summary>
		public UPnPFinder upnp;
		/// <summary>
		/// Last folder chosen in the browse dialog; one value serves both the USB and the CF path
		/// boxes.
		/// </summary>
		private string m_path = "";
		public string Path
		{
			get { return m_path; }
			set{ m_path = value; }
		}            

        /// <summary>
        /// Mode last picked in the combo, which btnExport_Click dispatches on; before any selection
        /// it holds the enum's default value.
        /// </summary>
        private ExportMode expMode;
		/// <summary>
		/// Replaced in btnExport_Click by the main window's schedule view and then by each
		/// translator's result; the export methods read it.
		/// </summary>
		private Schedule outputSchedule = new Schedule();
        private DeviceType mType = DeviceType.Unknown;

        /// <summary>
        /// For an Unknown type the warning is shown and construction stops before
        /// InitializeComponent, so no list or mode is set up. Otherwise each entry whose file is on
        /// disk adds its key to the list, one to the count, and its size divided by 1024 to the
        /// total shown in KB.
        /// </summary>
        public ExportSetting(DeviceType type, Dictionary<string, Content> exportList)
        {
			if(type == DeviceType.Unknown)
			{
                MessageBox.Show("Please select a model before exporting schedule.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}
            this.mType = type;
            
            InitializeComponent();
            
			this.Init_UI_Appearance();

            long totalSize = 0;
            int totalFiles = 0;
            string missFiles = string.Empty;
            foreach (KeyValuePair<string, Content> kvp in exportList)
            {
                if (File.Exists(kvp.Value.FilePath))
                {
                    _exportFiles.Items.Add(kvp.Key);
                    totalSize += kvp.Value.FileSize / 1024;
                    ++totalFiles;
                }
                else
                {
                    missFiles += kvp.Value.FilePath + "\n";
                }
            }
            // Missing files are not counted; all their paths are reported together, one per line,
            // in a single message.
            if (missFiles != string.Empty)
            {
                MessageBox.Show("Files below dont exist:\n" + missFiles);
            }
            _totalFiles.Text = totalFiles.ToString();
            _totalSize.Text = totalSize.ToString();
        }

		/// <summary>
		/// Sets the fixed label texts, hides all three mode panels and fills the mode combo;
		/// filling the combo selects a mode, which shows one panel again.
		/// </summary>
		private void Init_UI_Appearance()
		{
            _expType.Text = "Export mode";
            usbSelectFolder.Content = "Browse...";
            cfSelectFolder.Content = "Browse...";
            string_auth_require.Content = "Device password required";
			labelMedisFiles.Content = "Media files";;
			titleUsbPath.Content = "Destination: ";
			titleCfPath.Content = "Destination: ";
			titleMediaFiles.Text = "Media files: ";
			titleMediaSize.Text = "Media size (KB): ";
			btnExport.Content = "Export";

			// hide all controls
			this.network.Visibility = Visibility.Collapsed;
			this.usb.Visibility = Visibility.Collapsed;
			this.cf.Visibility = Visibility.Collapsed;

			// init. mode combo
			this.InitCb_ExportMode();
		}

		/// <summary>
		/// Detaches the finder from the network panel and drops the reference, undoing Set_upnp.
		/// </summary>
		public void Release_upnp()
		{
			this.network.Child = null;
			this.upnp = null;
		}

		/// <summary>
		/// Places the given finder inside the network panel and tells it the real model for the
		/// selected model name.
		/// </summary>
		public void Set_upnp(UPnPFinder src_upnp)
		{
			this.upnp = src_upnp;
			this.network.Child = upnp;
			upnp.SetDeviceType(CommonAPI.GetRealModel(CommonInfo.SelectedModel));
		}

		/// <summary>
		/// Offers only the modes the model supports: CF for CMP, LAN, USB and CF for NMP, and LAN
		/// and USB for HMP and XMP. Returns false for Unknown before anything is subscribed. A type
		/// not listed adds no items.
		/// </summary>
		private bool InitCb_ExportMode()
		{
			switch(this.mType)
			{
			case DeviceType.CMP:
                this.Cb_ExportMode.Items.Add(ExportMode.CF);
				break;
			case DeviceType.NMP:
				this.Cb_ExportMode.Items.Add(ExportMode.LAN);
				this.Cb_ExportMode.Items.Add(ExportMode.USB);
				this.Cb_ExportMode.Items.Add(ExportMode.CF);
				break;
			case DeviceType.HMP:
				this.Cb_ExportMode.Items.Add(ExportMode.LAN);
				this.Cb_ExportMode.Items.Add(ExportMode.USB);
                break;
            case DeviceType.XMP:
                this.Cb_ExportMode.Items.Add(ExportMode.LAN);
                this.Cb_ExportMode.Items.Add(ExportMode.USB);
                break;
			case DeviceType.Unknown:
				MessageBox.Show("Invalid model name", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
				return false;
			}
            // Subscribing before SelectedIndex is set makes the restore below run
            // Cb_ExportMode_SelectionChanged, which shows the matching panel and writes the mode
            // back to the settings.
            this.Cb_ExportMode.SelectionChanged += new SelectionChangedEventHandler(Cb_ExportMode_SelectionChanged);
            this.Cb_ExportMode.SelectedIndex = -1;

			//--------------------------------------
            // display last exporting mode for user
            switch (Global.Settings.LastUserExportMode)
            {
                // A saved mode the model lacks is mapped to one it has: LAN or USB on CMP becomes
                // CF, and CF on HMP or XMP becomes LAN. Any other saved text picks CF for CMP and
                // LAN for the rest. For example, a saved "CF" on an HMP selects LAN, and through
                // the handler the setting then becomes "LAN". For a model with no items, IndexOf
                // gives -1 and nothing is selected.
                case "LAN":
                    if (this.mType == DeviceType.CMP)
                    {
                        this.Cb_ExportMode.SelectedIndex = this.Cb_ExportMode.Items.IndexOf(ExportMode.CF);
                    }
                    else
                    {
                        this.Cb_ExportMode.SelectedIndex = this.Cb_ExportMode.Items.IndexOf(ExportMode.LAN);
                    }
                    break;
                case "USB":
                    if (this.mType == DeviceType.CMP)
                    {
                        this.Cb_ExportMode.SelectedIndex = this.Cb_ExportMode.Items.IndexOf(ExportMode.CF);
                    }
                    else
                    {
                        this.Cb_ExportMode.SelectedIndex = this.Cb_ExportMode.Items.IndexOf(ExportMode.USB);
                    }
                    break;
                case "CF":
                    if (this.mType == DeviceType.HMP || this.mType == DeviceType.XMP)
                    {
                        this.Cb_ExportMode.SelectedIndex = this.Cb_ExportMode.Items.IndexOf(ExportMode.LAN);
                    }
                    else
                    {
                        this.Cb_ExportMode.SelectedIndex = this.Cb_ExportMode.Items.IndexOf(ExportMode.CF);
                    }
                    break;
                default:
                    if (this.mType == DeviceType.CMP)
                    {
                        this.Cb_ExportMode.SelectedIndex = this.Cb_ExportMode.Items.IndexOf(ExportMode.CF);
                    }
                    else
                    {
                        this.Cb_ExportMode.SelectedIndex = this.Cb_ExportMode.Items.IndexOf(ExportMode.LAN);
                    }
                    break;
            }
            //--------------------------------------

			return true;
		}

        /// <summary>
        /// Both the USB and the CF path boxes get the chosen folder, so switching mode keeps the
        /// destination. A cancelled dialog leaves them unchanged.
        /// </summary>
        private void btnSelectFolder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.ShowNewFolderButton = false;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.Path = dlg.SelectedPath;
                this.usbPath.Text = this.Path;
                this.usbPath.ToolTip = this.Path;
                this.cfPath.Text = this.Path;
                this.cfPath.ToolTip = this.Path;
            }
        }
        
        /// <summary>
        /// Checking the box enables the password box, focuses it and clears its text.
        /// </summary>
        private void expCheckPassword_Checked(object sender, RoutedEventArgs e)
        {
            exportPassword.IsEnabled = true;
            enablePassword(exportPassword.IsEnabled);
        }
        private void expCheckPassword_Unchecked(object sender, RoutedEventArgs e)
        {
            exportPassword.IsEnabled = false;
            enablePassword(exportPassword.IsEnabled);
        }
        /// <summary>
        /// Enables and focuses the password box with an empty password, or disables it. The typed
        /// text is kept when the box is disabled, and export passes it together with the checkbox
        /// state.
        /// </summary>
        private void enablePassword(bool bEnable)
        {
            SolidColorBrush sBlack = new SolidColorBrush(Colors.Black);
            SolidColorBrush sGray = new SolidColorBrush(Colors.Black);
            if (bEnable)
            {
                this.exportPassword.IsEnabled = true;
                this.exportPassword.Focus();
                sGray = new SolidColorBrush(Colors.Gray);
                this.exportPassword.Password = "";
            }
            else
            {
                this.exportPassword.IsEnabled = false;
                sGray = new SolidColorBrush(Colors.Gray);
                determinedPassword();
            }
        }
        private void determinedPassword()
        {
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Each mode panel gets the same fixed height, and the list box calculation below
            // subtracts that height.
            int topSpace = 200;
            network.Height = topSpace;
            usb.Height = topSpace;
            cf.Height = topSpace;
            // Subtracts the fixed rows around the list box: 200 for the mode panel, 35 for the
            // combo row, 35 for the label, 25 and 25 for the count rows, 10 for the list box's 5+5
            // margin and 35 for the button, 365 in all. A control 600 high leaves the list 235,
            // and one less than 365 high leaves it 0.
            _exportFiles.Height = Math.Max(0, e.NewSize.Height - 200 - 35 - 35 - 25 - 25 - 10 - 35);
        }

        /// <summary>
        /// Ignores the -1 reset made while the combo is filled. Only the panel for the chosen mode
        /// is shown, and the mode is saved as the last used one at once, before any export runs.
        /// </summary>
        private void Cb_ExportMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.Cb_ExportMode.SelectedIndex < 0)
			{
				return;
			}

            ExportMode curMode = (ExportMode)this.Cb_ExportMode.SelectedItem;
			this.expMode = curMode;

            switch(curMode)
            {
				case Export.ExportMode.LAN:
					network.Visibility = Visibility.Visible;
                    usb.Visibility = Visibility.Collapsed;
                    cf.Visibility = Visibility.Collapsed;
                    Global.Settings.LastUserExportMode = "LAN";
                    break;
                case Export.ExportMode.USB:
					network.Visibility = Visibility.Collapsed;
					usb.Visibility = Visibility.Visible;
                    cf.Visibility = Visibility.Collapsed;
                    Global.Settings.LastUserExportMode = "USB";
                    break;
                case Export.ExportMode.CF:
					network.Visibility = Visibility.Collapsed;
					usb.Visibility = Visibility.Collapsed;
                    cf.Visibility = Visibility.Visible;
                    Global.Settings.LastUserExportMode = "CF";
                    break;
            }
        }

        /// <summary>
        /// Only checked devices count. It returns false with a warning only when no device is
        /// checked at all. Checked devices without a controller are listed by name, IP and MAC, and
        /// the method still returns true. For example, two checked devices where one has no
        /// controller give a one-line warning and true, and LAN_Export then skips that device.
        /// </summary>
        private bool Check_Device_Avaiable()
        {
            int iCheck = 0;
            // Stays null until the first offline device, so the null tests below mean none was
            // found; appending to null starts from the device text.
            string unavailableDevices = null;
            foreach (Device Dev in upnp.view_UPnPFinder.Items)
            {
                if (Dev.Checked)
                {
                    if (Dev.DevCtrl != null)
                        ++iCheck;
                    else
                        unavailableDevices += Dev.DeviceName + "(" + Dev.IP + ", " + Dev.MAC + ")\n";
                }
            }
            if (iCheck == 0 && unavailableDevices == null)
            {
                MessageBox.Show("Please select at least one device", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            if (unavailableDevices != null)
                MessageBox.Show("Devices below are offline or not connected properly, not going to be processed:\n" + unavailableDevices, "warning");
            return true;
        }

        /// <summary>
        /// The steps run in this order: device checks, stopping detection, taking the schedule,
        /// PowerPoint conversion, then text conversion, which works on the PowerPoint result. The
        /// chosen mode is saved again before that mode's export runs.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
			DeviceType curDevice = CommonAPI.GetRealModel(CommonInfo.SelectedModel);
            if (CommonInfo.SelectedModel == string.Empty)
            {
                return;
            }
            // Device selection is checked only for network export. USB and CF exports ignore the
            // finder's list but still stop its detection below.
            if (expMode == ExportMode.LAN && !Check_Device_Avaiable())
            {
                return;
            }
            upnp.AbortDetect();

			// prepare export schedule
            outputSchedule = CommonInfo.AM.ScheduleView;

            // The library's PowerPoint translator renders the slides at the height of the
            // schedule's first layout.

            this.PPT_Transcoding();
            if (curDevice == DeviceType.HMP)
            {
                this.Text_Transcoding();            
            }

			// A translator can leave the schedule null, and then nothing is exported.
			if(this.outputSchedule == null)
			{
				MessageBox.Show("Schedule translator failed. Abort to export.");
				return;
			}

			// prepare common export window
			ExportWindow exportWnd = new ExportWindow();
			// The chosen export method shares this one window: it adds UploadControl items to the
			// window's panel and shows it.
			exportWnd.ShowInTaskbar = false;
			exportWnd.Owner = CommonInfo.AM;
			exportWnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            exportWnd.ShowInTaskbar = false;

            switch (expMode)
            {
				case Export.ExportMode.LAN:
                    Global.Settings.LastUserExportMode = "LAN";
					this.LAN_Export(exportWnd);
					break;
				case Export.ExportMode.CF:
                    Global.Settings.LastUserExportMode = "CF";
                    // CF_Export returns false only when the folder is missing or cannot be
                    // written.
                    if (!this.CF_Export(exportWnd))
					{
						return;
					}
					break;
				case Export.ExportMode.USB:
                    Global.Settings.LastUserExportMode = "USB";
                    this.USB_Export(exportWnd);
					break;
			}

        }

		/// <summary>
		/// Fails with a message if the folder is missing or cannot be written. NMP, HMP and XMP
		/// write with their own type and USB media, passing the password and whether one is
		/// required; other models write nothing. The window is shown only when LocalExport
		/// succeeds. The method returns true once the folder checks pass, whatever LocalExport
		/// returned.
		/// </summary>
		private bool USB_Export(ExportWindow winExp)
		{
			DeviceType curDevice = CommonAPI.GetRealModel(CommonInfo.SelectedModel);
			if(!Directory.Exists(this.usbPath.Text))
			{
				MessageBox.Show("Directory not found: " + this.usbPath.Text);
				return false;
			}

			// check write permission
			try
			{
				// Write access is tested by creating, closing and deleting a file named tmp in the
				// folder; any exception counts as no access.
				FileInfo file = new FileInfo(System.IO.Path.Combine(this.usbPath.Text, "tmp"));
				file.Create().Close();
				file.Delete();
			}
			catch
			{
				MessageBox.Show("Cannot write to folder: " + this.usbPath.Text);
				return false;
			}

			bool bRet = false;
			UploadControl up = new UploadControl(winExp);

			winExp.panel.Children.Add(up);

            if (curDevice == DeviceType.XMP)
            {
                bRet = up.LocalExport(this.outputSchedule, this.usbPath.Text, DeviceType.XMP, ExportMedia.USB, exportPassword.Password, expCheckPassword.IsChecked.Value);
            }
            else if (curDevice == DeviceType.HMP)
            {
                bRet = up.LocalExport(this.outputSchedule, this.usbPath.Text, DeviceType.HMP, ExportMedia.USB, exportPassword.Password, expCheckPassword.IsChecked.Value);
            }
            else if (curDevice == DeviceType.NMP)
            {
                bRet = up.LocalExport(this.outputSchedule, this.usbPath.Text, DeviceType.NMP, ExportMedia.USB, exportPassword.Password, expCheckPassword.IsChecked.Value);
            }

			if(bRet)
			{
				winExp.ShowDialog();
			}
            return true;
		}

		/// <summary>
		/// Makes the same folder checks as USB_Export, with no password. HMP and NMP write with
		/// their own type, while CMP is written with the NMP type. The window is shown only when
		/// LocalExport succeeds, and true is returned once the folder checks pass.
		/// </summary>
		private bool CF_Export(ExportWindow winExp)
		{
			DeviceType curDevice = CommonAPI.GetRealModel(CommonInfo.SelectedModel);
			if(!Directory.Exists(this.cfPath.Text))
			{
				MessageBox.Show("Directory not found: " + this.cfPath.Text);
				return false;
			}

			// check write permission
			try
			{
				FileInfo file = new FileInfo(System.IO.Path.Combine(this.cfPath.Text, "tmp"));
				file.Create().Close();
				file.Delete();
			}
			catch
			{
				MessageBox.Show("Cannot write to folder: " + this.cfPath.Text);
				return false;
			}

			bool bRet = false;
			UploadControl up = new UploadControl(winExp);

			winExp.panel.Children.Add(up);

			if(curDevice == DeviceType.HMP)
			{ // special case
				bRet = up.LocalExport(this.outputSchedule, this.cfPath.Text, DeviceType.HMP, ExportMedia.CompactFlash, "", false);
			}
			else if(curDevice == DeviceType.NMP)
			{ // special case
				bRet = up.LocalExport(this.outputSchedule, this.cfPath.Text, DeviceType.NMP, ExportMedia.CompactFlash, "", false);
			}
			else if(curDevice == DeviceType.CMP)
			{
				bRet = up.LocalExport(this.outputSchedule, this.cfPath.Text, DeviceType.NMP, ExportMedia.CompactFlash, "", false);
			}            

			if(bRet)
			{
				winExp.ShowDialog();
			}
			return true;
		}

        /// <summary>
        /// Each checked device with a controller gets its stored password, then a disconnect and
        /// reconnect that tests the credentials. NMP and HMP devices whose fetched configuration
        /// has a mode other than "conductor" are skipped. If the fetch fails, the device is
        /// exported anyway. Each device whose NetworkExport starts gets its own UploadControl in
        /// the window.
        /// </summary>
        private void LAN_Export(ExportWindow winExp)
        {
            bool bValid = false;
            // list_offline collects reconnect failures, which are reported as a credentials
            // problem; list_hmp_xmp collects devices in another mode. Both are listed by MAC after
            // the loop.
            List<Device> list_offline = new List<Device>();
            List<Device> list_hmp_xmp = new List<Device>();
            foreach (Device dev in upnp.view_UPnPFinder.Items)
            {
                if (dev.Checked && dev.DevCtrl != null)
                {
                    dev.DevCtrl.Information.Password = dev.Password;
                    dev.DevCtrl.Disconnect();
                    if (!dev.DevCtrl.Connect())
                    {
                        // log unmatched device
                        list_offline.Add(dev);
                        continue;
                    }
                    else
                    {
                        // check device mode
                        if (dev.TYPE == DeviceType.NMP || dev.TYPE == DeviceType.HMP)
                        {
                            if (dev.DevCtrl.FetchConfig())
                            {
                                if (dev.DevCtrl.Configuration.GetCustom("mode") != "conductor")
                                {
                                    list_hmp_xmp.Add(dev);
                                    continue;
                                }
                            }
                        }
                        // Closed here before NetworkExport, which receives the same controller.
                        dev.DevCtrl.Disconnect();
                    }

                    UploadControl up = new UploadControl(winExp, dev);
                    
                    if (up.NetworkExport(dev.DevCtrl, this.outputSchedule))
                    {
                        winExp.panel.Children.Add(up);
                        
                        bValid = true;
                    }
                }
            }
            {
                string sMsg = string.Empty;
                if (list_offline.Count > 0)
                {
                    sMsg += "Incorrect user name or password." + Environment.NewLine;
                    foreach (Device dev in list_offline)
                    {
                        sMsg += dev.MAC + Environment.NewLine;
                    }
                }
                if (list_hmp_xmp.Count > 0)
                {
                    if (sMsg.Length > 0) sMsg += Environment.NewLine;
                    sMsg += "Following device(s) are using different mode:" + Environment.NewLine;
                    foreach (Device dev in list_hmp_xmp)
                    {
                        sMsg += dev.MAC + Environment.NewLine;
                    }
                    sMsg += "Please modify device setting to LAN mode." + Environment.NewLine;
                }
                if (sMsg.Length > 0)
                {
                    MessageBox.Show(sMsg);
                }
                // The window opens only if at least one device started. Finder status updates stay
                // stopped while it is open and restart when it closes.
                if (bValid)
                {
                    try
                    {
                        upnp.StopUpdateStatus();

                        winExp.Owner = CommonInfo.AM;
                        winExp.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        winExp.ShowInTaskbar = false;

                        winExp.ShowDialog();

                        upnp.StartUpdateStatus();
                    }
                    catch { }
                }
            }
        }
        /// <summary>
        /// Looks for any PowerPoint item in any playlist; the break leaves only the inner loop, so
        /// the scan goes on but the result stays true. If PowerPoint is not installed, a warning is
        /// shown and the items are left as they are.
        /// </summary>
        private void PPT_Transcoding()
        {
            bool pptExist = false;
            foreach (Playlist pl in outputSchedule.PlaylistPool.PlaylistsCopy)
            {
                foreach (Playitem pi in pl.PlayitemsCopy)
                {
                    if (pi.Type == PlayitemType.PPT)
                    {
                        pptExist = true;
                        break;
                    }
                }
            }
            if (pptExist)
            {
                if (PowerpointTranscoder.IsPowerpointInstalled)
                {
                    try
                    {
                        AM_Message message = new AM_Message("Prepare PowerPoint slides, please wait...");
                        message.Owner = CommonInfo.AM;
                        // The wait message appears before the worker starts. Join then blocks the
                        // calling thread until the translation ends, so the result is already in
                        // outputSchedule when this method returns.
                        message.Show();
                        Thread thr = new Thread(ThreadScheduleTranslator);
                        thr.Start();
                        thr.Join();
                        thr = null;
                        message.Close();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Warning", MessageBoxButton.OK);
                    }
                }
                else
                {
                    MessageBox.Show("Cannot enable PowerPoint feature.\r\nPowerPoint file will be ignored!", "Warning", MessageBoxButton.OK);
                }
            }
        }
        /// <summary>
        /// Translates from the main window's schedule view rather than the current outputSchedule,
        /// and writes under the data directory's Tmp\ppt folder. On an exception outputSchedule
        /// keeps the schedule set in btnExport_Click, so export goes on without converted slides.
        /// </summary>
        private void ThreadScheduleTranslator()
        {
            try
            {
                outputSchedule = PowerpointTranscoder.ScheduleTranslator(CommonInfo.AM.ScheduleView, Global.Settings.DataDir + "\\Tmp\\ppt");
            }
            catch
            {
                MessageBox.Show("Failed to render PowerPoint slide content.", "Warning", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Uses the same wait message and thread join for text items, and only for HMP.
        /// </summary>
        private void Text_Transcoding()
        {
            bool textExist = false;
            if (CommonAPI.GetRealModel(CommonInfo.SelectedModel) != DeviceType.HMP)
            {//only hmp need to convert txt to img.
                return;
            }
            foreach (Playlist pl in outputSchedule.PlaylistPool.PlaylistsCopy)
            {
                foreach (Playitem pi in pl.PlayitemsCopy)
                {
                    if (pi.Type == PlayitemType.Text)
                    {
                        textExist = true;
                        break;
                    }
                }
            }
            if (textExist)
            {
                try
                {
                    AM_Message message = new AM_Message("Prepare text contents, please wait...");
                    message.Owner = CommonInfo.AM;
                    message.Show();
                    Thread thr = new Thread(ThreadTextTranslator);
                    thr.Start();
                    thr.Join();
                    thr = null;
                    message.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Warning", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Reads outputSchedule, so it converts the PowerPoint result when that step ran. It writes
        /// the images under the data directory's Tmp\txtimage folder, and its result replaces
        /// outputSchedule.
        /// </summary>
        private void ThreadTextTranslator()
        {
            // The text items become image pages, with the arguments the library's TranslatorManager
            // gives this translator for a player family.
            outputSchedule = TextToImage.ScheduleTranslator(outputSchedule, ZennoLix.Panda.DeviceTypeUtility.FamilyOfType(DeviceType.HMP), new DirectoryInfo(System.IO.Path.Combine(Global.Settings.DataDir, @"Tmp\txtimage")), ManagerService.WidgetProfile.Ticker.Id, TextConvent.Image);
        }
    }
}
