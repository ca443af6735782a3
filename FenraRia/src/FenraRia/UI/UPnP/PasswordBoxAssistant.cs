/*
 * Lets a PasswordBox take part in binding through attached properties: BindPassword switches on
 * tracking of typed changes, and BoundPassword carries the value. A new BoundPassword is written
 * into the box, while text typed in the box goes back to BoundPassword only when the box loses
 * focus. In both directions the password is also set as the box's tooltip, so it shows in clear
 * text.
 */
using System;

namespace FenraRia.UI.UPnP
{
    using System.Windows;
    using System.Windows.Controls;

    public static class PasswordBoxAssistant
    {
        /// <summary>
        /// OnBoundPasswordChanged runs only when the value differs from this default string or from
        /// the last value set.
        /// </summary>
        public static readonly DependencyProperty BoundPassword =
          DependencyProperty.RegisterAttached("BoundPassword", typeof(string),
          typeof(PasswordBoxAssistant), new FrameworkPropertyMetadata("**+**+*+*+**+*+*", OnBoundPasswordChanged));

        public static readonly DependencyProperty BindPassword =
      DependencyProperty.RegisterAttached("BindPassword", typeof(bool),
      typeof(PasswordBoxAssistant), new PropertyMetadata(false, OnBindPasswordChanged));

        private static readonly DependencyProperty UpdatingPassword =
          DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool),
          typeof(PasswordBoxAssistant));


        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox box = d as PasswordBox;

            // only handle this event when the property is attached to a PasswordBox
            if (box == null)
            {
                return;
            }

            // avoid recursive updating by ignoring the box's changed event
            box.PasswordChanged -= HandlePasswordChanged;
            string newval = (string)e.NewValue;
            // Writing only a different value leaves the box untouched when its own text comes back
            // through the binding.
            if (box.Password != newval)
            {
                box.Password = newval;
            }
            box.ToolTip = newval;

            // re-enable the event
            box.PasswordChanged += HandlePasswordChanged;
            // When the box loses focus, the typed text is written back to BoundPassword.
            box.LostFocus += box_LostFocus;
        }

        static void box_LostFocus(object sender, RoutedEventArgs e)
        {
            PasswordBox box = sender as PasswordBox;
            box.ToolTip = box.Password;
            // This raises OnBoundPasswordChanged, which finds the box already holding the value
            // and so only refreshes the tooltip and the handlers.
            SetBoundPassword(box, box.Password);
        }

        private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            // when the BindPassword attached property is set on a PasswordBox,
            // start listening to its PasswordChanged event

            PasswordBox box = dp as PasswordBox;

            if (box == null)
            {
                return;
            }

            // Turning it off removes the tracking handler and turning it on adds it; setting the
            // same value again raises no change.
            bool wasBound = (bool)(e.OldValue);
            bool needToBind = (bool)(e.NewValue);

            if (wasBound)
            {
                box.PasswordChanged -= HandlePasswordChanged;
            }

            if (needToBind)
            {
                box.PasswordChanged += HandlePasswordChanged;
            }
        }

        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox box = sender as PasswordBox;
            // The tooltip follows every keystroke, while BoundPassword itself waits for the
            // lost-focus handler.
            box.ToolTip = box.Password;
        }

        public static void SetBindPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(BindPassword, value);
        }

        public static bool GetBindPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(BindPassword);
        }

        public static string GetBoundPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(BoundPassword);
        }

        public static void SetBoundPassword(DependencyObject dp, string value)
        {
            dp.SetValue(BoundPassword, value);
        }

        private static bool GetUpdatingPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(UpdatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(UpdatingPassword, value);
        }
    }
}
