/*
 * Fills and drives the network settings panel in the device configuration dialog. The constructor
 * starts every field locked, then reads the DHCP and static address values from the parent's
 * device list. With one device, its own values are shown and DHCP or static address can be chosen.
 * With several devices, only a value that all devices share is shown, and only DHCP is offered.
 * Changing the chosen type switches which input fields can be edited.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using ZennoLix.FenraRia.DeviceControlDriver;

namespace FenraRia.UI.DeviceSetting.Network
{
    /// <summary>
    /// Interaction logic for C_NetworkSetting.xaml
    /// </summary>
    public partial class C_NetworkSetting : UserControl
    {
        public const string StringDHCP = "DHCP";
        public const string StringStaticIP = "Static IP Address";
        
        /// <summary>
        /// Owning dialog; its devConfigList supplies the devices whose settings are shown.
        /// </summary>
        W_DeviceConfig mParent;

        public C_NetworkSetting(W_DeviceConfig mParent)
        {
            this.mParent = mParent;

            InitializeComponent();

            // Until the device list is read, only the DHCP class box stays editable and the type
            // list is locked.
            _type.IsEnabled = false;
            _dhcpClass.IsEnabled = true;
            _staticIP.IsEnabled = false;
            _netmask.IsEnabled = false;
            _gateway.IsEnabled = false;
            _domain.IsEnabled = false;
            _dns.IsEnabled = false;

            _group.Header = "IP Configuration";

            title_type.Text = "Type";
            txt_DHCP.Text = "DHCP class";
            txt_staticIP.Text = StringStaticIP;
            txt_Netmask.Text = "Netmask";
            txt_gateway.Text = "Gateway";
            txt_domain.Text = "Domain";
            txt_dns.Text = "DNS";

            // With no list the panel stays in the locked state set above.
            if (mParent.devConfigList != null)
            {
                InitParametersFromDeviceList();
            }
        }

        /// <summary>
        /// Turns the label and input pairs on or off to match the chosen type. DHCP opens only the
        /// class box, static address opens the other five fields, and any other entry (such as the
        /// blank one used for several devices) locks all of them.
        /// </summary>
        private void _type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_type.SelectedItem.ToString() == StringDHCP)
            {
                txt_DHCP.IsEnabled = true;
                _dhcpClass.IsEnabled = true;
                txt_staticIP.IsEnabled = false;
                _staticIP.IsEnabled = false;
                txt_Netmask.IsEnabled = false;
                _netmask.IsEnabled = false;
                txt_gateway.IsEnabled = false;
                _gateway.IsEnabled = false;
                txt_domain.IsEnabled = false;
                _domain.IsEnabled = false;
                txt_dns.IsEnabled = false;
                _dns.IsEnabled = false;
            }
            else if (_type.SelectedItem.ToString() == StringStaticIP)
            {
                txt_DHCP.IsEnabled = false;
                _dhcpClass.IsEnabled = false;
                txt_staticIP.IsEnabled = true;
                _staticIP.IsEnabled = true;
                txt_Netmask.IsEnabled = true;
                _netmask.IsEnabled = true;
                txt_gateway.IsEnabled = true;
                _gateway.IsEnabled = true;
                txt_domain.IsEnabled = true;
                _domain.IsEnabled = true;
                txt_dns.IsEnabled = true;
                _dns.IsEnabled = true;
            }
            else
            {
                txt_DHCP.IsEnabled = false;
                _dhcpClass.IsEnabled = false;
                txt_staticIP.IsEnabled = false;
                _staticIP.IsEnabled = false;
                txt_Netmask.IsEnabled = false;
                _netmask.IsEnabled = false;
                txt_gateway.IsEnabled = false;
                _gateway.IsEnabled = false;
                txt_domain.IsEnabled = false;
                _domain.IsEnabled = false;
                txt_dns.IsEnabled = false;
                _dns.IsEnabled = false;
            }
        }

        /// <summary>
        /// Picks the type entries, the selected type and the shown values from the devices in
        /// mParent.devConfigList; any exception falls into the catch, which puts the controls back
        /// in the locked start state.
        /// </summary>
        private void InitParametersFromDeviceList()
        {
            try
            {
                if (mParent.devConfigList == null || mParent.devConfigList.Count == 0)
                {
                    // The empty message tells the catch to reset the controls without showing a
                    // message box.
                    throw new Exception("");
                }

                // A single device can be switched between both types, so both are listed and its
                // current values are shown.
                if (mParent.devConfigList.Count == 1)
                {
                    _type.Items.Clear();
                    _type.Items.Add(StringDHCP);
                    _type.Items.Add(StringStaticIP);
                    _type.IsEnabled = true;

                    DeviceControl dev = mParent.devConfigList[0].DevCtrl;
                    // Any dhcp value other than "yes" is treated as a static address, and the five
                    // static fields are loaded instead.
                    if (dev.Configuration.Get(GeneralConfigNames.dhcp) == "yes")
                    {
                        _type.SelectedItem = StringDHCP;
                        _dhcpClass.Text = dev.Configuration.Get(GeneralConfigNames.dhcp_class);
                    }
                    else
                    {
                        _type.SelectedItem = StringStaticIP;
                        _staticIP.Text = dev.Configuration.Get(GeneralConfigNames.static_ip);
                        _netmask.Text = dev.Configuration.Get(GeneralConfigNames.netmask);
                        _gateway.Text = dev.Configuration.Get(GeneralConfigNames.gateway);
                        _dns.Text = dev.Configuration.Get(GeneralConfigNames.dns);
                        _domain.Text = dev.Configuration.Get(GeneralConfigNames.domain);
                    }
                }
                else
                {
                    // For several devices the list holds a blank entry and DHCP only, so static
                    // addresses cannot be set for a group here.
                    _type.Items.Clear();
                    _type.Items.Add(string.Empty);
                    _type.Items.Add(StringDHCP);
                    _type.IsEnabled = true;

                    // Keeps the first device's dhcp value only if every other device has the same
                    // one. For example, "yes", "yes", "no" drops it to empty at the third device.
                    string isDhcp = mParent.devConfigList[0].DevCtrl.Configuration.Get(GeneralConfigNames.dhcp);
                    for (int i = 1; i < mParent.devConfigList.Count; i++)
                    {
                        if (isDhcp != mParent.devConfigList[i].DevCtrl.Configuration.Get(GeneralConfigNames.dhcp))
                        {
                            isDhcp = string.Empty;
                            break;
                        }
                    }

                    // The DHCP class is shown only when all devices use DHCP, and only if they
                    // share one class; otherwise the box is left empty.
                    if (isDhcp == "yes")
                    {
                        _type.SelectedItem = StringDHCP;

                        string dhcpClass = mParent.devConfigList[0].DevCtrl.Configuration.Get(GeneralConfigNames.dhcp_class);
                        for (int i = 1; i < mParent.devConfigList.Count; i++)
                        {
                            if (dhcpClass != mParent.devConfigList[i].DevCtrl.Configuration.Get(GeneralConfigNames.dhcp_class))
                            {
                                dhcpClass = string.Empty;
                                break;
                            }
                        }
                        _dhcpClass.Text = dhcpClass;
                    }
                    else
                    {
                        // Mixed or non-DHCP groups select the blank entry, which the type handler
                        // treats as locking every field.
                        _type.SelectedItem = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                _type.IsEnabled = false;
                _dhcpClass.IsEnabled = true;
                _staticIP.IsEnabled = false;
                _netmask.IsEnabled = false;
                _gateway.IsEnabled = false;
                _domain.IsEnabled = false;
                _dns.IsEnabled = false;

                // Only exceptions that carry a message are shown; the deliberate empty one above
                // stays silent.
                if (ex.Message.Length > 0)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Shows the "&lt; Multiple selection &gt;" placeholder text in gray and any real value in
        /// black, for every text box that uses this handler.
        /// </summary>
        private void textbox_changed(object sender, TextChangedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            if (txt != null)
            {
                txt.Foreground = txt.Text == "< Multiple selection >" ? new SolidColorBrush(Colors.Gray) : new SolidColorBrush(Colors.Black);
            }
        }
    }
}
