/*
 * Shows a device's general settings (name, time zone, current time, resolution, password reset)
 * and reads the user's edits back out. Every input starts disabled, and LoadParameters fills and
 * enables a field only when the settings dictionary carries its key. The getters turn the display
 * back into values: the chosen time zone's display text becomes its zone and code, and the chosen
 * resolution's text becomes its key, looked up through the stored "deviceType". The device name is
 * null while its box is disabled. The W_DeviceConfig multiple-config marker is drawn gray in text
 * boxes and leaves the time zone unselected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace FenraRia.UI.PlayerAccessor.ConfigSettings
{
    /// <summary>
    /// C_GeneralSetting.xaml 的互動邏輯
    /// </summary>
    public partial class C_GeneralSetting : UserControl
    {
        private W_DeviceConfig mParent;
        /// <summary>
        /// Kept by LoadParameters. The Resolution getter reads its "deviceType" entry, and only a
        /// non-empty load assigns it.
        /// </summary>
        private Dictionary<string, string> SettingsDic;


        public C_GeneralSetting(W_DeviceConfig mParent)
        {
            this.mParent = mParent;
            Init_UIParameter();       
        }

        /// <summary>
        /// Controls stay disabled until LoadParameters supplies data for them, so a page without
        /// settings accepts no input.
        /// </summary>
        private void Init_UIParameter()
        {
            InitializeComponent();
            tbDeviceName.IsEnabled = false;
            cb_timeZone.IsEnabled = false;
            cb_resolution.IsEnabled = false;
            chkBlankPassword.IsEnabled = false;
            pb_newPasswd.IsEnabled = false;
            pb_confirmPasswd.IsEnabled = false;
        }

        public void LoadParameters(Dictionary<string, string> SettingsDic)
        {
            // An empty dictionary returns at once: every field stays disabled and any earlier
            // SettingsDic is kept.
            if (SettingsDic.Count <= 0)
            {
                return;
            }

            this.SettingsDic = SettingsDic;

            if (SettingsDic.ContainsKey("nickname"))
            {
                SetNickName(SettingsDic["nickname"]);
            }
            if (SettingsDic.ContainsKey("timezone"))
            {
                SetTimeZone(SettingsDic["timezone"]);
            }
            if (SettingsDic.ContainsKey("time"))
            {
                SetCurrentTime(SettingsDic["time"]);
            }
            if (SettingsDic.ContainsKey("video_format"))
            {
                // When "video_format" is present, "deviceType" must be present too, or the indexer
                // throws KeyNotFoundException.
                SetResolution(SettingsDic["video_format"], SettingsDic["deviceType"]);
            }
            // Password controls are enabled for any non-empty load, whichever keys it had.
            chkBlankPassword.IsEnabled = true;
            pb_newPasswd.IsEnabled = true;
            pb_confirmPasswd.IsEnabled = true;
        }

       
        private void SetNickName(string nickName)
        {
            tbDeviceName.IsEnabled = true;
            tbDeviceName.Text = nickName;
        }

        private void SetCurrentTime(string time)
        {
            txTime.IsEnabled = true;
            txTime.Text = time;
        }

        private void SetTimeZone(string strTimeZone)
        {
            List<Timezone> TimeZoneList;

            // Clearing first stops repeated loads from duplicating entries. It also resets the
            // selection, so an unmatched zone below leaves nothing selected.
            cb_timeZone.Items.Clear();      
            TimeZoneList = CommonAPI.GetAllTimezone();

            foreach (Timezone tz in TimeZoneList)
            {
                cb_timeZone.Items.Add(tz.UI);
            }
            cb_timeZone.IsEnabled = true;

            // A concrete zone is matched on ZONE, and the combo selects that entry's UI text. The
            // Timezone getter reverses the match through UI.
            if (strTimeZone != W_DeviceConfig.StringMultipleConfig)
            {
                foreach (Timezone tz in TimeZoneList)
                {
                    if (tz.ZONE == strTimeZone)
                    {
                        cb_timeZone.SelectedItem = tz.UI;
                        break;
                    }
                }
            }
            else        // multiple select
            {
                cb_timeZone.SelectedIndex = -1;
            }
        }

        private void DisplayTime(string CurrentTime)
        {
            txTime.IsEnabled = true;
            txTime.Text = CurrentTime;        
        }

        private void SetResolution(string video_format, string modelType)
        {
            cb_resolution.IsEnabled = true;
            cb_resolution.Items.Clear();
            // If video_format matches no key from GetAllResolution, the index stays -1 and
            // Resolution later returns null.
            cb_resolution.SelectedIndex = -1;

            foreach (var item in ProfileAdapter.GetAllResolution(modelType))
            {
                cb_resolution.Items.Add(item.Value);
                if (item.Key == video_format)
                {
                    cb_resolution.SelectedItem = item.Value;
                }
            }
        }

        private void textbox_changed(object sender, TextChangedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            if (txt != null)
            {
                // Gray marks the multiple-config marker text; any other text is black.
                txt.Foreground =
                    (txt.Text == W_DeviceConfig.StringMultipleConfig) ?
                        new SolidColorBrush(Colors.Gray) :
                        new SolidColorBrush(Colors.Black);
            }
        }

        /// <summary>
        /// Clears both boxes so a blank-password reset never goes out together with typed text.
        /// </summary>
        private void chkBlankPassword_Checked(object sender, RoutedEventArgs e)
        {
            pb_newPasswd.IsEnabled = false;
            pb_confirmPasswd.IsEnabled = false;
            pb_newPasswd.Password = pb_confirmPasswd.Password = string.Empty;
        }

        private void newPass_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // A length of zero, as raised when Checked empties the boxes, leaves the check box
            // alone. Any typed character unchecks it, and its Unchecked handler keeps the boxes
            // enabled.
            if ((sender as PasswordBox).Password.Length > 0)
            {
                chkBlankPassword.IsChecked = false;
            }
        }

        private void chkBlankPassword_Unchecked(object sender, RoutedEventArgs e)
        {
            pb_newPasswd.IsEnabled = true;
            pb_confirmPasswd.IsEnabled = true;
        }

        /// <returns>return null if GeneralSetting page is disabled.(e.g. SM500) </returns>
        public string Nickname
        {
            get  {
                return tbDeviceName.IsEnabled ? tbDeviceName.Text : null;                
            }
        }

        /// <summary>
        /// return timezone information. If timezone is not selected, return null.
        /// </summary>
        /// <returns>{ ZONE/TZCODE}</returns>
        public string[] Timezone
        {
            get
            {
                // Fetches the time zone list again and matches the selected display text against
                // each UI value to return { ZONE, TZCODE }. It returns null when nothing is
                // selected or no entry matches.
                if (cb_timeZone.SelectedIndex != -1)
                {
                    List<Timezone> TimeZoneList = CommonAPI.GetAllTimezone();
                    foreach (Timezone tz in TimeZoneList)
                    {
                        if (tz.UI == cb_timeZone.SelectedItem.ToString())
                        {
                            return (new string[] { tz.ZONE, tz.TZCODE });
                        }
                    }
                    return null;
                }
                return null;
            }
        }

        public string Resolution
        {
            get
            {
                if (cb_resolution.SelectedIndex == -1)
                {
                    return null;
                }

                // Maps the display text back to its resolution key through the device type saved
                // at load time. It returns null when no value matches.
                string tp = cb_resolution.SelectedItem.ToString();

                foreach (var item in ProfileAdapter.GetAllResolution(SettingsDic["deviceType"]))
                {
                    if (item.Value == tp)
                    {
                        return item.Key;
                    }
                }
                return null;                
            }
        }

        public bool IsResetPassword
        {
            // IsChecked is null in the indeterminate state, which counts as false.
            get { return chkBlankPassword.IsChecked.GetValueOrDefault() && chkBlankPassword.IsChecked.HasValue; }
        }

        public string NewPasswd
        {
            // Returned as typed. Nothing here compares it with ConfirmPasswd.
            get { return pb_newPasswd.Password; }
        }

        public string ConfirmPasswd
        {
            get { return pb_confirmPasswd.Password; }
        }
    }
}
