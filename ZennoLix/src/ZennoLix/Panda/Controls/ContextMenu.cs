/*
 * Builds a fixed set of menu entries whose only public surface is write-only: event accessors that
 * forward to each entry's Click, header setters and visibility setters. Every visibility setter
 * goes through _set_visibility, which turns the three-way ControlVisibility into a WPF Visibility
 * plus IsEnabled. Nothing can be read back from the menu, so a host keeps its own record of what
 * it set. Headers, visibility and handlers can be set in any order.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZennoLix.Panda.Controls
{
    /// <summary>
    /// A context menu with six fixed entries, in this order: Add, ScreenOff, Open, Play, Option,
    /// Remove. Every entry starts Collapsed with no header; a host sets Visibility, Header and Click
    /// for the entries it uses. Click handlers get the entry's MenuItem as sender.
    /// </summary>
    public class ContextMenu : System.Windows.Controls.ContextMenu
    {
        #region Fields

        /// <summary>
        /// These are created by the field initialisers before the constructor runs and kept for the
        /// menu's lifetime. The accessors below always reach these objects, not whatever sits in
        /// Items.
        /// </summary>
        private MenuItem m_Add = new MenuItem();
        private MenuItem m_ScreenOff = new MenuItem();
        private MenuItem m_Open = new MenuItem();
        private MenuItem m_Play = new MenuItem();
        private MenuItem m_Option = new MenuItem();
        private MenuItem m_Remove = new MenuItem();

        #endregion

        #region Construction

        public ContextMenu()
        {
            // The array order is the display order. An entry added later needs its field, a place
            // in this array and its own region of accessors.
            foreach (MenuItem item in new MenuItem[] { m_Add, m_ScreenOff, m_Open, m_Play, m_Option, m_Remove })
            {
                // Collapsed, not Hidden, so an entry the host never configures takes no space in
                // the menu.
                item.Visibility = Visibility.Collapsed;
                this.Items.Add(item);
            }
        }

        #endregion

        #region Add

        public event RoutedEventHandler AddClick
        {
            // Subscribing here attaches straight to the MenuItem's Click, which is why handlers
            // see the MenuItem as sender. Removing needs the same delegate instance.
            add { m_Add.Click += value; }
            remove { m_Add.Click -= value; }
        }

        public string AddHeader
        {
            set { m_Add.Header = value; }
        }

        public ControlVisibility AddVisibility
        {
            // This sets IsEnabled as well as Visibility, unlike a plain Visibility property.
            set { _set_visibility(m_Add, value); }
        }

        #endregion

        #region ScreenOff

        public event RoutedEventHandler ScreenOffClick
        {
            add { m_ScreenOff.Click += value; }
            remove { m_ScreenOff.Click -= value; }
        }

        public string ScreenOffHeader
        {
            set { m_ScreenOff.Header = value; }
        }

        public ControlVisibility ScreenOffVisibility
        {
            set { _set_visibility(m_ScreenOff, value); }
        }

        #endregion

        #region Open

        public event RoutedEventHandler OpenClick
        {
            add { m_Open.Click += value; }
            remove { m_Open.Click -= value; }
        }

        public string OpenHeader
        {
            set { m_Open.Header = value; }
        }

        public ControlVisibility OpenVisibility
        {
            set { _set_visibility(m_Open, value); }
        }

        #endregion

        #region Play

        public event RoutedEventHandler PlayClick
        {
            add { m_Play.Click += value; }
            remove { m_Play.Click -= value; }
        }

        public string PlayHeader
        {
            set { m_Play.Header = value; }
        }

        public ControlVisibility PlayVisibility
        {
            set { _set_visibility(m_Play, value); }
        }

        #endregion

        #region Option

        public event RoutedEventHandler OptionClick
        {
            add { m_Option.Click += value; }
            remove { m_Option.Click -= value; }
        }

        public string OptionHeader
        {
            set { m_Option.Header = value; }
        }

        public ControlVisibility OptionVisibility
        {
            set { _set_visibility(m_Option, value); }
        }

        #endregion

        #region Remove

        public event RoutedEventHandler RemoveClick
        {
            add { m_Remove.Click += value; }
            remove { m_Remove.Click -= value; }
        }

        public string RemoveHeader
        {
            set { m_Remove.Header = value; }
        }

        public ControlVisibility RemoveVisibility
        {
            set { _set_visibility(m_Remove, value); }
        }

        #endregion

        #region _set_visibility

        /// <summary>
        /// Disabled keeps the entry in the menu, greyed out.
        /// </summary>
        private static void _set_visibility(MenuItem item, ControlVisibility visibility)
        {
            // Any value but Collapsed shows the entry, and only Visible enables it. Visible gives
            // shown and enabled, Disabled gives shown and disabled, and Collapsed gives hidden
            // with IsEnabled false.
            item.Visibility = visibility == ControlVisibility.Collapsed ? Visibility.Collapsed : Visibility.Visible;
            item.IsEnabled = visibility == ControlVisibility.Visible;
        }

        #endregion
    }
}
