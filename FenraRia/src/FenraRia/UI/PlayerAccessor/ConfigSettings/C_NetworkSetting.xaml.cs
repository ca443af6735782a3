/*
 * A user control that edits a device's IP settings, choosing between DHCP and a static address.
 * The constructor fills its labels from localized application resources. LoadParameters fills the
 * text boxes and radio buttons from a settings dictionary, then calls RadioButton_Click so that
 * only the panel for the chosen mode is enabled. The read-only properties give the current values
 * back, and the address properties return null when the text is not a valid IP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZennoLix.Panda;
using ZennoLix.Panda.PlayerSetting;
using ZennoLix.Utility;

namespace FenraRia.UI.PlayerAccessor.ConfigSettings
{
    /// <summary>
    /// C_NetworkSetting.xaml 的互動邏輯
    /// </summary>
    public partial class C_NetworkSetting : UserControl
    {
        W_DeviceConfig mParent;

        public C_NetworkSetting(W_DeviceConfig mParent)
        {
            this.mParent = mParent;
            InitializeComponent();

            // TryFindResource returns null when a key is missing, so each label keeps its XAML
            // text unless its resource is found.
            string strStaticIp = Application.Current.TryFindResource("Header.StaticIp") as string;
            string strIp = Application.Current.TryFindResource("Header.Ip") as string;
            string strNetmask = Application.Current.TryFindResource("Header.Setting.Netmask") as string;
            string strGateway = Application.Current.TryFindResource("Header.Setting.Gateway") as string;
            string strDomain = Application.Current.TryFindResource("Header.Setting.Domain") as string;


            // The group header takes the same "Header.Ip" text as the IP label.
            if (strIp != null)
            {
                this._group.Header = strIp;
            }
            if (strStaticIp != null)
            {
                this.rdoStatic.Content = strStaticIp;
            }
            if (strIp != null)
            {
                this.txtIp.Content = strIp;
            }
            if (strNetmask != null)
            {
                this.txtNetmask.Content = strNetmask;
            }
            if (strGateway != null)
            {
                this.txtRouter.Content = strGateway;
            }

            if (strDomain != null)
            {
                this.txtDomain.Content = strDomain;
            }
        }

        public void LoadParameters(Dictionary<string, string> SettingsDic, int DeviceCount)
        {
            // An empty dictionary, or one with no "dhcp" key, leaves the controls unchanged. Once
            // "dhcp" is present, the other six keys are read directly, so a missing one throws
            // KeyNotFoundException.
            if (SettingsDic.Count <= 0)
            {
                return;
            }
            if (!SettingsDic.ContainsKey("dhcp"))
            {
                return;
            }

            tb_dhcpClass.Text = SettingsDic["dhcp_class"];

            tb_staticIP.Text = SettingsDic["static_ip"];

            tb_netmask.Text = SettingsDic["netmask"];

            tb_gateway.Text = SettingsDic["gateway"];

            tb_dns.Text = SettingsDic["dns"];

            tb_domain.Text = SettingsDic["domain"];


            if (SettingsDic["dhcp"] == "yes")
            {
                rdoDhcp.IsChecked = true;
            }
            else
            {
                rdoStatic.IsChecked = true;
            }
            // Setting IsChecked in code does not raise the Click event, so the handler is called
            // here to enable the matching panel.
            RadioButton_Click(this, new RoutedEventArgs());
        }

        private void textbox_changed(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null)
            {
                return;
            }
            // Text equal to W_DeviceConfig.StringMultipleConfig is shown in gray and any other
            // text in black. The check runs on every edit.
            tb.Foreground = (tb.Text == W_DeviceConfig.StringMultipleConfig) ? new SolidColorBrush(Colors.Gray) : new SolidColorBrush(Colors.Black);
        }


        #region Get 選取的項目        
        public IpAddress IP_assignMode
        {
            get
            {
                // IsChecked is a bool?, so it is compared with true. If neither button is checked,
                // the result is Unknown.
                if (true == rdoDhcp.IsChecked)
                {
                    return IpAddress.DHCP;
                }
                else if (true == rdoStatic.IsChecked)
                {
                    return IpAddress.Static;
                }
                return IpAddress.Unknown;
            }
        }

        public string DHCP_Class
        {
            get { return tb_dhcpClass.Text; }
        }

        public string Static_IP
        {
            get
            {
                // Returns null rather than the raw text when StringCheck.IsIPString rejects it, so
                // callers can tell invalid input apart from a value.
                if (StringCheck.IsIPString(tb_staticIP.Text))
                {
                    return tb_staticIP.Text;
                }
                else
                {
                    return null;
                }
            }
        }
        public string NetMask_IP
        {
            get
            {
                if (StringCheck.IsIPString(tb_netmask.Text))
                {
                    return tb_netmask.Text;
                }
                else
                {
                    return null;
                }
            }
        }
        public string GateWay_IP
        {
            get
            {
                if (StringCheck.IsIPString(tb_gateway.Text))
                {
                    return tb_gateway.Text;
                }
                else
                {
                    return null;
                }
            }
        }

        public string DNS_IP
        {
            get
            {
                // An empty DNS box is allowed and returns String.Empty. Any other text that
                // IsIPString rejects returns null.
                if (tb_dns.Text == String.Empty)
                {
                    return String.Empty;
                }
                else if (StringCheck.IsIPString(tb_dns.Text))
                {
                    return tb_dns.Text;
                }
                else
                {
                    return null;
                }
            }
        }
        public string Domain
        {
            get { return tb_domain.Text; }
        }
        #endregion

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            // If neither radio button is checked, both panels keep their current enabled state.
            if (true == rdoDhcp.IsChecked)
            {
                pnlDynamic.IsEnabled = true;
                pnlStatic.IsEnabled = false;
            }
            else if (true == rdoStatic.IsChecked)
            {
                pnlDynamic.IsEnabled = false;
                pnlStatic.IsEnabled = true;
            }
        }


    }
}
