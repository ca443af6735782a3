/*
 * Shows and edits the connection mode (LAN, WAN or, for NMP devices, USB) and the WAN central
 * server and proxy addresses inside the device configuration window. The owning window pushes the
 * merged device settings in through LoadParameters, then reads MODE and the URL properties back
 * when the user applies. A text field holding the window's multiple-selection placeholder means
 * the selected devices disagree, and that value is left untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FenraRia.UI.PlayerAccessor.ConfigSettings
{
    /// <summary>
    /// C_AdvanceSetting.xaml 的互動邏輯
    /// </summary>
    public partial class C_AdvanceSetting : UserControl
    {
        W_DeviceConfig mParent;
        public C_AdvanceSetting(W_DeviceConfig mParent)
        {
            this.mParent = mParent;
            InitializeComponent();

            // Each radio label pairs a fixed transport prefix with a localized mode name from
            // application resources.
            rb_lan.Content = "LAN : " + App.Current.FindResource("Text.Config.Nmp.LanMode");
            rb_usb.Content = "USB : " + App.Current.FindResource("Text.Config.Nmp.UsbMode");
            rb_wan.Content = "WAN : " + App.Current.FindResource("Text.Config.Nmp.WanMode");
        }

        public void LoadParameters(Dictionary<string, string> SettingsDic)
        {
            // An empty dictionary leaves every control as InitializeComponent set it.
            if (SettingsDic.Count <= 0)
                return;
            // Any failure while reading values, such as a "mode" entry arriving without
            // "deviceType", shows the message if it has one and disables all mode choices and the
            // WAN options, so nothing can be edited from partial data.
            try
            {
               if(SettingsDic.ContainsKey("mode"))
               {
                   String mode = SettingsDic["mode"];
                   String model = SettingsDic["deviceType"];
                   SetDeviceMode(mode, model);
               }
               if(SettingsDic.ContainsKey("central"))
               {
                   tb_centralServer.Text = SettingsDic["central"];
               }
               if(SettingsDic.ContainsKey("http_proxy"))
               {
                   tb_httpProxy.Text = SettingsDic["http_proxy"];
               }
               if(SettingsDic.ContainsKey("ftp_proxy"))
               {
                   tb_ftpProxy.Text = SettingsDic["ftp_proxy"];
               }
            }
            catch (Exception ex)
            {
                if(ex.Message.Length > 0)
                    MessageBox.Show(ex.Message);
                rb_lan.IsEnabled = false;
                rb_wan.IsEnabled = false;
                rb_usb.IsEnabled = false;
                _wanOptions.IsEnabled = false;
            }
        }

        /// <summary>
        /// The USB choice is visible only for the NMP model, and Hidden still keeps its layout
        /// space. An unrecognised mode, including the multiple-selection placeholder, leaves every
        /// button unchecked.
        /// </summary>
        void SetDeviceMode(String mode, String model)
        {
            rb_lan.IsEnabled = true;
            rb_wan.IsEnabled = true;
            rb_usb.Visibility = (model == "NMP" ? Visibility.Visible : Visibility.Hidden);
            switch (mode)
            {
                case "conductor": { rb_lan.IsChecked = true; break; }
                case "central": { rb_wan.IsChecked = true; break; }
                case "usb": { rb_usb.IsChecked = true; break; }
            }
        }

        /// <summary>
        /// Checking WAN enables the server and proxy fields, and that change of IsEnabled in turn
        /// drives their visibility in _wanOptions_IsEnabledChanged.
        /// </summary>
        private void _wan_Checked(object sender, RoutedEventArgs e)
        {
            _wanOptions.IsEnabled = true;
        }

        private void _wan_Unchecked(object sender, RoutedEventArgs e)
        {
            _wanOptions.IsEnabled = false;
        }

        /// <summary>
        /// A field holding the multiple-selection placeholder is greyed so it reads as unchanged
        /// across devices; any other text is black.
        /// </summary>
        private void textbox_changed(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if(tb != null)
                tb.Foreground = (tb.Text == W_DeviceConfig.StringMultipleConfig) ? new SolidColorBrush(Colors.Gray) : new SolidColorBrush(Colors.Black);

        }

        private void _wanOptions_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _wanOptions.Visibility = (_wanOptions.IsEnabled) ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Maps the checked radio button to "lan", "wan" or "usb", or to null when none is checked;
        /// the window translates these back into device mode values.
        /// </summary>
        public String MODE
        {
            get
            {
                return (rb_lan.IsChecked == true ) ? "lan" : 
                       (rb_wan.IsChecked == true ) ? "wan" : 
                       (rb_usb.IsChecked == true ) ? "usb" : null ; 
            }
        }

        /// <summary>
        /// Returns the placeholder as is so the caller can skip the field, the text if it passes
        /// the HTTP URL check, or null to signal an invalid entry.
        /// </summary>
        public String CentralServerUrl
        {
            get
            {
                if (tb_centralServer.Text == W_DeviceConfig.StringMultipleConfig)
                    return tb_centralServer.Text;
                return ZennoLix.Utility.StringCheck.IsHttpUrl(tb_centralServer.Text) ? tb_centralServer.Text : null;
            }
        }

        /// <summary>
        /// False while the field still shows the placeholder, meaning the user left the mixed
        /// values alone.
        /// </summary>
        public bool IsHttpProxySet
        {
            get
            {
                return tb_httpProxy.Text != W_DeviceConfig.StringMultipleConfig;
            }
        }
        
        /// <summary>
        /// Empty text yields an empty string, meaning no proxy; valid text is returned as is, and
        /// anything else yields null, which the window turns into an error.
        /// </summary>
        public String HttpProxyUrl
        {
            get
            {
                if (tb_httpProxy.Text.Length == 0)
                    return String.Empty;
                return ZennoLix.Utility.StringCheck.IsHttpUrl(tb_httpProxy.Text) ? tb_httpProxy.Text : null;
            }
        }

        public bool IsFtpProxySet
        {
            get
            {
                return tb_ftpProxy.Text != W_DeviceConfig.StringMultipleConfig;
            }
        }

        /// <summary>
        /// Follows the same empty, valid and null rules as HttpProxyUrl, using the same
        /// StringCheck.IsHttpUrl check.
        /// </summary>
        public String FtpProxyUrl
        {
            get
            {
                if (tb_ftpProxy.Text.Length == 0)
                    return String.Empty;
                return ZennoLix.Utility.StringCheck.IsHttpUrl(tb_ftpProxy.Text) ? tb_ftpProxy.Text : null; 
            }
        }

    }
}
