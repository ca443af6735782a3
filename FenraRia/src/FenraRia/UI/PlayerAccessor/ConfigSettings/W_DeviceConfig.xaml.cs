/*
 * Lets the user edit settings for one or more devices at once and records, per device, only the
 * values that actually change. SetDeviceList merges every device's settings into one common
 * dictionary, where keys whose values differ become the multiple-selection placeholder, and hands
 * it to the general, network and advanced panels. On apply, each Fetch method compares the panel
 * values with that common dictionary; validation failures are thrown and caught in FetchSettings.
 * The merged changes are then diffed against each device's own settings into DevicesSettings, and
 * the dialog closes with a true result. SetDeviceList must run before apply, because devConfigList
 * and NewSettingDic are set there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ZennoLix.Panda;
using FenraRia.UI.PlayerAccessor.Control_Utility;
using FenraRia;
using ZennoLix.Utility;

namespace FenraRia.UI.PlayerAccessor.ConfigSettings
{
    /// <summary>
    /// W_DeviceConfig.xaml 的互動邏輯
    /// </summary>
    public partial class W_DeviceConfig : Window
    {
        /// <summary>
        /// Devices being edited, set by SetDeviceList and walked on apply.
        /// </summary>
        public Device[] devConfigList;
        /// <summary>
        /// Per device UUID, first the device's own settings; after apply, only the keys whose value
        /// changes for that device.
        /// </summary>
        public Dictionary<Guid, Dictionary<String, String>> DevicesSettings = new Dictionary<Guid, Dictionary<string, string>>();

        C_GeneralSetting m_GeneralSettings;
        C_NetworkSetting m_NetworkSettings;
        C_AdvanceSetting m_AdvanceSettings;

        /// <summary>
        /// Merged settings of all selected devices that every change check compares against.
        /// </summary>
        Dictionary<String, String> NewSettingDic;

        /// <summary>
        /// Shown in place of a value when the selected devices disagree, and treated by the panels
        /// and change checks as "leave as is". It is built from a resource when the type is first
        /// used.
        /// </summary>
        public static String StringMultipleConfig = "< " + App.Current.FindResource("Text.Config.MultiSelection") + " >"; 
        static Color mouseMoveColor = Colors.Yellow; 

        private Thickness TableThickness = new Thickness(1.0);
        private Thickness TableNoThickness = new Thickness(0.0);

        public W_DeviceConfig()
        {
            InitializeComponent();
            Init_UI_Appearance();
        }

        public void SetDeviceList(Device[] Devices)
        {
            // An empty array returns early and leaves devConfigList and NewSettingDic unset.
            if (Devices.Length <= 0)
                return;
            devConfigList = Devices;
            NewSettingDic = GetCommonSettings(Devices);



            m_GeneralSettings.LoadParameters(NewSettingDic);
            // The network panel also receives the number of devices.
            m_NetworkSettings.LoadParameters(NewSettingDic, Devices.Length);
            m_AdvanceSettings.LoadParameters(NewSettingDic);

            // The device list sits in an expander, and its width of 200 matches the window growth
            // in the expander handlers.
            exp_DeviceList.Visibility = Visibility.Visible;
            DeviceListContainer DevList = new DeviceListContainer(Devices);
            DevList.Width = 200;
            DevList.Height = 400;
            exp_DeviceList.Content = DevList;
        }

        /// <summary>
        /// Example: device A has mode "conductor" and device B has "central", so the result holds
        /// mode = placeholder, while a key both report as "yes" stays "yes". At least one device is
        /// required, and deviceType comes from the first device only. Local time is merged the same
        /// way under "time".
        /// </summary>
        Dictionary<String ,String> GetCommonSettings( Device[] Devices )
        {
            Dictionary<String, String> CommonSettings = new Dictionary<String, String>();

            CommonSettings.Add("deviceType", Devices[0].TYPE.ToString());
            // Cleared so the per-device copies match only the current selection.
            DevicesSettings.Clear();
            foreach (Device d in Devices)
            {
                Dictionary<String, String> deviceSettings = new Dictionary<String, String>();
                String time = d.DeviceStatus.LocalTime.ToString();
                if(!CommonSettings.ContainsKey("time"))
                    CommonSettings.Add("time", time);
                else if (CommonSettings["time"] != StringMultipleConfig  && CommonSettings["time"] != time)
                    CommonSettings["time"] = StringMultipleConfig;

                // Settigns is a flat array of alternating keys and values. A key repeated within
                // one device makes Add throw, and so does a UUID repeated across devices.
                for (int i = 0; i < d.DeviceStatus.Settigns.Length; i += 2)
                {
                    String key = d.DeviceStatus.Settigns[i];
                    String value = d.DeviceStatus.Settigns[i + 1];
                    deviceSettings.Add(key, value);

                    // Once a key becomes the placeholder, it stays the placeholder for all later
                    // devices.
                    if (!CommonSettings.ContainsKey(key))
                        CommonSettings.Add(key, value);
                    else if (CommonSettings[key] != StringMultipleConfig && CommonSettings[key] != value)
                        CommonSettings[key] = StringMultipleConfig;
                }
                DevicesSettings.Add(d.UUID, deviceSettings);
            }
            return CommonSettings;
        }

        /// <summary>
        /// The panels are built with this window as their parent and placed in their boards, and
        /// the General tab starts checked.
        /// </summary>
        private void Init_UI_Appearance()
        {
            img_general.Source = CommonAPI.ModelIcon(ZennoLix.Panda.DeviceType.NMP_1000);
            m_GeneralSettings = new C_GeneralSetting(this);
            m_NetworkSettings = new C_NetworkSetting(this);
            m_AdvanceSettings = new C_AdvanceSetting(this);
            general_displayBoard.Child = m_GeneralSettings;
            network_displayBoard.Child = m_NetworkSettings;
            advance_displayBoard.Child = m_AdvanceSettings;

            btnToolBarGeneral.Width = btnToolBarNetwork.Width = btnToolBarAdvance.Width = 80;
            _mainToolBar.Width = 600;
            btnToolBarGeneral.IsChecked = true;
        }

        /// <summary>
        /// True only for a non-null value that differs from the merged value and is not the
        /// placeholder. A null value short-circuits before the lookup; otherwise the key must exist
        /// in NewSettingDic or the lookup throws, which FetchSettings reports.
        /// </summary>
        private bool IsSettingUpdated(String NewSetting ,String SettingKey)
        {
            if(NewSetting != null && NewSetting != NewSettingDic[SettingKey] && NewSetting != StringMultipleConfig)
                return true;
            return false;
        }

        /// <summary>
        /// Merges the three panels' changes; a key that appears in more than one of them is
        /// reported, and its first value is kept.
        /// </summary>
        private Dictionary<String, String> SummarizeSettings(Dictionary<String, String>[] Settings)
        {
            Dictionary<String, String> SummarizedSetting = new Dictionary<String, String>();
            foreach (Dictionary<String, String> dic in Settings)
                if (dic != null)
                    foreach (KeyValuePair<String, String> pair in dic)
                        if (!SummarizedSetting.ContainsKey(pair.Key))
                            SummarizedSetting.Add(pair.Key, pair.Value);
                        else
                            MessageBox.Show("Key adding error:" + pair.Key + " = " + pair.Value);
            return SummarizedSetting;
        }

        /// <summary>
        /// A null result means a message was already shown, so the dialog stays open. Example: dhcp
        /// changed to "no", so a device already at "no" gets no entry and a device at "yes" gets
        /// dhcp = "no".
        /// </summary>
        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            Dictionary<String, String> UpdatedSettings = FetchSettings();
            if (UpdatedSettings == null) //  Something Went Wrong
                return;
            foreach(Device dev in devConfigList)
                DevicesSettings[dev.UUID] = GetUpdatedSettings(DevicesSettings[dev.UUID] ,UpdatedSettings);

            // Closes the dialog with a true result; the caller then reads DevicesSettings.
            DialogResult = true;
        }

        private Dictionary<String, String> FetchSettings()
        {
            // Any exception from the panel reads, including the localized validation messages, is
            // shown and turned into null.
            try
            {
                Dictionary<String, String> GeneralSetting = FetchGeneralSettings();
                Dictionary<String, String> NetworkSetting = FetchNetworkSettings();
                Dictionary<String, String> AdvancedSetting = FetchAdvancedSettings();
                Dictionary<String, String>[] AllSettings = { GeneralSetting, NetworkSetting, AdvancedSetting };
                return SummarizeSettings(AllSettings);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Keeps only the keys whose new value differs from this device's current one; a key the
        /// device does not report is announced and dropped.
        /// </summary>
        private Dictionary<String, String> GetUpdatedSettings(Dictionary<String, String> PlayerSetting, Dictionary<String, String> NewSetting)
        {
            Dictionary<String, String> UpdatedSetting = new Dictionary<string,string>();
            foreach (KeyValuePair<String, String> pair in NewSetting)
                if (PlayerSetting.ContainsKey(pair.Key))
                {
                    if (PlayerSetting[pair.Key] != NewSetting[pair.Key]) // only updated value will be send to player
                        UpdatedSetting.Add(pair.Key, pair.Value); 
                }
                else
                    MessageBox.Show("cant set setting:" + pair.Key + "=" + pair.Value);
            return UpdatedSetting;
        }

        /// <summary>
        /// A null value means the panel rejected its input, so ErrorMessage aborts the whole apply;
        /// otherwise the method returns whether the value changed.
        /// </summary>
        private bool Exception_Check(String Settingkey ,String SettingValue, String ErrorMessage)
        {
            if(SettingValue == null) // invalid
                throw new Exception(ErrorMessage);
            return IsSettingUpdated(SettingValue, Settingkey);
        }

        /// <summary>
        /// The password is sent whenever a new one is typed or a reset is requested, with no
        /// comparison to a current value. It must pass the password rule and match the
        /// confirmation, or the matching localized message is thrown.
        /// </summary>
        private Dictionary<String, String> FetchGeneralSettings()
        {
            Dictionary<String, String> GeneralSetting = new Dictionary<String, String>();
            if (IsSettingUpdated(m_GeneralSettings.Nickname, "nickname"))
                GeneralSetting.Add("nickname", m_GeneralSettings.Nickname);

            // Timezone is a pair: index 0 is compared under "timezone", and index 1 is sent
            // alongside it as "tzcode".
            if (m_GeneralSettings.Timezone != null && IsSettingUpdated(m_GeneralSettings.Timezone[0], "timezone"))
            {
                GeneralSetting.Add("timezone", m_GeneralSettings.Timezone[0]);
                GeneralSetting.Add("tzcode", m_GeneralSettings.Timezone[1]);
            }

            if (IsSettingUpdated(m_GeneralSettings.Resolution, "video_format"))
                GeneralSetting.Add("video_format", m_GeneralSettings.Resolution);

            // password
            if (m_GeneralSettings.NewPasswd.Length > 0 || m_GeneralSettings.IsResetPassword)
                if (StringCheck.IsPasswordString(m_GeneralSettings.NewPasswd))
                    if (m_GeneralSettings.NewPasswd == m_GeneralSettings.ConfirmPasswd)
                        GeneralSetting.Add("admin_passwd", m_GeneralSettings.NewPasswd);
                    else
                        throw new Exception(App.Current.FindResource("Text.Config.NewPasswordNotConfirm") as String); 
                else
                    throw new Exception(App.Current.FindResource("Text.Config.Nmp.NewPasswordRule") as String);
            return GeneralSetting;
        }

        private Dictionary<String, String> FetchNetworkSettings()
        {
            Dictionary<String, String> NetworkSetting = new Dictionary<String, String>();

            // DHCP mode sends dhcp "yes" and the class only where they differ from the merged
            // values.
            if (m_NetworkSettings.IP_assignMode == ZennoLix.Panda.PlayerSetting.IpAddress.DHCP)
            {
                if (IsSettingUpdated("yes", "dhcp"))
                    NetworkSetting.Add("dhcp", "yes"); // switching from "static_ip": to "dhcp":
                if (IsSettingUpdated(m_NetworkSettings.DHCP_Class, "dhcp_class"))
                    NetworkSetting.Add("dhcp_class", m_NetworkSettings.DHCP_Class);
            }
            else if (m_NetworkSettings.IP_assignMode == ZennoLix.Panda.PlayerSetting.IpAddress.Static)
            {
                if (IsSettingUpdated("no", "dhcp"))
                    NetworkSetting.Add("dhcp", "no");
                // Each address must be valid even when unchanged, because Exception_Check throws
                // on null before it compares; the domain is sent without validation.
                if(Exception_Check("static_ip", m_NetworkSettings.Static_IP, App.Current.FindResource("Text.Config.InvalidIp").ToString()))
                    NetworkSetting.Add("static_ip", m_NetworkSettings.Static_IP);
                if(Exception_Check("netmask", m_NetworkSettings.NetMask_IP, App.Current.FindResource("Text.Config.InvalidNetmask").ToString()))
                    NetworkSetting.Add("netmask", m_NetworkSettings.NetMask_IP);
                if(Exception_Check("gateway", m_NetworkSettings.GateWay_IP, App.Current.FindResource("Text.Config.InvalidGateway").ToString()))
                    NetworkSetting.Add("gateway", m_NetworkSettings.GateWay_IP);
                if(Exception_Check("dns", m_NetworkSettings.DNS_IP, App.Current.FindResource("Text.Config.InvalidDns").ToString()))
                    NetworkSetting.Add("dns", m_NetworkSettings.DNS_IP);
                if (IsSettingUpdated(m_NetworkSettings.Domain, "domain"))
                    NetworkSetting.Add("domain", m_NetworkSettings.Domain);
            }
            return NetworkSetting;   
        }

        /// <summary>
        /// Maps the panel's modes back to device values: lan to "conductor", wan to "central" and
        /// usb to "usb", mirroring the advance panel's load. A null MODE adds nothing.
        /// </summary>
        private Dictionary<String, String> FetchAdvancedSettings()
        {
            Dictionary<String, String> AdvancedSetting = new Dictionary<String, String>();
            switch (m_AdvanceSettings.MODE)
            {
                case "lan":
                    {
                        if (IsSettingUpdated("conductor", "mode"))
                            AdvancedSetting.Add("mode", "conductor");
                        break;
                    }
                case "wan":
                    {
                        if (IsSettingUpdated("central", "mode"))
                            AdvancedSetting.Add("mode", "central");

                        // The placeholder check comes first, so a mixed server address is left
                        // alone instead of being validated.
                        if (m_AdvanceSettings.CentralServerUrl != StringMultipleConfig && Exception_Check("central", m_AdvanceSettings.CentralServerUrl, App.Current.FindResource("Text.Config.InvalidServer") as String))
                            AdvancedSetting.Add("central", m_AdvanceSettings.CentralServerUrl);

                        // An empty proxy field is accepted and, if the merged value differs, sent
                        // as an empty string, while invalid text aborts with a message.
                        if (m_AdvanceSettings.IsHttpProxySet)
                        {
                            if (m_AdvanceSettings.HttpProxyUrl == null)
                                throw new Exception(App.Current.FindResource("Text.Config.InvalidHttpProxy") as String);
                            if (IsSettingUpdated(m_AdvanceSettings.HttpProxyUrl, "http_proxy"))
                                AdvancedSetting.Add("http_proxy", m_AdvanceSettings.HttpProxyUrl);
                        }

                        if (m_AdvanceSettings.IsFtpProxySet)
                        {
                            if (m_AdvanceSettings.FtpProxyUrl == null)
                                throw new Exception(App.Current.FindResource("Text.Config.InvalidFtpProxy") as String);
                            if (IsSettingUpdated(m_AdvanceSettings.FtpProxyUrl, "ftp_proxy"))
                                AdvancedSetting.Add("ftp_proxy", m_AdvanceSettings.FtpProxyUrl);
                        }
                        
                        break;
                    }
                case "usb":
                    {
                        if (IsSettingUpdated("usb", "mode"))
                            AdvancedSetting.Add("mode", "usb");
                        break;
                    }
            }
            return AdvancedSetting;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// The three toggle buttons act as tabs: the sender's board is shown, and the other boards
        /// are collapsed and their buttons unchecked.
        /// </summary>
        private void btnToolBar_Checked(object sender, RoutedEventArgs e)
        {
            general_displayBoard.Visibility = sender == btnToolBarGeneral ? Visibility.Visible : Visibility.Collapsed;
            network_displayBoard.Visibility = sender == btnToolBarNetwork ? Visibility.Visible : Visibility.Collapsed;
            advance_displayBoard.Visibility = sender == btnToolBarAdvance ? Visibility.Visible : Visibility.Collapsed;
            if (sender != btnToolBarGeneral)
                btnToolBarGeneral.IsChecked = false;
            if (sender != btnToolBarNetwork)
                btnToolBarNetwork.IsChecked = false;
            if (sender != btnToolBarAdvance)
                btnToolBarAdvance.IsChecked = false;

        }

        /// <summary>
        /// The window and toolbar grow by the 200 width of the device list and shrink back by the
        /// same amount when it collapses.
        /// </summary>
        private void exp_DeviceList_Expanded(object sender, RoutedEventArgs e)
        {
            this.Width += 200;
            _mainToolBar.Width += 200;
        }

        private void exp_DeviceList_Collapsed(object sender, RoutedEventArgs e)
        {
            this.Width -= 200;
            _mainToolBar.Width -= 200;
        }
    }
}
