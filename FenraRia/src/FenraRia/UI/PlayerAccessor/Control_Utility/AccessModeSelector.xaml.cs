/*
 * A WPF control with three radio buttons (Network, USB and CF) for choosing how to reach a player.
 * It raises ModeChangedEvent with the chosen AccessMode. rb_ModeList holds the buttons still
 * offered, in the order Network, USB, CF. Reset restores all three, DisableMode hides and removes
 * one, and SetWorkingAccessModes applies a MediaInfos by resetting and then disabling each
 * unsupported medium. SetMode, SetFristMode and UncheckAll act only on buttons in that list, so
 * apply the MediaInfos before selecting a mode. CurrentMode follows mAccessMode, which rb_Checked
 * updates when a button becomes checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace FenraRia.UI.PlayerAccessor.Control_Utility
{
    #region main class
    public partial class AccessModeSelector : UserControl
    {
        #region Member
        /// <summary>
        /// The buttons still selectable, in Network, USB, CF order. Its first entry is the one
        /// SetFristMode and the fallback in Update check.
        /// </summary>
        private List<RadioButton> rb_ModeList = new List<RadioButton>();
        public event ModeChangedEventHandler ModeChangedEvent;
        /// <summary>
        /// Starts as Network before any button is checked, so CurrentMode reads Network until
        /// rb_Checked assigns another mode.
        /// </summary>
        private AccessMode mAccessMode = AccessMode.Network;
        #endregion

        #region class constructor
        public AccessModeSelector()
        {
            InitializeComponent();
            // Reset has to come after InitializeComponent, because the rb_ button fields are
            // created there from the XAML.
            Reset();
        }
        #endregion

        #region class properties
        public AccessMode CurrentMode { get { return mAccessMode; } }
        #endregion

        #region public method

        #region DisableMode
        /// <summary>
        /// Collapsing alone is not enough: removing the button from rb_ModeList keeps SetMode,
        /// SetFristMode and UncheckAll from using it. Removing a button that is already gone has no
        /// effect, and AccessMode.Unknown falls to default and changes nothing.
        /// </summary>
        public void DisableMode(AccessMode mode)
        {
            switch (mode)
            {
                case AccessMode.Network:
                    rb_Network.Visibility = Visibility.Collapsed;
                    rb_ModeList.Remove(rb_Network);
                    break;
                case AccessMode.USB:
                    rb_USB.Visibility = Visibility.Collapsed;
                    rb_ModeList.Remove(rb_USB);
                    break;
                case AccessMode.CF:
                    rb_CF.Visibility = Visibility.Collapsed;
                    rb_ModeList.Remove(rb_CF);
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Reset
        public void Reset()
        {
            rb_Network.Visibility = Visibility.Visible;
            rb_USB.Visibility = Visibility.Visible;
            rb_CF.Visibility = Visibility.Visible;

            // Clearing before adding means repeated Reset calls leave exactly three entries, with
            // no duplicates.
            rb_ModeList.Clear();
            rb_ModeList.Add(rb_Network);
            rb_ModeList.Add(rb_USB);
            rb_ModeList.Add(rb_CF);
        }
        #endregion

        #endregion

        #region private method

        #region UserControl_SizeChanged
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Each button takes 80% of the control's new width; for example, a control resized to
            // 250 wide gives buttons 200 wide.
            double width = e.NewSize.Width * 0.8;
            rb_Network.Width = width;
            rb_USB.Width = width;
            rb_CF.Width = width;
        }
        #endregion

        #region rb_Checked
        /// <summary>
        /// ModeChangedEvent is raised only when a handler is attached, so a button may be checked,
        /// including through SetMode or SetFristMode, before any handler subscribes.
        /// </summary>
        private void rb_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb == null) return; ;
            // Maps the sender to its mode. A sender that is none of the three buttons returns
            // before mAccessMode changes and before any event is raised.
            if (rb == rb_Network)
                mAccessMode = AccessMode.Network;
            else if (rb == rb_USB)
                mAccessMode = AccessMode.USB;
            else if (rb == rb_CF)
                mAccessMode = AccessMode.CF;
            else
                return;

            if (ModeChangedEvent != null)
                ModeChangedEvent(this, new ModeChangedEventArgs(mAccessMode));

        }
        #endregion

        #region MediaInfos Setting
        public void SetWorkingAccessModes(MediaInfos info)
        {
            // Resetting first brings back a medium that was disabled for an earlier device. For
            // example, if only USB is supported, the list ends as [rb_USB] and SetFristMode checks
            // USB.
            Reset();
            if (info.Network.IsSupported == false)
                DisableMode(AccessMode.Network);

            if (info.USB.IsSupported == false)
                DisableMode(AccessMode.USB);

            if (info.CF.IsSupported == false)
                DisableMode(AccessMode.CF);
        }
        #endregion

        #region UncheckAll
        private void UncheckAll()
        {
            // Touches only listed buttons; a button removed by DisableMode keeps whatever check
            // state it had.
            foreach (RadioButton rb in rb_ModeList)
                rb.IsChecked = false;
        }
        #endregion

        #region SetMode
        public bool SetMode(AccessMode mode)
        {
            bool ret = false;
            // Because everything is unchecked first, a false return leaves no listed button
            // checked, while mAccessMode keeps the last mode that rb_Checked set.
            UncheckAll();
            switch (mode)
            {
                case AccessMode.Network:
                    if (rb_ModeList.Contains(rb_Network))
                    {
                        rb_Network.IsChecked = true;
                        ret = true;
                    }
                    break;
                case AccessMode.USB:
                    if (rb_ModeList.Contains(rb_USB))
                    {
                        rb_USB.IsChecked = true;
                        ret = true;
                    }
                    break;
                case AccessMode.CF:
                    if (rb_ModeList.Contains(rb_CF))
                    {
                        rb_CF.IsChecked = true;
                        ret = true;
                    }
                    break;
                default:
                    break;
            }
            return ret;
        }
        #endregion

        #region SetFristMode
        /// <summary>
        /// Checks the first remaining button in Network, USB, CF order. With all three disabled it
        /// returns false and nothing is checked.
        /// </summary>
        public bool SetFristMode()
        {
            UncheckAll();
            if (rb_ModeList.Count > 0)
            {
                rb_ModeList[0].IsChecked = true;
                return true;
            }
            return false;
        }
        #endregion

        #region Update
        /// <summary>
        /// Decides by IsVisible rather than list membership. IsVisible is false while the control
        /// is not displayed, so in that case the fallback below runs. A null IsChecked is treated
        /// the same as false.
        /// </summary>
        private void Update(AccessMode mode)
        {
            switch (mode)
            {
                case AccessMode.Network:
                    if (rb_Network.IsVisible)
                    {
                        if (rb_Network.IsChecked == false || rb_Network.IsChecked == null)
                            rb_Network.IsChecked = true;
                        return;
                    }
                    break;
                case AccessMode.USB:
                    if (rb_USB.IsVisible)
                    {
                        if (rb_USB.IsChecked == false || rb_USB.IsChecked == null)
                            rb_USB.IsChecked = true;
                        return;
                    }
                    break;
                case AccessMode.CF:
                    if (rb_CF.IsVisible)
                    {
                        if (rb_CF.IsChecked == false || rb_CF.IsChecked == null)
                            rb_CF.IsChecked = true;
                        return;
                    }
                    break;
            }

            // Reached for a hidden button or an unmatched mode: checks the first listed button, or
            // does nothing if the list is empty.
            if (rb_ModeList.Count > 0)
            {
                rb_ModeList[0].IsChecked = true;
            }
        }
        #endregion

        #endregion
    }
    #endregion

    #region class ModeChangedEventArgs
    public class ModeChangedEventArgs : EventArgs
    {
        #region Member
        public AccessMode Mode;
        #endregion

        #region class constructor
        /// <summary>
        /// Leaves Mode at its default, AccessMode.Unknown, because Unknown is the enum's first
        /// member.
        /// </summary>
        public ModeChangedEventArgs()
        {

        }
        public ModeChangedEventArgs(AccessMode mode)
        {
            this.Mode = mode;
        }
        #endregion
    }
    #endregion
}
