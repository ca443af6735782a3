/*
 * Lets the user pick a layout from a row of icons and then a region or input of that layout.
 * Setting LayoutList builds one icon per layout and selects the first through _layout_change. That
 * method raises the layout events, draws the layout on Screen and rebuilds the button row through
 * RadioButtonGroup: region buttons, plus audience or numbered GPIO buttons for some modes.
 * _region_change stores the chosen region and begin type, raises RegionChanged, syncs the buttons
 * and fills the media and dimension text. The maps and the selected layout, region and begin type
 * are the shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using ZennoLix.Panda;
using ZennoLix.Panda.UI;

namespace FenraRia.UI.ProgramSchedule
{
    /// <summary>
    /// Carries KeepPlaylist from a LayoutChanging handler to the following LayoutChanged event;
    /// Source is the layout being selected.
    /// </summary>
    public class RegionSelectorRoutedEventArgs : RoutedEventArgs
    {
        public RegionSelectorRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
        public bool KeepPlaylist { get; set; }
    }
    public partial class RegionSelector : UserControl
    {
        /// <summary>
        /// All three events bubble; a LayoutChanging handler can set Handled to cancel the switch.
        /// </summary>
        public static readonly RoutedEvent LayoutChangingEvent = EventManager.RegisterRoutedEvent("LayoutChanging", RoutingStrategy.Bubble, typeof(RegionSelectorRoutedEventHandler), typeof(RegionSelector));
        public static readonly RoutedEvent LayoutChangedEvent = EventManager.RegisterRoutedEvent("LayoutChanged", RoutingStrategy.Bubble, typeof(RegionSelectorRoutedEventHandler), typeof(RegionSelector));
        public static readonly RoutedEvent RegionChangedEvent = EventManager.RegisterRoutedEvent("RegionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RegionSelector));

        /// <summary>
        /// Icon to layout; rebuilt only by the LayoutList setter.
        /// </summary>
        Dictionary<Image, Layout> m_IconLayoutMap = new Dictionary<Image, Layout>();
        /// <summary>
        /// Region buttons of the current layout, cleared and refilled on each layout change.
        /// </summary>
        Dictionary<ToggleButton, Region> m_ButtonRegionMap = new Dictionary<ToggleButton, Region>();
        /// <summary>
        /// Audience and GPIO buttons of the current layout, each mapped to the begin type it
        /// selects.
        /// </summary>
        Dictionary<ToggleButton, ChannelBeginType> m_ButtonGpioMap = new Dictionary<ToggleButton, ChannelBeginType>();
        List<Layout> m_LayoutList = new List<Layout>();

        Layout m_SelectedLayout;
        Region m_SelectedRegion;
        ChannelBeginType m_SelectedChannelBeginType;
        RadioButtonGroup RadioButtonGroup;
        /// <summary>
        /// True when the current layout has only region buttons; the expanded view then hides
        /// ZoneButtonPanel.
        /// </summary>
        bool m_ButtonCollapsed = true;
        /// <summary>
        /// Sizes the drawn layout and the pixel dimensions shown for the selected region.
        /// </summary>
        System.Drawing.Size m_ScreenSize = new System.Drawing.Size(1024, 768);

        string LayoutName = string.Empty;

        public RegionSelector()
        {
            InitializeComponent();
            RadioButtonGroup = new RadioButtonGroup(ZoneButtonPanel);
        }

        /// <summary>
        /// Expanded, the expander docks at the top and the button panel shows only if the layout
        /// has audience or GPIO buttons.
        /// </summary>
        private void LayoutExpander_Expanded(object sender, RoutedEventArgs e)
        {
            ZoneButtonPanel.Visibility = m_ButtonCollapsed ? Visibility.Collapsed : Visibility.Visible;
            LayoutExpander.SetValue(DockPanel.DockProperty, Dock.Top);

            // scroll to the selected layout
            foreach (var entry in m_IconLayoutMap)
            {
                if (entry.Value.Equals(m_SelectedLayout))
                {
                    // The icon's origin relative to the icon panel is its horizontal offset in the
                    // scroll viewer, so scrolling there brings the selected icon to the left edge
                    // where the extent allows.
                    GeneralTransform transform = entry.Key.TransformToAncestor(ScrollLayoutList);
                    Point relativePoint = transform.Transform(new Point(0, 0));
                    Sv_LayoutList.ScrollToHorizontalOffset(relativePoint.X);
                    break;
                }
            }
        }

        /// <summary>
        /// Collapsed, the expander docks left and the buttons are always visible.
        /// </summary>
        private void LayoutExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            ZoneButtonPanel.Visibility = Visibility.Visible;
            LayoutExpander.Header = string.Empty;   //clear the selected layout name
            LayoutExpander.SetValue(DockPanel.DockProperty, Dock.Left);
        }

        public event RegionSelectorRoutedEventHandler LayoutChanging
        {
            add { this.AddHandler(LayoutChangingEvent, value); }
            remove { this.RemoveHandler(LayoutChangingEvent, value); }
        }

        public event RegionSelectorRoutedEventHandler LayoutChanged
        {
            add { this.AddHandler(LayoutChangedEvent, value); }
            remove { this.RemoveHandler(LayoutChangedEvent, value); }
        }

        //for LayoutChanging event
        private void _layout_change(object sender, RoutedEventArgs e)
        {
            // Icon clicks use this overload, so LayoutChanging is raised whenever a layout was
            // already selected.
            _layout_change(sender, e, false);
        }

        private void _layout_change(object sender, RoutedEventArgs e, bool skip_layout_changing)
        {
            Image image = sender as Image;
            if (image == null)
                return;
            // Unknown images and the already selected layout do nothing and raise no event.
            if (!m_IconLayoutMap.ContainsKey(image) || m_SelectedLayout == m_IconLayoutMap[image])
                return;

            RegionSelectorRoutedEventArgs lcreargs = new RegionSelectorRoutedEventArgs(LayoutChangingEvent, m_IconLayoutMap[image]);
            RegionSelectorRoutedEventArgs lcedargs = new RegionSelectorRoutedEventArgs(LayoutChangedEvent, m_IconLayoutMap[image]);
            // No LayoutChanging for the first selection or when skip_layout_changing is set;
            // Handled is then still false, so the switch goes ahead.
            if (m_SelectedLayout != null && !skip_layout_changing)
                this.RaiseEvent(lcreargs);
            if (lcreargs.Handled)
                return;

            // KeepPlaylist stays false when LayoutChanging was not raised.
            lcedargs.KeepPlaylist = lcreargs.KeepPlaylist;

            // keep previous region
            string classText = (m_SelectedRegion == null) ? string.Empty : m_SelectedRegion.Class;

            // clear
            m_ButtonRegionMap.Clear();
            // Maps and selection are reset before LayoutChanged, so handlers see the new layout
            // with no region and begin type Auto.
            m_ButtonGpioMap.Clear();
            m_SelectedRegion = null;
            m_SelectedChannelBeginType = ChannelBeginType.Auto;

            //decorate the selected image
            m_SelectedLayout = m_IconLayoutMap[image];
            // LayoutChanged is raised before the buttons are rebuilt; the region is chosen
            // afterwards, raising RegionChanged.
            this.RaiseEvent(lcedargs);
            // The selected icon is drawn 35 high and all others 25.
            foreach (object child in ScrollLayoutList.Children)
            {
                Image img = child as Image;
                if (img != null)
                    img.Height = 25;
            }
            image.Height = 35;

            //draw the selected layout
            Screen.DrawRegions(m_IconLayoutMap[image].RegionList, m_ScreenSize);

            //clear and Generate the corresponding area/layout buttons
            m_ButtonCollapsed = true;
            // Old buttons leave the panel before new ones are added; region buttons come first, so
            // index 0 is a region button whenever the layout has regions.
            RadioButtonGroup.Clear();
            foreach (Region region in m_IconLayoutMap[image].RegionList)
            {
                ToggleButton button = new ToggleButton();
                button.IsThreeState = false;
                button.Height = 30;
                button.Width = 70;
                Image content = new Image();
                // Region.ImagePATH is read as a relative URI.
                content.Source = new BitmapImage(new Uri(region.ImagePATH,UriKind.Relative));
                button.Content = content;
                button.Margin = new Thickness(0, 0, 5, 0);
                button.VerticalAlignment = VerticalAlignment.Bottom;
                button.Checked += new RoutedEventHandler(_region_change);

                RadioButtonGroup.Add(button);
                m_ButtonRegionMap.Add(button, region);
                    
            }

            // for looping
            if (m_IconLayoutMap[image].Audience == GpioMode.LoopAndBreak)
            {
                // A layout whose Audience is LoopAndBreak gets one extra button, mapped to
                // ChannelBeginType.Audience instead of a region.
                Image content = new Image();
                content.Source = ImageResource.ButtonAudience;
                ToggleButton button = new ToggleButton();
                button.IsThreeState = false;
                button.Height = 30;
                button.Width = 70;
                button.Content = content;
                button.Margin = new Thickness(0, 0, 5, 0);
                button.VerticalAlignment = VerticalAlignment.Bottom;
                button.Checked += new RoutedEventHandler(_region_change);
                button.Name = "btnAudience";

                RadioButtonGroup.Add(button);
                m_ButtonGpioMap.Add(button, ChannelBeginType.Audience);
                m_ButtonCollapsed = false;
            }
            if (m_IconLayoutMap[image].GpioMode == GpioMode.OnceThenBack ||
                m_IconLayoutMap[image].GpioMode == GpioMode.OnceThenBackNonInterrupt ||
                m_IconLayoutMap[image].GpioMode == GpioMode.OnceThenBackTriggerWhenAudience ||
                m_IconLayoutMap[image].GpioMode == GpioMode.OnceThenBackNonInterruptTriggerWhenAudience)
            {
                // GPIO buttons are numbered 1 to GpioCount, and a number without its own image
                // uses Button[0]. With five images and GpioCount 6, buttons 1 to 4 use Button[1]
                // to Button[4], and buttons 5 and 6 use Button[0].
                for (int i=1;i<=GpioCount;i++)
                {
                    Image content = new Image();
                    if (i < ImageResource.Button.Length)
                        content.Source = ImageResource.Button[i];
                    else
                        content.Source = ImageResource.Button[0];
                    ToggleButton button = new ToggleButton();
                    button.IsThreeState = false;
                    button.Height = 25;
                    button.Width = 25;
                    button.Margin = new Thickness(5);
                    button.Name = "btn" + i.ToString();
                    button.Content = content;
                    button.Checked += new RoutedEventHandler(_region_change);

                    // Each GPIO button maps to whatever Layout.IndexToGpioBeginType returns for
                    // its number.
                    m_ButtonGpioMap.Add(button, Layout.IndexToGpioBeginType(i));
                    RadioButtonGroup.Add(button); 
                }
                // Set even when GpioCount is 0 and no button was added.
                m_ButtonCollapsed = false;
            }
            // Expanded, the panel follows m_ButtonCollapsed; collapsed, it is always visible.
            if (LayoutExpander.IsExpanded)
            {
                ZoneButtonPanel.Visibility = m_ButtonCollapsed ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                ZoneButtonPanel.Visibility = Visibility.Visible;
            }
            // attempt to keep region
            bool isSelected = false;
            // A region button whose Class equals the previous region's Class is selected; with
            // several matches each is selected in turn, and the last one enumerated stays. With no
            // match the first button is chosen, so a layout with buttons never starts unselected.
            foreach (KeyValuePair<ToggleButton,Region> entry in m_ButtonRegionMap)
            {
                if (entry.Value.Class.Equals(classText))
                {
                    _region_change(entry.Key, new RoutedEventArgs());
                    isSelected = true;
                }
            }
            if (!isSelected && RadioButtonGroup.Count > 0)
                _region_change(RadioButtonGroup[0], new RoutedEventArgs());
        }           //_layout_change end

        public event RoutedEventHandler RegionChanged
        {
            add { this.AddHandler(RegionChangedEvent, value); }
            remove { this.RemoveHandler(RegionChangedEvent, value); }
        }
        /// <summary>
        /// Handles a region button, an input button, or a screen click whose OriginalSource is the
        /// Region; any other sender is ignored. An input button keeps the current region and sets
        /// the begin type. A region resets the begin type to Auto.
        /// </summary>
        private void _region_change(object sender, RoutedEventArgs e)
        {
            // A button found in neither map changes no state but still raises RegionChanged below.
            ToggleButton button = sender as ToggleButton;
            Screen screen = sender as Screen;
            if (button != null)
            {
                if (m_ButtonGpioMap.ContainsKey(button))
                {
                    m_SelectedChannelBeginType = m_ButtonGpioMap[button];
                }
                else if (m_ButtonRegionMap.ContainsKey(button))
                {
                    m_SelectedRegion = m_ButtonRegionMap[button];
                    m_SelectedChannelBeginType = ChannelBeginType.Auto;
                }
            }
            else if (screen != null)     //Responding to screen clicking
            {
                // A screen click whose OriginalSource is not a Region sets the region to null,
                // which clears both text fields below.
                m_SelectedRegion = e.OriginalSource as Region;
                m_SelectedChannelBeginType = ChannelBeginType.Auto;
            }
            else
                return;
            // RegionChanged is raised before the highlight and the button states are updated.
            this.RaiseEvent(new RoutedEventArgs(RegionChangedEvent));

            Screen.HighlightRegion = m_SelectedRegion;

            //update ToggleButton selection because maybe triggered by the screen clicking
            if (m_SelectedChannelBeginType == ChannelBeginType.Auto)
            {
                foreach (KeyValuePair<ToggleButton, Region> entry in m_ButtonRegionMap)
                {
                    if (entry.Value == m_SelectedRegion)
                    {
                        RadioButtonGroup.Select(entry.Key);
                        break;
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<ToggleButton, ChannelBeginType> entry in m_ButtonGpioMap)
                {
                    if (entry.Value == m_SelectedChannelBeginType)
                    {
                        RadioButtonGroup.Select(entry.Key);
                        break;
                    }
                }
            }

            // show region information for customer
            // ex: image,text,video,audio
            if (m_SelectedRegion == null)
            {
                TxtSupportMedia.Text = string.Empty;
                TxtDimension.Text = string.Empty;
                return;
            }
            // Each supported media name is appended with ", ", then the last separator is cut:
            // video and image give "V, I, " then "V, I". Length is below two only when nothing was
            // added, so an empty string stays empty.
            string MediaSupported_temp = "";
            string Deli = ", ";
            if (m_SelectedRegion.ContentSupported.Video)     //Returns the media type of region
                MediaSupported_temp += Application.Current.FindResource("Header.Content.Video") + Deli;        //add a separator               
            if (m_SelectedRegion.ContentSupported.Image)
                MediaSupported_temp += Application.Current.FindResource("Header.Content.Image") + Deli;
            if (m_SelectedRegion.ContentSupported.Text)
                MediaSupported_temp += Application.Current.FindResource("Header.Content.Ticker") + Deli;
            if (m_SelectedRegion.ContentSupported.Audio)
                MediaSupported_temp += Application.Current.FindResource("Header.Content.Audio") + Deli;
            if (m_SelectedRegion.ContentSupported.Widget)
                MediaSupported_temp += "Widget" + Deli; 

            TxtSupportMedia.Text = MediaSupported_temp.Length < Deli.Length ? MediaSupported_temp : MediaSupported_temp.Substring(0, MediaSupported_temp.Length - Deli.Length);

            // region dimension info
            Size sz = new Size(
                Convert.ToInt32(m_ScreenSize.Width * m_SelectedRegion.WidthRatio),
                Convert.ToInt32(m_ScreenSize.Height * m_SelectedRegion.HeightRatio));
            // Pixel size is the screen size times the region's ratios, rounded by Convert.ToInt32;
            // 1024x768 with ratios 0.5 and 0.25 gives 512x192.
            TxtDimension.Text = sz.Width.ToString() + "x" + sz.Height.ToString();
            
        }
        /// <summary>
        /// Changing it redraws nothing; the new size applies at the next layout change or region
        /// selection.
        /// </summary>
        public System.Drawing.Size ScreenSize
        {
            get { return m_ScreenSize; }
            set { m_ScreenSize = value; }
        }
        /// <summary>
        /// The getter returns a copy, so edits to the array do not reach the control.
        /// </summary>
        public Layout[] LayoutList
        {
            get { return m_LayoutList.ToArray(); }
            // Assigning resets all maps and selections, copies the list and rebuilds the icon row;
            // new List throws on a null value. With a non-empty list the first layout is selected,
            // raising LayoutChanged but not LayoutChanging, since nothing is selected yet.
            set
            {
                // clear
                m_IconLayoutMap.Clear();
                m_ButtonRegionMap.Clear();
                m_ButtonGpioMap.Clear();
                m_SelectedLayout = null;
                m_SelectedRegion = null;
                m_SelectedChannelBeginType = ChannelBeginType.Auto;
                ScrollLayoutList.Children.Clear();
                // tagWidget shows only when some region of some layout supports widgets.
                tagWidget.Visibility = Visibility.Hidden;

                // initialize
                m_LayoutList = new List<Layout>(value);
                foreach (Layout layout in m_LayoutList)
                {
                    Image icon = new Image();
                    ScrollLayoutList.Children.Add(icon);
                    icon.Height = 25;
                    icon.Source = new BitmapImage(new Uri(layout.ImagePATH,UriKind.Relative));
                    icon.Margin = new Thickness(8);
                    icon.MouseLeftButtonDown += new MouseButtonEventHandler(_layout_change);
                    m_IconLayoutMap.Add(icon, layout);

                    foreach (Region region in layout.RegionList)
                    {
                        if (region.ContentSupported.Widget)
                        {
                            tagWidget.Visibility = Visibility.Visible;
                            break;
                        }
                    }
                }

                if (ScrollLayoutList.Children.Count > 0)
                    _layout_change(ScrollLayoutList.Children[0],new RoutedEventArgs());
            }
        }
        /// <summary>
        /// Read only when a layout with a OnceThenBack mode is selected, so it must be set before
        /// that selection to affect its buttons.
        /// </summary>
        public int GpioCount
        {
            get;
            set;
        }
        /// <summary>
        /// The setter picks the first layout that IsSame matches, without raising LayoutChanging;
        /// no match, or a match that is already selected, changes nothing.
        /// </summary>
        public Layout SelectLayout
        {
            get { return m_SelectedLayout; }
            set
            {
                foreach (KeyValuePair<Image, Layout> entry in m_IconLayoutMap)
                {
                    if (entry.Value.IsSame(value))
                    {
                        _layout_change(entry.Key, new RoutedEventArgs(), true);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// The setter searches only the current layout's region buttons, matched with Equals; no
        /// match changes nothing, and a match resets the begin type to Auto.
        /// </summary>
        public Region SelectRegion
        {
            get { return m_SelectedRegion; }
            set
            {
                foreach (KeyValuePair<ToggleButton,Region> entry in m_ButtonRegionMap)
                {
                    if (entry.Value.Equals(value))
                    {
                        _region_change(entry.Key, new RoutedEventArgs());
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Auto unless an audience or GPIO button is selected.
        /// </summary>
        public ChannelBeginType SelectedChannelBeginType
        {
            get { return m_SelectedChannelBeginType; }
        }
        /// <summary>
        /// Scrolls to the first layout in map order that has a widget region; the return leaves
        /// both loops at the first hit.
        /// </summary>
        private void tagWidget_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //find the layout with the widget
            foreach (KeyValuePair<Image, Layout> entry in m_IconLayoutMap)
            {
                foreach (Region region in entry.Value.RegionList)
                {
                    if (!region.ContentSupported.Widget)
                        continue;

                    // scroll to the layout which has a widget region
                    GeneralTransform transform = entry.Key.TransformToAncestor(ScrollLayoutList);
                    Point relativePoint = transform.Transform(new Point(0, 0));
                    Sv_LayoutList.ScrollToHorizontalOffset(relativePoint.X);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Keeps one toggle button of a panel checked: a click or Select checks that button and
    /// unchecks every other one, so clicking a checked button leaves it checked.
    /// </summary>
    class RadioButtonGroup
    {
        System.Windows.Controls.Panel m_Panel;
        List<System.Windows.Controls.Primitives.ToggleButton>m_ButtonList;
        public int Count {
            get { return m_ButtonList.Count; }
        }
        /// <summary>
        /// Index follows Add order.
        /// </summary>
        public System.Windows.Controls.Primitives.ToggleButton this[int i]
        {
            get 
            {
                return m_ButtonList[i];
            }
        }
        public RadioButtonGroup(System.Windows.Controls.Panel panel)
        {
            m_Panel = panel;
            m_ButtonList = new List<System.Windows.Controls.Primitives.ToggleButton>();
        }
        public void Add(System.Windows.Controls.Primitives.ToggleButton button)
        {
            button.Click += new RoutedEventHandler(_checked_evnet);
            // Not focusable, so a clicked button does not take keyboard focus.
            button.Focusable = false;
            m_ButtonList.Add(button);
            m_Panel.Children.Add(button);
        }
        /// <summary>
        /// Removes every button from both the panel and the list.
        /// </summary>
        public void Clear()
        {
            foreach (System.Windows.Controls.Primitives.ToggleButton button in m_ButtonList)
            {
                button.Checked -= new RoutedEventHandler(_checked_evnet);
                m_Panel.Children.Remove(button);
            }
            m_ButtonList.Clear();
        }
        /// <summary>
        /// Acts like a click on the button, without the toggle that a real click makes first.
        /// </summary>
        public void Select(System.Windows.Controls.Primitives.ToggleButton button)
        {
            _checked_evnet(button, null);
        }
        private void _checked_evnet(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Primitives.ToggleButton button = sender as System.Windows.Controls.Primitives.ToggleButton;
            if (button == null)
                return;
            foreach (System.Windows.Controls.Primitives.ToggleButton item in m_ButtonList)
            {
                item.IsChecked = (item == button);
            }
        }
    }
}
