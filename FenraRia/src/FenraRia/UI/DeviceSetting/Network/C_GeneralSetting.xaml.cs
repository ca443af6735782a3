/*
 * Fills a device-settings panel from the parent window's list of selected devices and links its
 * password controls. The constructor sets the labels, disables every editor, and then calls
 * InitParametersFromDeviceList when the parent has a list. That method enables and fills the name,
 * time zone, time, resolution and password fields, either from one device or by merging the values
 * of several. Where several devices disagree, a field shows "< Multiple selection >" or a blank
 * combo entry instead of a value. The checkbox and password handlers keep "reset to blank" and a
 * typed new password from both being in effect.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using ZennoLix.FenraRia.DeviceControlDriver;
using System.Windows.Media;

using System.Windows;
using DeviceType = ZennoLix.Panda.DeviceType;

namespace FenraRia.UI.DeviceSetting.Network
{
	/// <summary>
	/// C_GeneralSetting.xaml 的互動邏輯
	/// </summary>
	public partial class C_GeneralSetting : UserControl
	{
        /// <summary>
        /// Parent config window; its devConfigList is the set of devices this panel shows, read
        /// each time the panel is filled.
        /// </summary>
        private W_DeviceConfig mParent;

        public C_GeneralSetting(W_DeviceConfig mParent)
        {
            this.mParent = mParent;
            InitializeComponent();
            _group.Header = "Player information";
            title_dev_name.Text = "Player name";
            title_date_setting.Text = "Date/time setting";
            title_current_time.Text = "Current time:";
            title_resolution.Text = "Output resolution";
            gbox_security.Header = "Security";
            chkBlankPassword.Content = "Reset password to blank";
            title_new_password.Text = "New password";
            title_retry_password.Text = "Retype new password";

            // setup default value
            tbDeviceName.IsEnabled = false;
            // The editors start disabled, so with a null device list the panel stays read-only;
            // InitParametersFromDeviceList re-enables only the fields it fills.
            _timeZone.IsEnabled = false;
            resolution.IsEnabled = false;
            chkBlankPassword.IsEnabled = false;
            newPass.IsEnabled = false;
            rePass.IsEnabled = false;

            // A null list skips filling entirely; an empty list is handled inside
            // InitParametersFromDeviceList.
            if (mParent.devConfigList != null)
                InitParametersFromDeviceList();
        }

        /// <summary>
        /// Picks the single-device path, which shows that device's own values, or the multi-device
        /// path, which compares every device against the first. Any exception disables all editors
        /// again, and its message is shown only when non-empty.
        /// </summary>
        private void InitParametersFromDeviceList()
        {
            try
            {
                // An empty list throws with an empty message, so the catch disables the editors
                // without showing a message box.
                if (mParent.devConfigList == null || mParent.devConfigList.Count == 0)
                    throw new Exception("");

                if (mParent.devConfigList.Count == 1)
                {
                    // single device
                    DeviceControl devCtrl = mParent.devConfigList[0].DevCtrl;

                    // Device name
                    tbDeviceName.IsEnabled = true;
                    tbDeviceName.Text = devCtrl.Configuration.Get(GeneralConfigNames.nickname);


                    //Timezone
                    _timeZone.IsEnabled = true;
                    _timeZone.Items.Clear();
                    // Each time zone's UI text is added; the one whose ZONE equals the device's
                    // stored timezone becomes the selection, so an unmatched value leaves nothing
                    // selected.
                    List<Timezone> timezone_list = CommonAPI.GetAllTimezone();
                    foreach(var timezone in timezone_list)
                    {
                        _timeZone.Items.Add(timezone.UI);

                        if(timezone.ZONE == devCtrl.Configuration.Get(GeneralConfigNames.timezone)){
                            _timeZone.SelectedItem = timezone.UI;
                        }
                       
                    }

                    //Time

                    txTime.Text = devCtrl.Status.Time.ToString();
                    

                    //Resolution
                    if (devCtrl.Information.Type == DeviceType.HMP)
                    {
                        // Only HMP devices get an editable resolution list; other types keep the
                        // combo disabled.
                        resolution.IsEnabled = true;
                        resolution.Items.Clear();
                        // GetAllResolution yields key/value pairs. The Value is the text shown,
                        // and the Key is compared with the stored video_format to choose the
                        // selection.
                        foreach (var item in ProfileAdapter.GetAllResolution(devCtrl.Information.Type.ToString()))
                        {
                            resolution.Items.Add(item.Value);
                            if (item.Key == devCtrl.Configuration.Get(GeneralConfigNames.video_format))
                                resolution.SelectedItem = item.Value;
                        }
                    }
                    else
                        resolution.IsEnabled = false;

                    // reset password
                    chkBlankPassword.IsEnabled = true;
                    newPass.IsEnabled = true;
                    rePass.IsEnabled = true;
                }
                else
                {		// multiple device
                    // Starts from the first device's nickname and keeps it only if every other
                    // device matches. For example, nicknames A, A, B stop the loop at the third
                    // device and show the placeholder.
                    string name = mParent.devConfigList[0].DevCtrl.Configuration.Get(GeneralConfigNames.nickname);
                    for (int i = 1; i < mParent.devConfigList.Count; i++)
                    {
                        if (name != mParent.devConfigList[i].DevCtrl.Configuration.Get(GeneralConfigNames.nickname))
                        {
                            name = "< Multiple selection >";
                            break;
                        }
                    }
                    tbDeviceName.IsEnabled = true;
                    tbDeviceName.Text = name;




                    //Timezone
                    _timeZone.IsEnabled = true;
                    _timeZone.Items.Clear();
                    // A leading blank item stands for "devices differ", so it can be selected when
                    // the zones do not agree.
                    _timeZone.Items.Add(string.Empty);
                    List<Timezone> timezone_list = CommonAPI.GetAllTimezone();
                    foreach (var timezone in timezone_list)
                    {
                        _timeZone.Items.Add(timezone.UI);
                    }

                    // Same first-versus-rest comparison as for the name; a mismatch turns the zone
                    // into an empty string, which selects the blank item.
                    string timezone_zone = mParent.devConfigList[0].DevCtrl.Configuration.Get(GeneralConfigNames.timezone);
                    for (int i = 1; i < mParent.devConfigList.Count; i++)
                    {
                        if (timezone_zone != mParent.devConfigList[i].DevCtrl.Configuration.Get(GeneralConfigNames.timezone))
                        {
                            timezone_zone = string.Empty;
                            break;
                        }
                    }
                    if (timezone_zone == string.Empty)
                    {
                        _timeZone.SelectedItem = string.Empty;
                    }
                    else
                    {
                        // Matching by ZONE maps the shared zone back to its display text; a zone
                        // not in the list leaves the selection unchanged.
                        foreach (var timezone in timezone_list)
                        {
                            if (timezone.ZONE == timezone_zone)
                            {
                                _timeZone.SelectedItem = timezone.UI;
                                break;
                            }
                        }
                        
                    }


                    //Time
                    txTime.IsEnabled = false;
                    // Times are compared as their ToString text. The field is disabled here
                    // because several devices have no single editable time.
                    string time = mParent.devConfigList[0].DevCtrl.Status.Time.ToString();

                    for (int i = 1; i < mParent.devConfigList.Count; i++)
                    {
                        if (time != mParent.devConfigList[i].DevCtrl.Status.Time.ToString())
                        {
                            time = "< Multiple selection >";
                            break;
                        }
                    }
                    txTime.Text = time;



                    //Resolution
                    if (mParent.devConfigList[0].DevCtrl.Information.Type == DeviceType.HMP)
                    {
                        // The resolution list and whether it is enabled follow the first device's
                        // type only. The stored formats are merged like the zone, with empty
                        // meaning they differ.
                        string videoFormat = mParent.devConfigList[0].DevCtrl.Configuration.Get(GeneralConfigNames.video_format);
                        for (int i = 1; i < mParent.devConfigList.Count; i++)
                        {
                            if (videoFormat != mParent.devConfigList[i].DevCtrl.Configuration.Get(GeneralConfigNames.video_format))
                            {
                                videoFormat = string.Empty;
                                break;
                            }
                        }

                        resolution.IsEnabled = true;
                        resolution.Items.Clear();
                        resolution.Items.Add(string.Empty);
                        // The blank item is selected first so it stays selected when no key
                        // matches the merged format.
                        resolution.SelectedItem = string.Empty;
                        foreach (var item in ProfileAdapter.GetAllResolution(mParent.devConfigList[0].DevCtrl.Information.Type.ToString()))
                        {
                            resolution.Items.Add(item.Value);
                            if (item.Key == videoFormat)
                                resolution.SelectedItem = item.Value;
                        }
                    }
                    else
                        resolution.IsEnabled = false;

                    // reset password
                    chkBlankPassword.IsEnabled = true;
                    newPass.IsEnabled = true;
                    rePass.IsEnabled = true;
                }
            }
            catch (Exception msg)
            {
                tbDeviceName.IsEnabled = false;
                _timeZone.IsEnabled = false;
                resolution.IsEnabled = false;
                chkBlankPassword.IsEnabled = false;
                newPass.IsEnabled = false;
                rePass.IsEnabled = false;
                // Messages from real errors are shown; the empty-message exception for an empty
                // list is not.
                if (msg.Message.Length > 0)
                    MessageBox.Show(msg.Message);
            }
        }

        /// <summary>
        /// Greys the placeholder so "&lt; Multiple selection &gt;" reads as a hint rather than a
        /// value; any other text is black. Applies to any TextBox whose TextChanged event is bound
        /// to this handler.
        /// </summary>
        private void textbox_changed(object sender, TextChangedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            if(textbox != null)
				 textbox.Foreground =new SolidColorBrush( (textbox.Text == "< Multiple selection >")?Colors.Gray: Colors.Black);
            
        }

        /// <summary>
        /// Checking reset-to-blank disables both password boxes and clears what was typed in them.
        /// </summary>
        private void chkBlankPassword_Checked(object sender, RoutedEventArgs e)
        {
            newPass.IsEnabled = false;
            rePass.IsEnabled = false;
            newPass.Password = rePass.Password = string.Empty;
        }

        /// <summary>
        /// Typing a password unchecks reset-to-blank. Clearing the boxes on check leaves a length
        /// of zero, so it does not undo the check.
        /// </summary>
        private void newPass_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if ((sender as PasswordBox).Password.Length > 0)
                chkBlankPassword.IsChecked = false;
        }

        /// <summary>
        /// Unchecking, either by the user or by newPass_PasswordChanged, re-enables both boxes but
        /// does not restore earlier text.
        /// </summary>
        private void chkBlankPassword_Unchecked(object sender, RoutedEventArgs e)
        {
            newPass.IsEnabled = true;
            rePass.IsEnabled = true;
        }








	}
}
