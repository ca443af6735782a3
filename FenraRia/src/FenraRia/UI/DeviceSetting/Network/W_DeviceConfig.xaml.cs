/*
 * Provides the settings window for one or more players, with General, Network and Advanced panels
 * hosted in three display boards that toolbar toggle buttons switch between. The list constructor
 * loads the players' shared mode and WAN values into the Advanced panel and wires Apply to the
 * list handler. The parameterless constructor wires Apply to a plain close. Applying runs in two
 * phases: first it validates the panels and builds, per player, a change set holding only values
 * that differ from that player's current configuration. Then it connects to each player, submits
 * the changes with up to three attempts, reboots players whose network or mode settings changed,
 * and shows a short reboot notice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Threading;
using DeviceType = ZennoLix.Panda.DeviceType;

namespace FenraRia.UI.DeviceSetting.Network
{
    using C_AdvanceSetting = FenraRia.UI.PlayerAccessor.ConfigSettings.C_AdvanceSetting;

    public partial class W_DeviceConfig : Window
    {
        /// <summary>
        /// Placeholder shown when the selected players differ in a value; the apply handler leaves
        /// untouched any multi-player name or WAN text field that still holds it.
        /// </summary>
        public const string StringMultipleConfig = "< Multiple selection >";
        private Thickness TableThickness = new Thickness(1);
        private Thickness TableNoThickness = new Thickness(0);

        /// <summary>
        /// Null when built by the parameterless constructor; positions in this list are the keys of
        /// the per-player change sets built on Apply.
        /// </summary>
        public List<FenraRia.UI.UPnP.Device> devConfigList = null;

        /// <summary>
        /// Panels created in Init_UI_Appearance; the apply handler reads their controls directly,
        /// and only the Advanced panel is built without an owner window.
        /// </summary>
        C_GeneralSetting general;
        C_NetworkSetting network;
        C_AdvanceSetting advance;

        #region Construction Excecution

        public W_DeviceConfig(List<FenraRia.UI.UPnP.Device> devConfigList)
        {
            InitializeComponent();

            // Must be assigned before Init_UI_Appearance, which reads the list to fill the
            // Advanced panel.
            this.devConfigList = devConfigList;

            Init_UI_Appearance();

            // Only this constructor routes Apply to the handler that writes settings to the
            // players.
            this.btn_apply.Click += new RoutedEventHandler(btn_apply_To_DeviceList_Click);
        }

        /// <summary>
        /// The list stays null here, so the Advanced panel gets no loaded values and Apply only
        /// closes the window.
        /// </summary>
        public W_DeviceConfig()
        {
            InitializeComponent();

            Init_UI_Appearance();

            this.btn_apply.Click += new RoutedEventHandler(btn_apply_Click);
        }

        /// <summary>
        /// Closes without writing anything to any player.
        /// </summary>
        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Sets captions and icons, creates the three panels and places them in their boards,
        /// preloads the Advanced panel from the player list when one is present, and starts on the
        /// General tab.
        /// </summary>
        void Init_UI_Appearance()
        {
            this.Title = "Player setting";

            this.btn_apply.Content = "Apply";
            this.btn_cancel.Content = "Cancel";

            this.txt_general.Text = "General";
            this.txt_network.Text = "Network";
            this.txt_advance.Text = "Advanced";

            this.img_general.Source = new BitmapImage(new Uri(CommonInfo.iconDevice, UriKind.Relative));
            this.img_network.Source = new BitmapImage(new Uri(CommonInfo.iconNetwork, UriKind.Relative));
            this.img_advance.Source = new BitmapImage(new Uri(CommonInfo.iconAdvance, UriKind.Relative));

            general = new C_GeneralSetting(this);
            network = new C_NetworkSetting(this);
            advance = new C_AdvanceSetting(null);

            this.general_displayBoard.Child = general;
            this.network_displayBoard.Child = network;
            this.advance_displayBoard.Child = advance;

            // The advanced panel (the player accessor's) shows the players' mode and WAN settings
            // the way the other two panels show theirs: a value the players differ in shows the
            // multiple-selection text.
            if (devConfigList != null && devConfigList.Count > 0)
            {
                // deviceType comes from the first player only; the four custom keys are merged
                // across all players.
                Dictionary<string, string> settings = new Dictionary<string, string>();
                settings["deviceType"] = devConfigList[0].TYPE.ToString();
                foreach (string key in new string[] { "mode", "central", "http_proxy", "ftp_proxy" })
                {
                    // Starts from the first player's value; the first player matches itself, so a
                    // one-player list keeps real values. Example: modes "central" and "conductor"
                    // turn the value into the placeholder, and later players keep it there because
                    // no stored value equals the placeholder text.
                    string value = devConfigList[0].DevCtrl.Configuration.GetCustom(key);
                    foreach (FenraRia.UI.UPnP.Device dev in devConfigList)
                    {
                        if (dev.DevCtrl.Configuration.GetCustom(key) != value)
                            value = StringMultipleConfig;
                    }
                    settings[key] = value;
                }
                advance.LoadParameters(settings);
            }

            btnToolBarGeneral.Width = btnToolBarNetwork.Width = btnToolBarAdvance.Width = 80;
            _mainToolBar.Width = 600;

            // Marks the General toggle as the starting tab.
            btnToolBarGeneral.IsChecked = true;
        }

        /// <summary>
        /// Phase one validates and collects a change set for every player; any error shows a
        /// message and returns before any player is contacted, leaving the window open. Phase two
        /// applies the sets one player at a time, and a failure there only skips that player.
        /// </summary>
        private void btn_apply_To_DeviceList_Click(object sender, RoutedEventArgs e)
        {
            // Keyed by the player's position in devConfigList so phase two can reach the player
            // and its controller.
            Dictionary<int, ZennoLix.FenraRia.DeviceControlDriver.DeviceConfiguration> dc = new Dictionary<int, ZennoLix.FenraRia.DeviceControlDriver.DeviceConfiguration>();

            // Shared by all players: once any player's password differs from the new one, the
            // password change is sent to every player that reaches phase two.
            bool changePassword = false;

            foreach (FenraRia.UI.UPnP.Device dev in devConfigList)
            {
                try
                {
                    ZennoLix.FenraRia.DeviceControlDriver.DeviceConfiguration config = new ZennoLix.FenraRia.DeviceControlDriver.DeviceConfiguration();

                    // With one player the typed name is applied as is; with several, a name still
                    // showing the placeholder is skipped so each player keeps its own.
                    if (devConfigList.Count == 1)
                    {
                        if (general.tbDeviceName.IsEnabled && general.tbDeviceName.Text != dev.DevCtrl.Configuration.Get(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.nickname))
                        {
                            config.Set(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.nickname, general.tbDeviceName.Text);
                        }
                    }
                    else if (general.tbDeviceName.IsEnabled && general.tbDeviceName.Text != dev.DevCtrl.Configuration.Get(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.nickname) && general.tbDeviceName.Text != StringMultipleConfig)
                    {
                        config.Set(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.nickname, general.tbDeviceName.Text);
                    }

                    // The combo shows a label; the loop maps it back to the format key for this
                    // player's type and stores it only if it differs. A label with no match for
                    // the type sets nothing.
                    if (general.resolution.IsEnabled && general.resolution.SelectedItem.ToString() != String.Empty)
                    {
                        foreach (KeyValuePair<string, string> res in ProfileAdapter.GetAllResolution(dev.DevCtrl.Information.Type.ToString()))
                        {
                            if (res.Value == general.resolution.SelectedItem.ToString())
                            {
                                if (res.Key == dev.DevCtrl.Configuration.Get(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.video_format))
                                {
                                    break;
                                }

                                config.Set(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.video_format, res.Key);
                                break;
                            }
                        }
                    }

                    // Same label-to-key lookup for the time zone; zone and tzcode are written
                    // together so they stay consistent.
                    if (general._timeZone.IsEnabled && general._timeZone.SelectedItem.ToString() != String.Empty)
                    {
                        foreach (Timezone item in CommonAPI.GetAllTimezone())
                        {
                            if (item.UI == general._timeZone.SelectedItem.ToString())
                            {
                                if (item.ZONE == dev.DevCtrl.Configuration.Get(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.timezone))
                                {
                                    break;
                                }

                                config.Set(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.timezone, item.ZONE);
                                config.Set(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.tzcode, item.TZCODE);
                                break;
                            }
                        }
                    }

                    // Runs when a new password was typed or the blank-password box is checked; a
                    // password equal to the player's current one causes no change and no check.
                    if (general.newPass.Password.Length > 0 || general.chkBlankPassword.IsChecked == true)
                    {
                        if (dev.DevCtrl.Information.Password != general.newPass.Password)
                        {
                            if (ZennoLix.Utility.StringCheck.IsPasswordString(general.newPass.Password))
                            {
                                if (general.newPass.Password == general.rePass.Password)
                                {
                                    changePassword = true;
                                }
                                else
                                {
                                    // Any throw inside this try aborts the whole apply through the
                                    // catch below.
                                    throw new Exception("Passwords do not match");
                                }
                            }
                            else
                            {
                                throw new Exception("New password must consist of numbers or alphabets (0-9, a-z, A-Z), up to 18 characters");
                            }
                        }
                    }

                    // Only the selected addressing mode is handled; other combo entries change
                    // nothing.
                    if (network._type.IsEnabled)
                    {
                        if (network._type.SelectedItem.ToString() == "DHCP")
                        {
                            // Written only when the player is currently "no", so an already-DHCP
                            // player gets no dhcp key and, unless the class changed, no reboot.
                            if (dev.DevCtrl.Configuration.Get(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.dhcp) == "no")
                            {
                                config.Set(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.dhcp, "yes");
                            }

                            if (network._dhcpClass.Text != dev.DevCtrl.Configuration.Get(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.dhcp_class))
                            {
                                config.Set(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.dhcp_class, network._dhcpClass.Text);
                            }
                        }
                        else if (network._type.SelectedItem.ToString() == "Static IP Address")
                        {
                            //Check network setting
                            if (!ZennoLix.Utility.StringCheck.IsIPString(network._staticIP.Text))
                            {
                                throw new Exception("Static IP address is invalid");
                            }

                            if (!ZennoLix.Utility.StringCheck.IsIPString(network._netmask.Text))
                            {
                                throw new Exception("Netmask is invalid");
                            }

                            if (!ZennoLix.Utility.StringCheck.IsIPString(network._gateway.Text))
                            {
                                throw new Exception("Gateway is invalid");
                            }

                            if (!ZennoLix.Utility.StringCheck.IsIPString(network._dns.Text))
                            {
                                throw new Exception("DNS is invalid");
                            }

                            if (network._staticIP.Text != dev.DevCtrl.Configuration.Get(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.static_ip))
                            {
                                config.Set(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.static_ip, network._staticIP.Text);
                            }

                            if (network._netmask.Text != dev.DevCtrl.Configuration.Get(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.netmask))
                            {
                                config.Set(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.netmask, network._netmask.Text);
                            }

                            if (network._gateway.Text != dev.DevCtrl.Configuration.Get(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.gateway))
                            {
                                config.Set(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.gateway, network._gateway.Text);
                            }

                            if (network._dns.Text != dev.DevCtrl.Configuration.Get(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.dns))
                            {
                                config.Set(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.dns, network._dns.Text);
                            }

                            if (network._domain.Text != dev.DevCtrl.Configuration.Get(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.domain))
                            {
                                config.Set(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.domain, network._domain.Text);
                            }

                            // Switching to static also turns DHCP off when the player still
                            // reports "yes".
                            if (dev.DevCtrl.Configuration.Get(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.dhcp) == "yes")
                            {
                                config.Set(ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.dhcp, "no");
                            }
                        }
                    }

                    // The radio choice maps to a mode value: LAN to "conductor", WAN to "central",
                    // USB to "usb"; if none is checked, the mode is left alone.
                    if (advance.rb_lan.IsChecked == true)
                    {
                        //lan

                        if (dev.DevCtrl.Configuration.GetCustom("mode") != "conductor")
                        {
                            config.SetCustom("mode", "conductor");
                        }
                    }
                    else if (advance.rb_wan.IsChecked == true)
                    {
                        //wan

                        if (dev.DevCtrl.Configuration.GetCustom("mode") != "central")
                        {
                            config.SetCustom("mode", "central");
                        }

                        // The central server must pass the HTTP URL check unless it holds the
                        // placeholder.
                        if (advance.tb_centralServer.Text != StringMultipleConfig)
                        {
                            if (!ZennoLix.Utility.StringCheck.IsHttpUrl(advance.tb_centralServer.Text))
                            {
                                throw new Exception("Central Server error.");
                            }

                            if (advance.tb_centralServer.Text != dev.DevCtrl.Configuration.GetCustom("central"))
                            {
                                config.SetCustom("central", advance.tb_centralServer.Text);
                            }
                        }

                        if (advance.tb_httpProxy.Text != StringMultipleConfig)
                        {
                            // Proxies may be empty, which skips the URL check; an empty proxy that
                            // differs from the stored one is written and so clears it.
                            if (advance.tb_httpProxy.Text.Length > 0 && !ZennoLix.Utility.StringCheck.IsHttpUrl(advance.tb_httpProxy.Text))
                            {
                                throw new Exception("HTTP Proxy error.");
                            }

                            if (advance.tb_httpProxy.Text != dev.DevCtrl.Configuration.GetCustom("http_proxy"))
                            {
                                config.SetCustom("http_proxy", advance.tb_httpProxy.Text);
                            }
                        }

                        if (advance.tb_ftpProxy.Text != StringMultipleConfig)
                        {
                            if (advance.tb_ftpProxy.Text.Length > 0 && !ZennoLix.Utility.StringCheck.IsHttpUrl(advance.tb_ftpProxy.Text))
                            {
                                throw new Exception("FTP Proxy error.");
                            }

                            if (advance.tb_ftpProxy.Text != dev.DevCtrl.Configuration.GetCustom("ftp_proxy"))
                            {
                                config.SetCustom("ftp_proxy", advance.tb_ftpProxy.Text);
                            }
                        }
                    }
                    else if (advance.rb_usb.IsChecked == true)
                    {
                        //usb

                        if (dev.DevCtrl.Configuration.GetCustom("mode") != "usb")
                        {
                            config.SetCustom("mode", "usb");
                        }
                    }

                    // Every player reaching this point gets an entry, even with an empty change
                    // set; phase two decides whether to contact it.
                    dc.Add(devConfigList.IndexOf(dev), config);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
            }

            // Set when any player was rebooted, to show the notice after the window closes.
            bool _rebootCheck = false;
            foreach (KeyValuePair<int, ZennoLix.FenraRia.DeviceControlDriver.DeviceConfiguration> i in dc)
            {
                try
                {
                    // Players with nothing to change and no password change skip straight to the
                    // disconnect below.
                    if (changePassword || i.Value.ToDictionary().Count > 0)
                    {
                        string exception = String.Empty;

                        // Up to three attempts; each one pings, reconnects, changes the password
                        // if asked, checks the player is configurable, submits the set and
                        // refetches the configuration. A retry repeats every step, including a
                        // password change that already succeeded.
                        for (int ii = 0; ii < 3; ii++)
                        {
                            try
                            {
                                if (!devConfigList[i.Key].DevCtrl.Ping()) { throw new Exception("Cannot connect to player.\nPlease verify connection and try again later"); }

                                devConfigList[i.Key].DevCtrl.Disconnect();

                                if (!devConfigList[i.Key].DevCtrl.Connect()) { throw new Exception("Connection failed"); }

                                if (changePassword)
                                {
                                    if (devConfigList[i.Key].DevCtrl.ChangePassword(general.newPass.Password))
                                    {
                                        //Passwod apply successfully.
                                        devConfigList[i.Key].Password = devConfigList[i.Key].DevCtrl.Information.Password;
                                    }
                                    else
                                    {
                                        throw new Exception("Password change unsuccessful.");
                                    }
                                }

                                if (i.Value.ToDictionary().Count > 0)
                                {
                                    if (!devConfigList[i.Key].DevCtrl.FetchStatus(ZennoLix.FenraRia.DeviceControlDriver.StatusType.Common)) { throw new Exception("Cannot query device information"); }

                                    if (devConfigList[i.Key].DevCtrl.Status.Configurable == ZennoLix.FenraRia.DeviceControlDriver.State.NotAvailable) { throw new Exception("Player is not configurable now.\nThis could be temporary network problem, please try again later."); }

                                    if (!devConfigList[i.Key].DevCtrl.SubmitConfig(i.Value)) { throw new Exception("Failed to apply changes!"); }

                                    devConfigList[i.Key].DevCtrl.FetchConfig();
                                }

                                // Success clears any text left from an earlier failed attempt.
                                exception = String.Empty;
                                break;
                            }
                            catch (Exception err)
                            {
                                // A failure with an empty message leaves the text of the previous
                                // attempt, or empty if there was none.
                                if (err.Message.Length > 0)
                                {
                                    exception = devConfigList[i.Key].DeviceName + "\n" + err.Message;
                                }

                                ZennoLix.Utilities.Debug.Output(exception);
                            }
                        }

                        // Non-empty text after the loop means the last attempt failed; the outer
                        // catch reports it and moves on.
                        if (exception.Length > 0)
                        {
                            throw new Exception(exception);
                        }

                        if (i.Value.ToDictionary().Count > 0)
                        {
                            foreach (KeyValuePair<string, string> ii in i.Value.ToDictionary())
                            {
                                // && binds tighter than ||, so video_format causes a reboot only
                                // on HMP players, while every other listed key causes one on any
                                // player.
                                if (ii.Key == ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.dhcp.ToString() ||
                                    ii.Key == ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.dhcp_class.ToString() ||
                                    ii.Key == ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.dns.ToString() ||
                                    ii.Key == ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.domain.ToString() ||
                                    ii.Key == ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.gateway.ToString() ||
                                    ii.Key == ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.netmask.ToString() ||
                                    ii.Key == ZennoLix.FenraRia.DeviceControlDriver.GeneralConfigNames.video_format.ToString() && devConfigList[i.Key].DevCtrl.Information.Type == DeviceType.HMP ||
                                    ii.Key == "routing_table" ||
                                    ii.Key == "mode" ||
                                    ii.Key == "central" ||
                                    ii.Key == "http_proxy" ||
                                    ii.Key == "ftp_proxy")
                                {
                                    // One reboot per player is enough, hence the break after the
                                    // first matching key.
                                    if (!devConfigList[i.Key].DevCtrl.Reboot())
                                    {
                                        throw new Exception("Player reboot failed");
                                    }

                                    _rebootCheck = true;
                                    break;
                                }
                            }
                        }
                    }

                    // Reached only on success; the controller reference is then cleared, while a
                    // player whose apply failed keeps its controller.
                    devConfigList[i.Key].DevCtrl.Disconnect();

                    devConfigList[i.Key].DevCtrl = null;
                }
                catch (Exception ex)
                {
                    // Empty messages are not shown; the loop continues with the next player either
                    // way.
                    if (ex.Message.Length > 0)
                    {
                        MessageBox.Show(devConfigList[i.Key].DeviceName + "\n" + ex.Message);
                    }
                    continue;
                }
            }

            // Closes after every player has been tried, even if some failed.
            this.Close();

            if (_rebootCheck)
            {
                // The notice is owned by the main window, since this window is already closed.
                AM_Message restart = new AM_Message("Player(s) are rebooting for the changes to take effect");
                restart.ShowInTaskbar = false;
                restart.Owner = CommonInfo.AM;
                restart.Show();

                // One-shot timer: the first tick after 5000 ms stops it and closes the notice.
                System.Windows.Threading.DispatcherTimer restartTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(5000) };
                restartTimer.Tick += (s, args) => { restartTimer.Stop(); restart.Close(); };
                restartTimer.Start();
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Shows only the board of the toggle that was checked and unchecks the other two, so the
        /// three toggles act as a single choice.
        /// </summary>
        private void btnToolBar_Checked(object sender, RoutedEventArgs e)
        {
            general_displayBoard.Visibility = sender == btnToolBarGeneral ? Visibility.Visible : Visibility.Collapsed;
            network_displayBoard.Visibility = sender == btnToolBarNetwork ? Visibility.Visible : Visibility.Collapsed;
            advance_displayBoard.Visibility = sender == btnToolBarAdvance ? Visibility.Visible : Visibility.Collapsed;

            if (sender != btnToolBarGeneral) { btnToolBarGeneral.IsChecked = false; }
            if (sender != btnToolBarNetwork) { btnToolBarNetwork.IsChecked = false; }
            if (sender != btnToolBarAdvance) { btnToolBarAdvance.IsChecked = false; }
        }

        #endregion Construction Excecution

        #region googletips

        static Color mouseMoveColor = Colors.Yellow;

        #endregion googletips

        
    }
}
