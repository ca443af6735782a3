/*
 * A WPF user control edits one looping schedule slot. The user picks a layout and region, builds
 * that region's media playlist, and sets an optional screen on/off window, a volume and a
 * neon-light mode. The schedule data lives in myPlaylistContainer. The list view shows a numbered
 * copy of it in itemsource, which RefreshListview rebuilds after each add, move, removal or prune.
 * update() works out menu and panel visibility from the device profile and the selected region,
 * then drops items whose files are gone or whose built-in widgets are disabled. LoadTimeslot fills
 * the container and controls from a TimeSlot, and SaveTimeslot writes them back, mapping each
 * MediaItem to an engine playitem through the converter methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using ZennoLix.Panda;
using ZennoLix.Panda.Configuration;
using ZennoLix.Panda.Controls;
using ZennoLix.Panda.Task;
using System.Collections.ObjectModel;

using System.IO;
using System.Diagnostics;
using FenraRia.UI.ProgramSchedule.Utilities;
using ZennoLix.Panda.UI;
using UserControl = System.Windows.Controls.UserControl;



namespace FenraRia.UI.ProgramSchedule
{
    /// <summary>
    /// Interaction logic for C_Looping.xaml
    /// </summary>
    public partial class C_Looping : UserControl 
    {
        /// <summary>
        /// Raised by update() after it removes items from the playlist, once for missing files and
        /// once more for disabled built-in widgets, so a single update can fire it twice.
        /// </summary>
        public event FileMissingEventHandler FileMissingEvent;
        /// <summary>
        /// Raised at the end of update() and of Add(), whenever a handler is attached.
        /// </summary>
        public event RefreshLoopingTabEventHandler UpdateRecent;

        /// <summary>
        /// Display copy of the selected playlist that the drag-drop manager works on.
        /// RefreshListview clears and refills it, and every Clear or Add on it fires
        /// itemsource_CollectionChanged.
        /// </summary>
        ObservableCollection<MediaItem> itemsource = new ObservableCollection<MediaItem>();
        List<System.Windows.Controls.Label> LabelList = new List<Label>();
        List<System.Windows.Controls.MenuItem> m_BuiltinWidgetMenuItemList = new List<MenuItem>();
        /// <summary>
        /// Maps a bare file name to a full path. IsContentAddable rejects a file whose name is in
        /// this map but whose directory differs. It stays null until SetContentCheckReference is
        /// called, and then that check is skipped.
        /// </summary>
        Dictionary<string, string> ContentCheckReference;
       
        public ListViewDragDropManager<MediaItem> DragMgr;
            

        private WidgetMenuItem mnuVideoInput;
        private WidgetMenuItem mnuWidget;


        /// <summary>
        /// Selects the schedule profile that every ProfileAdapter.GetScheduleProfile call in this
        /// class reads. The setter only stores the value; menu visibility keeps the old model's
        /// rules until update() runs again.
        /// </summary>
        private DeviceType m_SelectedModel = DeviceType.BL200U;
        public DeviceType SelectedModel
        {
            get
            {
                return m_SelectedModel;
            }
            set
            {
                m_SelectedModel = value;
            }
        }
        /// <summary>
        /// _switch_layout replaces this instance instead of changing it, so a reference taken
        /// before a layout switch no longer reflects the editor.
        /// </summary>
        public PlaylistContainer myPlaylistContainer = new PlaylistContainer();
        
        /// <summary>
        /// Set by UpdateLayoutCategory. SaveTimeslot reads its Size and ScreenRotation, so a save
        /// made before any category is chosen uses a default-constructed LayoutSizeInfo.
        /// </summary>
        private LayoutSizeInfo SelectedCategoryInfo = new LayoutSizeInfo();
        /// <summary>
        /// Stays null until the PreviewControl setter runs. While it is null, collection changes
        /// disable the play button and btnPreview_Click does nothing.
        /// </summary>
        private C_Preview m_PreviewControl;
        public C_Preview PreviewControl
        {
            set { m_PreviewControl = value; }
        }


        /// <summary>
        /// IsChecked is a nullable bool, so both the indeterminate state and unchecked read as
        /// false here.
        /// </summary>
        public bool IsVideoOffChecked
        {
            get
            {
                return chkScreenSwitch.IsChecked == true;
            }
        }

        
        public C_Looping()
        {
            InitializeComponent();
            #region Load component
            try
            {
                // The region selector stays hidden until UpdateLayoutCategory supplies the screen
                // size and layout list.
                this.m_RegionSelector.Visibility = Visibility.Hidden;

                // The combos are set by index. The off hour starts one entry after the on hour, so
                // the default on and off times are not identical, the same state that the
                // SelectionChanged handlers keep.
                cbxVideoOnHour.SelectedIndex = 0;
                cbxVideoOnMinute.SelectedIndex = 0;
                cbxVideoOffHour.SelectedIndex = 1;
                cbxVideoOffMinute.SelectedIndex = 0;
                chkScreenSwitch.IsChecked = false;

                // The list is read through ItemsSource elsewhere (RefreshListview,
                // btnPreview_Click), and WPF does not allow Items content and an ItemsSource at
                // once, so any declared items are cleared first.
                loopingList.Items.Clear();

                DragMgr = new ListViewDragDropManager<MediaItem>(this, loopingList, itemsource);

                InitListViewEventhandler();

                //5.26 add for file drag n drop
                DragMgr.EnableDragDrop();
                // Hooked after the drag manager is built, so the play-button logic follows every
                // change to the display collection, including the ones RefreshListview makes.
                itemsource.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(itemsource_CollectionChanged);

                // Guid.Empty marks this entry as not being a profile widget. It starts hidden, and
                // update() shows it only when the model supports video input and the selected
                // region accepts video.
                mnuVideoInput = new WidgetMenuItem(Guid.Empty,
                     Application.Current.FindResource("Header.Content.VideoInput") as string,
                     ImageResource.VideoIn,
                     mnuVideoInput_Click);
                mnuVideoInput.Visibility = Visibility.Hidden;
                m_EditorToolbar.AddDropDownMenuItems.Add(mnuVideoInput);

                // Adds one drop-down entry per widget in the profile, leaving out widgets hidden
                // from users or disabled. Each entry starts hidden until update() judges it.
                foreach (var item in ManagerService.WidgetProfile.Widghts) //get widget profile
                {
                    if (item.HideForUser == true || item.Disabled == true)//ignore widget
                        continue;
                    var id = item.Id;
                    var name = item.Name;
                    var image = item.Icon;
                    // The click handler reads the widget Id from the clicked menu item rather than
                    // from the loop variables, and looks the widget up again in the profile at
                    // click time. If the lookup returns null, nothing is added.
                    var mnu = new WidgetMenuItem(id, name, image, (s, e) =>
                    {
                        var mi = s as WidgetMenuItem;
                        if (mi == null)
                            return;
                        var builtin = ManagerService.WidgetProfile[mi.Id];
                        if (builtin == null)
                            return;

                        // Short-circuit order matters here. The don't-ask dialog is shown only for
                        // the one widget whose Id matches this profile entry, and only while the
                        // setting is still false. Choosing OkDontAsk sets the flag so the dialog
                        // is not shown again. Whatever the answer, the code goes on to add the
                        // widget.
                        if (ManagerService.WidgetProfile.YahooNews.Id == mi.Id &&
                            ManagerService.Settings.NotShowYahooNewsTermsConditions == false &&
                            ZennoLix.Panda.Controls.MessageBoxResult.OkDontAsk == ZennoLix.Panda.Controls.MessageBox.ShowDontAsk(
                                            Application.Current.FindResource("Text.YahooNewsWarning") as string
                                                    ))
                            ManagerService.Settings.NotShowYahooNewsTermsConditions = true;


                        var builtinList = new List<MediaItem>();
                        var newItem = MediaItem.CreateBuiltinWidget(mi.Id);
                        builtinList.Add(newItem);

                        // Copies each of the profile's default parameters into the new item's
                        // widget preferences. _save_playitem later writes these preferences out as
                        // playitem metadata.
                        foreach (var p in builtin.Parameters.Names)
                            newItem.SetWidgetPreference(p, builtin.Parameters[p]);


                        // Widgets that need no setup are appended right away. Otherwise the
                        // options dialog decides, and the widget is appended only when that dialog
                        // returns true. Index -1 makes Add append.
                        if (builtin.SetupWhenAdd == false || _show_options_dialog(builtinList))
                            Add(-1, builtinList);

                    });
                    mnu.Visibility = Visibility.Hidden;
                    m_EditorToolbar.AddDropDownMenuItems.Add(mnu);
                    m_BuiltinWidgetMenuItemList.Add(mnu);
                }

                // The generic widget entry opens a file picker in widget mode instead of creating
                // a built-in widget. Because it joins m_BuiltinWidgetMenuItemList, update() shows
                // or hides it by the same widget-support rule.
                mnuWidget = new WidgetMenuItem(Guid.Empty,
                     Application.Current.FindResource("Header.Content.Widget") as string,
                     ImageResource.Widget,
                     (s, e) =>
                     {
                         _show_add_file_dialog(MediaItem.MediaType.Widget);
                     });

                mnuWidget.Visibility = Visibility.Hidden;
                m_BuiltinWidgetMenuItemList.Add(mnuWidget);

                m_EditorToolbar.AddDropDownMenuItems.Add(mnuWidget);
            }
            catch (Exception ex)
            {
                // Any exception during setup shows its message and leaves the control partly
                // initialised; the menu entries created before the failure stay in the toolbar.
                ZennoLix.Panda.Controls.MessageBox.Show("C_looping Initialize failed\n" + ex.Message);
            }
            #endregion
        }

        private void update()
        {
            // Rebuilds the display first, so the pruning below walks the current playlist of the
            // selected region.
            RefreshListview();

            var region = myPlaylistContainer.SelectRegion;
            // The neon-light options appear only when a GPIO mode is in use and the model's
            // profile enables always-on neon lighting.
            _Grid_neonlight.Visibility = myPlaylistContainer.SelectedGpioMode != GpioMode.None && ProfileAdapter.GetScheduleProfile(m_SelectedModel).Interactive.NeonLightAlwaysOnEnable == true ? Visibility.Visible : Visibility.Collapsed;
            mnuVideoInput.Visibility = ProfileAdapter.GetScheduleProfile(m_SelectedModel).VideoInput.Supported == true && region != null && region.ContentSupported.Video == true ? Visibility.Visible : Visibility.Collapsed;
            foreach (var mi in m_BuiltinWidgetMenuItemList)
            {
                // Widget entries need both a region that accepts widgets and a model whose profile
                // supports them. With no region selected, every widget entry is collapsed.
                mi.Visibility = region != null && region.ContentSupported.Widget == true && ProfileAdapter.GetScheduleProfile(m_SelectedModel).Widget.Supported == true ? Visibility.Visible : Visibility.Collapsed;
            }

            // This must come after the visibility updates above, because the drop-down button's
            // state is derived from them.
            _addext_enable();

            if (UpdateRecent != null)
                UpdateRecent(this, new EventArgs());

            {
                var rm = new List<MediaItem>();

                var remove_buiitlin = new List<MediaItem>();
                var remove_buiitlin_id = new List<Guid>();
                var remove_buiitlin_sb = new StringBuilder();
                // Pruning pass. File-based items are dropped when their file no longer exists on
                // disk. Built-in widgets are dropped only when the profile knows the widget and
                // marks it Disabled; an Id the profile does not know is kept.
                foreach (var item in itemsource)
                {

                    switch (item.Type)
                    {
                        case MediaItem.MediaType.Audio:
                        case MediaItem.MediaType.Image:
                        case MediaItem.MediaType.PPT:
                        case MediaItem.MediaType.Video:
                        case MediaItem.MediaType.Text:
                        case MediaItem.MediaType.Widget:
                            if (System.IO.File.Exists(item.Filename) == false)
                            {
                                rm.Add(item);
                                // The message lists at most ten paths. For example, with 15
                                // missing files, paths 1 to 10 are listed, the 11th adds a single
                                // "  ..." line, and the rest add nothing.
                                if (rm.Count < 11)
                                    remove_buiitlin_sb.AppendLine("  " + item.Filename);
                                else if (rm.Count == 11)
                                    remove_buiitlin_sb.AppendLine("  ...");
                            }
                            break;
                        case MediaItem.MediaType.BuiltinWidget:
                            if (ManagerService.WidgetProfile[item.WidgetBuiltinId] != null && ManagerService.WidgetProfile[item.WidgetBuiltinId].Disabled)
                            {
                                remove_buiitlin.Add(item);
                                remove_buiitlin_id.Add(item.WidgetBuiltinId);
                            }
                            break;
                    }
                }

                if (rm.Count > 0)
                {
                    ZennoLix.Panda.Controls.MessageBox.Show("Files not found.:\n" + remove_buiitlin_sb.ToString());
                    foreach (var item in rm)
                        myPlaylistContainer.GetUIPlaylist().Remove(item);
                    RefreshListview();
                    if (FileMissingEvent != null)
                        FileMissingEvent(this, new EventArgs());
                }
                if (remove_buiitlin.Count > 0)
                {
                    // The builder is reused for the widget names, so the file list from the first
                    // message is cleared away first.
                    remove_buiitlin_sb.Clear();

                    // Joins the distinct widget names in natural-language form. For ids A, B and
                    // C: A gets ", ", B (second to last) gets " and ", and C gets a trailing
                    // space, giving "A, B and C " before the resource text. A single id gives "A
                    // ". The profile lookup returns non-null because items entered this list only
                    // after a non-null check.
                    var ids = remove_buiitlin_id.Distinct().ToList();
                    for (int i = 0; i < ids.Count; i++)
                    {
                        remove_buiitlin_sb.Append(ManagerService.WidgetProfile[ids[i]].Name);
                        if (i == ids.Count - 1)
                            remove_buiitlin_sb.Append(" ");
                        else if (i == ids.Count - 2)
                            remove_buiitlin_sb.Append(" and ");
                        else
                            remove_buiitlin_sb.Append(", ");
                    }

                    ZennoLix.Panda.Controls.MessageBox.Show(remove_buiitlin_sb.ToString() + Application.Current.FindResource("Text.UnsupportWidget"));

                    foreach (var item in remove_buiitlin)
                        myPlaylistContainer.GetUIPlaylist().Remove(item);
                    RefreshListview();

                    if (FileMissingEvent != null)
                        FileMissingEvent(this, new EventArgs());
                }
            }
        }
        /// <summary>
        /// Returns which content kinds may be added to the selected region. With no region, all
        /// five flags are true.
        /// </summary>
        public Region.ContentFilter GetContentFilter()
        {
            if (myPlaylistContainer.SelectRegion == null)
                return new Region.ContentFilter(true, true, true, true, true);

            var filter = myPlaylistContainer.SelectRegion.ContentSupported;
            switch (myPlaylistContainer.SelectedGpioMode)
            {
                // In the two OnceThenBack modes, when the channel begins automatically and the
                // profile does not allow a trigger to break into video, video and audio are
                // removed from the allowed kinds. Other modes return the region's own flags
                // unchanged.
                case GpioMode.OnceThenBack:
                case GpioMode.OnceThenBackNonInterrupt:
                    if (myPlaylistContainer.SelectedChannelBeginType == ChannelBeginType.Auto &&
                        ProfileAdapter.GetScheduleProfile(m_SelectedModel).Interactive.BreakVideo == false)
                    {

                        filter.Video = false;
                        filter.Audio = false;
                    }
                    break;
            }
            return filter;
        }

        #region RegionSelector Changing Event
        private void m_RegionSelector_LayoutChanging(object sender, RegionSelectorRoutedEventArgs e)
        {
            // Validates a requested layout change before it happens. e.OriginalSource carries the
            // proposed layout, and m_RegionSelector.SelectLayout is still the current one.
            Layout l = e.OriginalSource as Layout;
            if (l == null)
                return;

            if (ZennoLix.Panda.DeviceTypeUtility.FamilyOfType(m_SelectedModel) == DeviceHardwareFamily.BL200W)
            {
                // For the BL200W family, the warning is shown only when moving from a layout whose
                // first region lacks widget support to one that has at least one widget-capable
                // region.
                var current = m_RegionSelector.SelectLayout.RegionList;
                if (current.Length > 0 && current[0].ContentSupported.Widget == false)
                {
                    foreach (var region in l.RegionList)
                    {
                        if (region.ContentSupported.Widget == true)
                        {
                            var sb = new System.Text.StringBuilder();

                            // Gathers each player's widget-unsupported message for the configured
                            // product code, one per line. The dialog is skipped when no player
                            // reports one or when the user has already chosen not to be asked.
                            foreach (var player in ManagerService.ProductProfile.GetPlayerList(ManagerService.Settings.ProductCode))
                            {
                                if (player.Unsupported.ContainsKey(PlayitemType.Widget))
                                {
                                    if (sb.Length > 0)
                                        sb.Append("\r\n");
                                    sb.Append(player.Unsupported[PlayitemType.Widget]);
                                }
                            }
                            if (sb.Length > 0 && 
                                ManagerService.Settings.NotShowWidgetNotSupported == false)
                            {
                                var re = ZennoLix.Panda.Controls.MessageBox.ShowDontAsk(
                                    "SmartWidget " + Application.Current.FindResource("Text.SmartWidgetNotSupport") +
                                    Environment.NewLine + Environment.NewLine + sb.ToString());
                                if (re == ZennoLix.Panda.Controls.MessageBoxResult.OkDontAsk)
                                {
                                    ManagerService.Settings.NotShowWidgetNotSupported = true;
                                }
                            }
                            // Stops after the first widget-capable region, so the warning shows at
                            // most once per layout change.
                            break;
                        }
                    }
                }
            }

            // With nothing scheduled there is nothing to lose, so no prompt is shown and
            // KeepPlaylist is not set here.
            if (IsEmpty())
                return;

            // When every current playlist fits the new layout, KeepPlaylist is set and the change
            // goes ahead without asking.
            e.KeepPlaylist = _check_if_keep_playlist(l);
            if (e.KeepPlaylist)
                return;


            // Only OK lets the change proceed. Cancel, the default button, or closing the dialog
            // marks the event handled, which is the only veto this handler gives.
            System.Windows.MessageBoxResult _r = ZennoLix.Panda.Controls.MessageBox.Show("Changing layout will clear current schedule. \nProceed?",
                System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.Cancel);
            if (_r != System.Windows.MessageBoxResult.OK)
                e.Handled = true;
        }

        private void m_RegionSelector_LayoutChanged(object sender, RegionSelectorRoutedEventArgs e)
        {
            Layout l = e.OriginalSource as Layout;
            if (l == null)
                return;
            // Carries playlists over only when LayoutChanging decided they fit, so the flag set
            // there must still be on these event args.
            _switch_layout(l, e.KeepPlaylist);
        }
        
        private void m_RegionSelector_RegionChanged(object sender, RoutedEventArgs e)
        {
            // Copies the selector's region and channel-begin choice into the container, then
            // update() rebuilds the list from GetUIPlaylist and re-checks the menus against the
            // new region.
            myPlaylistContainer.SelectRegion = m_RegionSelector.SelectRegion;
            myPlaylistContainer.SelectedChannelBeginType = m_RegionSelector.SelectedChannelBeginType;
            update();
        }
        #endregion

        #region RegionSelector methods
        /// <summary>
        /// Decides whether the current playlists can survive a switch to this layout. An empty
        /// schedule always can. Otherwise the region count, GPIO mode and audience mode must all
        /// match, and every current playlist must have an IsSame partner among the playlists of the
        /// new layout.
        /// </summary>
        private bool _check_if_keep_playlist(Layout layout)
        {
            if (IsEmpty())
                return true;

            if (layout.RegionCount != myPlaylistContainer.RegionCount)
                return false;
            if (layout.GpioMode != m_RegionSelector.SelectLayout.GpioMode)
                return false;
            if (layout.Audience != m_RegionSelector.SelectLayout.Audience)
                return false;

            // A throwaway container is loaded with the new layout only to get playlists to compare
            // against. It is discarded after the check.
            var temp = new PlaylistContainer();
            temp.LoadLayout(layout, ProfileAdapter.GetScheduleProfile(m_SelectedModel).Interactive.GpioButtonCount);

            // For example, if two current playlists both match new playlists, the result is true.
            // If one finds no partner, the result is false and the user is asked to confirm
            // clearing.
            foreach (var gm in myPlaylistContainer.MyPlaylist)
            {
                bool same = false;
                foreach (var _gm in temp.MyPlaylist)
                {
                    if (gm.IsSame(_gm) == true)
                    {
                        same = true;
                        break;
                    }
                }
                if (same == false)
                    return false;
            }

            return true;
        }
        /// <summary>
        /// Builds a fresh container for the new layout and, when asked to keep, copies each old
        /// playlist into the first new playlist that IsSame matches. Old playlists with no match
        /// are dropped. This method does not refresh the list view itself.
        /// </summary>
        private void _switch_layout(Layout layout, bool keep_playlist)
        {
            var temp = new PlaylistContainer();
            temp.LoadLayout(layout, ProfileAdapter.GetScheduleProfile(m_SelectedModel).Interactive.GpioButtonCount);

            if (keep_playlist == true)
            {
                foreach (var gm in myPlaylistContainer.MyPlaylist)
                {
                    foreach (var _gm in temp.MyPlaylist)
                    {
                        if (gm.IsSame(_gm) == true)
                        {
                            _gm.SetPlaylist(gm);
                            // Stops at the first match, so an old playlist is copied into one new
                            // playlist only.
                            break;
                        }
                    }
                }
            }

            myPlaylistContainer = temp;
        }
        #endregion

        #region Videooff methods
        private void chkScreenSwitch_IsCheckedChangeed(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            if (chk == null) return;
            // The time-window controls are shown only while the on/off option is checked.
            pnlScreenSwitchProperties.Visibility = chk.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Keeps the on and off times from being identical after an hour change. The check runs
        /// only while the option is checked and both hour combos have a selection.
        /// </summary>
        private void Hour_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (chkScreenSwitch.IsChecked != true)
                return;

            if (cbxVideoOnHour.SelectedIndex != -1 && cbxVideoOffHour.SelectedIndex != -1)
            {
                // For equal times the minutes are nudged, not the hours. If the on minute is the
                // last entry, it moves back one, for example the last of 60 entries at index 59
                // becomes 58. Otherwise the off minute moves to one past the on minute, for
                // example indexes 30 and 30 become 30 and 31. The change raises the minute
                // handlers again, but the times now differ, so it stops there.
                if (cbxVideoOffHour.SelectedIndex == cbxVideoOnHour.SelectedIndex &&
                    cbxVideoOffMinute.SelectedIndex == cbxVideoOnMinute.SelectedIndex)
                {
                    if (cbxVideoOnMinute.SelectedIndex == cbxVideoOnMinute.Items.Count - 1)
                        cbxVideoOnMinute.SelectedIndex = cbxVideoOnMinute.SelectedIndex - 1;
                    else
                        cbxVideoOffMinute.SelectedIndex = cbxVideoOnMinute.SelectedIndex + 1;
                }
            }
        }
        /// <summary>
        /// The same rule as for hours, run when the on minute changes. The adjustment is again made
        /// around the on minute's index.
        /// </summary>
        private void fromMinute_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (chkScreenSwitch.IsChecked != true)
                return;

            if (cbxVideoOnMinute.SelectedIndex != -1 && cbxVideoOffMinute.SelectedIndex != -1)
            {
                if (cbxVideoOffHour.SelectedIndex == cbxVideoOnHour.SelectedIndex &&
                    cbxVideoOffMinute.SelectedIndex == cbxVideoOnMinute.SelectedIndex)
                {
                    if (cbxVideoOnMinute.SelectedIndex == cbxVideoOnMinute.Items.Count - 1)
                        cbxVideoOnMinute.SelectedIndex = cbxVideoOnMinute.SelectedIndex - 1;
                    else
                        cbxVideoOffMinute.SelectedIndex = cbxVideoOnMinute.SelectedIndex + 1;
                }
            }
        }
        /// <summary>
        /// Run when the off minute changes. It adjusts around the off minute instead: at index 0
        /// the off minute moves to 1; otherwise the on minute moves to one before it, for example 5
        /// and 5 become 4 and 5.
        /// </summary>
        private void toMinute_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (chkScreenSwitch.IsChecked != true)
                return;

            if (cbxVideoOnMinute.SelectedIndex != -1 && cbxVideoOffMinute.SelectedIndex != -1)
            {
                if (cbxVideoOffHour.SelectedIndex == cbxVideoOnHour.SelectedIndex &&
                    cbxVideoOffMinute.SelectedIndex == cbxVideoOnMinute.SelectedIndex)
                {
                    if (cbxVideoOffMinute.SelectedIndex == 0)
                        cbxVideoOffMinute.SelectedIndex = cbxVideoOffMinute.SelectedIndex + 1;
                    else
                        cbxVideoOnMinute.SelectedIndex = cbxVideoOffMinute.SelectedIndex - 1;
                }
            }
        }
        #endregion
      
        #region addext methods
        /// <summary>
        /// Enables the Add drop-down if at least one of its entries is visible. Otherwise the
        /// button is shown disabled rather than hidden.
        /// </summary>
        private void _addext_enable()
        {
            var data = false;
            foreach (var item in m_EditorToolbar.AddDropDownMenuItems)
            {
                if (((System.Windows.Controls.MenuItem)item).Visibility == Visibility.Visible)
                {
                    data = true;
                    break;
                }
            }
            m_EditorToolbar.AddDropDownButtonVisibility = data ? ControlVisibility.Visible : ControlVisibility.Disabled;
        }
        #endregion
  
        /// <summary>
        /// Fires on every Clear and Add in RefreshListview, so one refresh runs this many times,
        /// and each run ends any preview in progress.
        /// </summary>
        private void itemsource_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (this.m_PreviewControl == null)
            {
                m_EditorToolbar.PlayButtonVisibility = ControlVisibility.Disabled;
                return;
            }

            m_PreviewControl.EndPreview();
            // The play button is offered only when the list holds at least one video, image, PPT
            // or audio item. Text and widget items alone collapse it.
            foreach (MediaItem item in itemsource)
            {
                switch (item.Type)
                {
                    case MediaItem.MediaType.Video:
                    case MediaItem.MediaType.Image:
                    case MediaItem.MediaType.PPT:
                    case MediaItem.MediaType.Audio:
                        m_EditorToolbar.PlayButtonVisibility = ControlVisibility.Visible;
                        return;
                }
            }
            m_EditorToolbar.PlayButtonVisibility = ControlVisibility.Collapsed;
        }
        /// <summary>
        /// Every GPIO mode follows the same path. The schedule counts as empty only when every
        /// playlist in the container has zero items, and a container with no playlists is empty
        /// too.
        /// </summary>
        public bool IsEmpty()
        {
            switch (myPlaylistContainer.SelectedGpioMode)
            {
                case GpioMode.None:
                case GpioMode.OnceThenBack:
                case GpioMode.OnceThenBackNonInterrupt:
                case GpioMode.OnceThenBackTriggerWhenAudience:
                case GpioMode.OnceThenBackNonInterruptTriggerWhenAudience:
                default:
                    foreach (var playlist in myPlaylistContainer.MyPlaylist)
                    {
                        if (playlist.Count > 0)
                            return false;
                    }
                    break;
            }

            return true;
        }
        /// <summary>
        /// Restores the defaults of a new slot. The time combos and checkbox get their constructor
        /// values, and the volume is read from a freshly built Region's default SoundLevel scaled
        /// to percent. The container reloads the selected layout, and update() refreshes the view.
        /// </summary>
        public void Clear()
        {
            cbxVideoOnHour.SelectedIndex = 0;
            cbxVideoOnMinute.SelectedIndex = 0;
            cbxVideoOffHour.SelectedIndex = 1;
            cbxVideoOffMinute.SelectedIndex = 0;
            chkScreenSwitch.IsChecked = false;
            ctlVolume.Value = (short)(new ZennoLix.Panda.Task.Region(null, 0, 0, 0, 0).SoundLevel * 100);

            // Reloading from the current layout discards every playlist's items while keeping the
            // layout itself.
            myPlaylistContainer.LoadLayout(m_RegionSelector.SelectLayout, m_RegionSelector.GpioCount);
            update();
        }

        /// <summary>
        /// Holds the on and off times that GetVideoOffTimer reads from the combo boxes.
        /// </summary>
        public struct VideoOnOffTime
        {
            public TimeSpan VideoOnTime;
            public TimeSpan VideoOffTime;
            public VideoOnOffTime(TimeSpan OnTime, TimeSpan Offtime)
            {
                VideoOnTime = OnTime;
                VideoOffTime = Offtime;
            }

        }

        #region Toolbar events
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            _show_add_file_dialog(MediaItem.MediaType.Other);
        }
        /// <summary>
        /// Opens the file picker and appends the chosen files. Widget mode allows one file and uses
        /// the profile's widget filter. Any other type allows several files and uses the media
        /// filter for the kinds GetContentFilter allows. The filter string is "description
        /// |pattern".
        /// </summary>
        private void _show_add_file_dialog(MediaItem.MediaType type)
        {
            using (System.Windows.Forms.OpenFileDialog o = new System.Windows.Forms.OpenFileDialog())
            {
                if (type == MediaItem.MediaType.Widget)
                {
                    o.Multiselect = false;
                    o.Filter = ProfileAdapter.GetScheduleProfile(m_SelectedModel).Widget.Filter.Description + " |" + ProfileAdapter.GetScheduleProfile(m_SelectedModel).Widget.Filter.Filter;
                }
                else
                {
                    var filter = GetContentFilter();
                    o.Multiselect = true;
                    o.Filter = ProfileAdapter.GetScheduleProfile(m_SelectedModel).GetMediaFilter(filter).Description + " |" + ProfileAdapter.GetScheduleProfile(m_SelectedModel).GetMediaFilter(filter).Filter;
                }

                if (o.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var dir = System.IO.Path.GetDirectoryName(o.FileName);
                    var itemList = new List<MediaItem>();
                    // Each picked path becomes an item with a "Default" duration. If the directory
                    // of the first file comes back empty or null, no items are built.
                    if (dir != null && dir.Length > 0)
                    {
                        foreach (string i in o.FileNames)
                        {
                            MediaItem newItem = new MediaItem("Default", 1, i, m_SelectedModel);
                            itemList.Add(newItem);
                        }
                    }
                    // Only widget picks go through the options dialog, and cancelling it discards
                    // them. Media files are appended directly and then checked by Add.
                    if(type != MediaItem.MediaType.Widget || _show_options_dialog(itemList) == true)
                        Add(-1, itemList);
                }
            }
        }
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            _remove_selected_items();
        }
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            _edit_selected_items();
        }
        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            // Fills the preview with the playable items in their current list order: video, image,
            // PPT and audio. Text and widgets are left out.
            if (this.m_PreviewControl == null)
                return;

            m_PreviewControl.MediaPreviewList.Clear();
            foreach (MediaItem item in loopingList.ItemsSource)
            {
                switch (item.Type)
                {
                    case MediaItem.MediaType.Video:
                    case MediaItem.MediaType.Image:
                    case MediaItem.MediaType.PPT:
                    case MediaItem.MediaType.Audio:
                        m_PreviewControl.MediaPreviewList.Add(item);
                        break;
                }
            }
            m_PreviewControl.StartPreview();
        }
        #endregion

        /// <summary>
        /// Returns a new list holding the list view's items in display order, so the caller can
        /// change it without touching itemsource.
        /// </summary>
        private List<MediaItem> GetMediaItemsFromListView()
        {
            List<MediaItem> list = new List<MediaItem>();
            list.Clear();
            foreach (MediaItem item in loopingList.ItemsSource)
            {
                list.Add(item);
            }
            return list;
        }
        /// <summary>
        /// Rebuilds the display copy from the container's UI playlist. When that playlist is null,
        /// the display is left empty.
        /// </summary>
        private void RefreshListview()
        {
            //Refresh ItemsSource
            itemsource.Clear();
            var pl = myPlaylistContainer.GetUIPlaylist();

            if (pl == null)
                return;

            // Numbers items from 1 in playlist order. MediaItem is a class (Seq is set through the
            // foreach variable), so the number is also stored on the container's own items.
            int seq = 1;
            foreach (var item in pl)
            {
                item.Seq = seq++;
                itemsource.Add(item);
            }

            {
                // Refresh columns, fix columns width didn't refresh
                var gv = loopingList.View as GridView;
                if(gv == null)return;

                // Setting an auto-sized column to its actual width and then back to NaN makes
                // WPF's GridView measure it again, so auto columns fit the new contents.
                foreach (var column in gv.Columns)
                {
                    if (double.IsNaN(column.Width))
                    {
                        column.Width = column.ActualWidth;
                    }
                    column.Width = double.NaN;
                }
            }
        }

        #region Checker methods
        /// <summary>
        /// Rejects a path when a file with the same name but a different full path is already in
        /// any playlist, or when the reference map lists that name under another directory. For
        /// example, D:\b\clip.mp4 is refused if C:\a\clip.mp4 is scheduled, while adding
        /// C:\a\clip.mp4 again is allowed. The comparisons are case-sensitive.
        /// </summary>
        public bool IsContentAddable(string path)
        {
            string fileName = System.IO.Path.GetFileName(path);
            string dir = System.IO.Path.GetDirectoryName(path);


            foreach (var uiplaylist in myPlaylistContainer.MyPlaylist)
            {
                foreach (MediaItem item in uiplaylist)
                {
                    if (System.IO.Path.GetFileName(item.Filename) == fileName &&
                        item.Filename != path)
                        return false;
                }
            }
            if (ContentCheckReference != null && ContentCheckReference.ContainsKey(fileName) && dir != System.IO.Path.GetDirectoryName(ContentCheckReference[fileName]))
            {
                return false;
            }
            return true;
        }
        public void SetContentCheckReference(Dictionary<string, string> ContentDictionary)
        {
            ContentCheckReference = ContentDictionary;
        }
        #endregion

        /// <summary>
        /// Loads a stored slot into the editor. It returns false and leaves the editor unchanged
        /// when no template layout matches the slot.
        /// </summary>
        public bool LoadTimeslot(ZennoLix.Panda.Task.TimeSlot newTimeslot, LayoutSizeInfo info)
        {
            var layout = LayoutTemplates.GetTemplateLayout(Layout.ConvertFromTimeslot(newTimeslot), info);          
            if (layout == null)
            {
                ZennoLix.Panda.Controls.MessageBox.Show("Current layout is not recognized, going to load default layout from template.",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return false;
            }

            // Order matters: the layout is set on the selector first, then the container is loaded
            // from the slot, then the first region is selected.
            this.m_RegionSelector.SelectLayout = layout;
            this.myPlaylistContainer.LoadTimeslot(newTimeslot);
            this.m_RegionSelector.SelectRegion = m_RegionSelector.SelectLayout.RegionList[0];

            if (newTimeslot.ChildsCopy.Count > 0)
            {
                // Volume comes from the first child's SoundLevel: 0.75 gives 75, rounded to the
                // nearest percent. A slot with no children leaves the slider unchanged.
                ctlVolume.Value = (short)Math.Round(newTimeslot.ChildsCopy[0].Region.SoundLevel * 100);
            }
            // Neon lighting maps to the checkbox as AlwaysOn or not; SaveTimeslot writes any
            // unchecked state back as Blink.
            chkNeonLightAlwaysOn.IsChecked = newTimeslot.NeonLightingMode == NeonLightingMode.AlwaysOn;
            // update() refreshes the list and menus, and may prune missing files right after the
            // load.
            update();
            return true;
        }
        /// <summary>
        /// The counterpart of LoadTimeslot: the slot's children are replaced by one child per
        /// playlist of the container, on the selected layout at the category's size, with the
        /// region flags, volume, trigger and items the editor holds. Returns the slot it was given.
        /// </summary>
        public ZennoLix.Panda.Task.TimeSlot SaveTimeslot(ZennoLix.Panda.Task.TimeSlot timeslot)
        {
            // Existing children are removed first, so saving the same slot again rebuilds it
            // instead of adding duplicates.
            timeslot.RemoveAllChild();
            System.Drawing.Size size = SelectedCategoryInfo.Size;
            timeslot.Layout.Size = size;
            timeslot.Layout.ScreenRotation = SelectedCategoryInfo.ScreenRotation;
            // The slot's mode is derived from the GPIO mode together with the audience mode.
            timeslot.Mode = Layout.ConvertToTimeslotMode(myPlaylistContainer.SelectedGpioMode, myPlaylistContainer.SelectedAudienceMode);
            timeslot.NeonLightingMode = chkNeonLightAlwaysOn.IsChecked == true ? NeonLightingMode.AlwaysOn : NeonLightingMode.Blink;

            foreach (UIPlaylist uiplaylist in myPlaylistContainer.MyPlaylist)
            {
                // One child per playlist, each made by its own region at the category's screen
                // size.
                TimeslotChild child = uiplaylist.Region.NewTimeslotChild(timeslot, size);
                child.BeginGpio = Layout.GpioBeginTypeToTask(uiplaylist.ChannelBeginType);
                // The slider's percent goes back to a fraction, for example 75 becomes 0.75, and
                // every child gets the same volume.
                child.Region.SoundLevel = ctlVolume.Value / 100.0;

                foreach (MediaItem item in uiplaylist)
                    _save_playitem(child.Playlist, item);
            }
            return timeslot;
        }

        /// <summary>
        /// "Default" is the null duration; any other text is whole seconds.
        /// </summary>
        private void _save_playitem(Playlist playlist, MediaItem item)
        {
            // The playitem kind comes from the item type. Video input and built-in widgets are
            // created by type, and everything else is added by file name, so the playlist decides
            // its kind.
            Playitem playitem;
            switch (item.Type)
            {
                case MediaItem.MediaType.VideoInput:
                    playitem = playlist.AddPlayitem(PlayitemType.VideoInput);
                    ((VideoInputPlayitem)playitem).DisplayMode = GetEngineDisplayMode(item.Fitting);
                    break;
                case MediaItem.MediaType.BuiltinWidget:
                    // A built-in widget is saved as an internal playitem of Widget kind,
                    // identified by the widget's Id rather than by a file.
                    playitem = playlist.AddPlayitem(PlayitemType.Internal);
                    ((InternalPlayitem)playitem).InternalPlayitemType = InternalPlayitemType.Widget;
                    ((InternalPlayitem)playitem).TypeId = item.WidgetBuiltinId;
                    break;
                default:
                    playitem = playlist.AddPlayitem(item.Filename);
                    break;
            }
            // A null playitem means nothing was added for this item, and it is skipped without a
            // duration or metadata.
            if (playitem == null)
                return;

            // Any text other than "Default" must parse as an integer; Convert.ToInt32 throws on
            // text like "abc". For example, "15" saves 15 and "Default" saves
            // Playitem.NullDuration.
            playitem.Duration = item.Duration == AMStringTable.DEFAULT_DURATION ? Playitem.NullDuration : Convert.ToInt32(item.Duration);
            // Widget preferences are written as metadata for every playitem kind, not only
            // widgets.
            foreach (var preference in item.WidgetPreference)
                playitem.SetMetaValue(preference.Key, preference.Value);

            // Switches on the type the playlist assigned to the playitem, not on item.Type, so
            // file-based items get their kind-specific settings here.
            switch (playitem.Type)
            {
                case PlayitemType.Video:
                    ((VideoPlayitem)playitem).DisplayMode = GetEngineDisplayMode(item.Fitting);
                    break;
                case PlayitemType.Image:
                    ((ImagePlayitem)playitem).DisplayMode = GetEngineDisplayMode(item.Fitting);
                    ((ImagePlayitem)playitem).Transition.Type = GetEngineTransition(item.Transition);
                    break;
                case PlayitemType.PPT:
                    ((PPTPlayitem)playitem).DisplayMode = GetEngineDisplayMode(item.Fitting);
                    ((PPTPlayitem)playitem).SlideClickDuration = playitem.Duration;
                    break;
                case PlayitemType.Text:
                    ((TextPlayitem)playitem).Effect = GetEngineTextEffect(item.TextEffect);
                    ((TextPlayitem)playitem).Speed = GetEngineTextSpeed(item.TxtSpeed);
                    ((TextPlayitem)playitem).Foreground = item.TextFgColor;
                    ((TextPlayitem)playitem).Background = item.TextBgColor;
                    break;
            }
        }

        /// <summary>
        /// Returns true when any child's playlist holds an internal playitem of VideOff kind,
        /// checking children and playitems in order and stopping at the first match.
        /// </summary>
        public bool IsVideoOffTimeSlot(ZennoLix.Panda.Task.TimeSlot slot)
        {
            foreach (var child in slot.ChildsCopy)
            {
                foreach (var item in child.Playlist.PlayitemsCopy)
                {
                    if (item.Type == PlayitemType.Internal)
                    {
                        var iPlayitem = (item as InternalPlayitem);
                        if (iPlayitem.InternalPlayitemType == InternalPlayitemType.VideOff)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        public void SetVideoOff(ZennoLix.Panda.Task.TimeSlot ts_looping, ZennoLix.Panda.Task.TimeSlot ts_videoff)
        {
            // A null off slot changes nothing. Otherwise the option is switched on and the times
            // are filled in.
            if (ts_videoff == null) return;
            chkScreenSwitch.IsChecked = true;

            // Without a looping slot, the screen comes on when the off slot ends and goes off when
            // it starts. Hours and minutes are written as two-digit strings, for example 7 becomes
            // "07", and must match combo entries to select them.
            if (ts_looping == null)
            {
                cbxVideoOnHour.SelectedItem = ts_videoff.EndTime.Hours.ToString("00");
                cbxVideoOnMinute.SelectedItem = ts_videoff.EndTime.Minutes.ToString("00");
                cbxVideoOffHour.SelectedItem = ts_videoff.StartTime.Hours.ToString("00");
                cbxVideoOffMinute.SelectedItem = ts_videoff.StartTime.Minutes.ToString("00");
                return;
            }

            #region compare duration
            // With both slots, a looping slot longer than the off slot takes its times from the
            // off slot, on at its end and off at its start. Otherwise the looping slot's own start
            // and end become the on and off times.
            if (ts_looping.Duration > ts_videoff.Duration)
            {
                cbxVideoOnHour.Text = ts_videoff.EndTime.Hours.ToString("00");
                cbxVideoOnMinute.Text = ts_videoff.EndTime.Minutes.ToString("00");
                cbxVideoOffHour.Text = ts_videoff.StartTime.Hours.ToString("00");
                cbxVideoOffMinute.Text = ts_videoff.StartTime.Minutes.ToString("00");
            }
            else
            {
                cbxVideoOnHour.Text = ts_looping.StartTime.Hours.ToString("00");
                cbxVideoOnMinute.Text = ts_looping.StartTime.Minutes.ToString("00");
                cbxVideoOffHour.Text = ts_looping.EndTime.Hours.ToString("00");
                cbxVideoOffMinute.Text = ts_looping.EndTime.Minutes.ToString("00");
            }
            #endregion
        }

        /// <summary>
        /// Updates the RegionSelector Refresh the layout Category
        /// </summary>
        /// <param name="info"></param> RegionSelector Object
        public void UpdateLayoutCategory(LayoutSizeInfo info)
        {
            // Shows the selector and feeds it the category's screen size, its template layouts and
            // the model's GPIO button count.
            this.m_RegionSelector.Visibility = Visibility.Visible;
            this.m_RegionSelector.ScreenSize = info.Size;
            this.m_RegionSelector.LayoutList = LayoutTemplates.GetTemplateLayouts(info).ToArray();
            this.m_RegionSelector.GpioCount = ProfileAdapter.GetScheduleProfile(m_SelectedModel).Interactive.GpioButtonCount;

            //svae the info
            SelectedCategoryInfo = info;
        }
        public VideoOnOffTime GetVideoOffTimer()
        {
            // Parses the combo texts as hours and minutes, for example "08" and "30" give
            // 08:30:00. Int32.Parse throws if a combo's text is empty or not a number.
            var _on = new TimeSpan(System.Int32.Parse(cbxVideoOnHour.Text), System.Int32.Parse(cbxVideoOnMinute.Text), 0);
            var _off = new TimeSpan(System.Int32.Parse(cbxVideoOffHour.Text), System.Int32.Parse(cbxVideoOffMinute.Text), 0);
            return new VideoOnOffTime(_on, _off);
        }

        #region Convert methods
        /// <summary>
        /// Maps the UI fitting to the engine display mode: fit goes to Meet, trim to Slice, fill to
        /// Fill. Any other value falls back to Meet.
        /// </summary>
        private DisplayMode GetEngineDisplayMode(MediaItem.FittingType type)
        {
            switch (type)
            {
                case MediaItem.FittingType.FitInRegion: return DisplayMode.Meet;
                case MediaItem.FittingType.TrimToRegion: return DisplayMode.Slice;
                case MediaItem.FittingType.FillRegion: return DisplayMode.Fill;
                default: return DisplayMode.Meet;
            }
        }
        /// <summary>
        /// Maps each UI transition to the engine value of the same meaning. Unlisted values become
        /// None.
        /// </summary>
        private TransitionType GetEngineTransition(MediaItem.TransitionType type)
        {
            switch (type)
            {
                case MediaItem.TransitionType.None: return TransitionType.None;
                case MediaItem.TransitionType.FadeIn: return TransitionType.FadeIn;
                case MediaItem.TransitionType.BarWipeLeftToRight: return TransitionType.BarWipeLeftToRight;
                case MediaItem.TransitionType.BarWipeTopToBottom: return TransitionType.BarWipeTopToButtom;
                case MediaItem.TransitionType.BarWipeRightToLeft: return TransitionType.BarWipeRightToLeft;
                case MediaItem.TransitionType.BarWipeBottomToTop: return TransitionType.BarWipeBottomToTop;
                default: return TransitionType.None;
            }
        }
        /// <summary>
        /// Maps the UI text effect to the engine's: Crawl to Crawl, ScrollUp to Scroll, and
        /// NoneEffect or anything else to None.
        /// </summary>
        private ZennoLix.Panda.Task.TextEffect GetEngineTextEffect(MediaItem.TextEffectType effect)
        {
            switch (effect)
            {
                case MediaItem.TextEffectType.Crawl: return ZennoLix.Panda.Task.TextEffect.Crawl;
                case MediaItem.TextEffectType.NoneEffect: return ZennoLix.Panda.Task.TextEffect.None;
                case MediaItem.TextEffectType.ScrollUp: return ZennoLix.Panda.Task.TextEffect.Scroll;
                default: return ZennoLix.Panda.Task.TextEffect.None;
            }
        }

        /// <summary>
        /// The reverse of GetEngineDisplayMode: Meet, Slice and Fill map back to fit, trim and
        /// fill, and anything else becomes fit.
        /// </summary>
        private MediaItem.FittingType GetUIDisplayMode(DisplayMode type)
        {
            switch (type)
            {
                case DisplayMode.Meet: return MediaItem.FittingType.FitInRegion;
                case DisplayMode.Slice: return MediaItem.FittingType.TrimToRegion;
                case DisplayMode.Fill: return MediaItem.FittingType.FillRegion;
                default: return MediaItem.FittingType.FitInRegion;
            }
        }
        private MediaItem.TransitionType GetUITransition(TransitionType type)
        {
            switch (type)
            {
                case TransitionType.None: return MediaItem.TransitionType.None;
                case TransitionType.FadeIn: return MediaItem.TransitionType.FadeIn;
                case TransitionType.BarWipeLeftToRight: return MediaItem.TransitionType.BarWipeLeftToRight;
                case TransitionType.BarWipeTopToButtom: return MediaItem.TransitionType.BarWipeTopToBottom;
                default: return MediaItem.TransitionType.None;
            }
        }
        private MediaItem.TextEffectType GetUITextEffect(ZennoLix.Panda.Task.TextEffect effect)
        {
            switch (effect)
            {
                case ZennoLix.Panda.Task.TextEffect.Crawl: return MediaItem.TextEffectType.Crawl;
                case ZennoLix.Panda.Task.TextEffect.None: return MediaItem.TextEffectType.NoneEffect;
                case ZennoLix.Panda.Task.TextEffect.Scroll: return MediaItem.TextEffectType.ScrollUp;
                default: return MediaItem.TextEffectType.NoneEffect;
            }
        }
        private MediaItem.TextSpeed GetUITextSpeed(ZennoLix.Panda.Task.TextSpeed speed)
        {
            switch (speed)
            {
                case ZennoLix.Panda.Task.TextSpeed.Fast: return MediaItem.TextSpeed.Fast;
                case ZennoLix.Panda.Task.TextSpeed.Normal: return MediaItem.TextSpeed.Normal;
                case ZennoLix.Panda.Task.TextSpeed.Slow: return MediaItem.TextSpeed.Slow;
                default: return MediaItem.TextSpeed.Normal;
            }
        }
        /// <summary>
        /// Maps each speed to its engine value of the same name, with Normal as the fallback.
        /// </summary>
        private ZennoLix.Panda.Task.TextSpeed GetEngineTextSpeed(MediaItem.TextSpeed speed)
        {
            switch (speed)
            {
                case MediaItem.TextSpeed.Fast: return ZennoLix.Panda.Task.TextSpeed.Fast;
                case MediaItem.TextSpeed.Normal: return ZennoLix.Panda.Task.TextSpeed.Normal;
                case MediaItem.TextSpeed.Slow: return ZennoLix.Panda.Task.TextSpeed.Slow;
                default: return ZennoLix.Panda.Task.TextSpeed.Normal;
            }
        }
        #endregion

        /// <summary>
        /// Disable the VideoOff function
        /// </summary>
        public void DisableVideoOffContrl()
        {
            // Hidden keeps the panel's layout space while removing it from view. The play button
            // is disabled along with it.
            _Grid_videoOff.Visibility = Visibility.Hidden;
            m_EditorToolbar.PlayButtonVisibility = ControlVisibility.Disabled;
        }

        #region mouse operation
        /// <summary>
        /// Adds items to the selected playlist, appending when index is negative and otherwise
        /// inserting them one after another from index. Video-input and built-in widget items skip
        /// every file check. Files that fail are collected and reported in grouped messages after
        /// the loop.
        /// </summary>
        public void Add(int index, IList<MediaItem> itemList)
        {
            var f = string.Empty;
            var not_found = string.Empty;

            int offset = 0;

            List<string> playlist = new List<string>();

            // The allowed extensions come from the same content filter that limits the file
            // picker.
            string filter = ProfileAdapter.GetScheduleProfile(m_SelectedModel).GetMediaFilter(GetContentFilter()).Filter;
            MediaItem _playitem = null;
            foreach (var item in itemList)
            {
                if (item.Type != MediaItem.MediaType.VideoInput && item.Type != MediaItem.MediaType.BuiltinWidget)
                {
                    
                    if (ZennoLix.Utility.File.IsExtensionInclude(filter, item.Filename) == false)
                    {
                        f += item.Filename;
                        f += "\n";
                        continue;
                    }

                    // The test looks at the whole path in lower case, so a file or folder name
                    // containing "playlist" anywhere is rejected.
                    if (item.Filename.ToLowerInvariant().Contains("playlist"))
                    {
                        playlist.Add(item.Filename);
                        continue;
                    }

                    // A missing file is removed from the recent-files list. A found file is added
                    // to it before the same-name check, so a file rejected below still enters the
                    // recent list.
                    if (System.IO.File.Exists(item.Filename) == false)
                    {
                        not_found = not_found + item.Filename + "\r\n";
                        ManagerService.Recent.RemoveContentFile(item.Filename);
                        continue;
                    }
                    else
                        ManagerService.Recent.AddContentFile(item.Filename);

                    if (IsContentAddable(item.Filename) == false)
                    {
                        ZennoLix.Panda.Controls.MessageBox.Show("You have previously added a file of the same name from a different source.\r\n" +
                                                     " If this is a different content, please rename the new file and add again." + "\n" + item.Filename);
                        continue;
                    }
                }

                if (index < 0)
                {
                    myPlaylistContainer.GetUIPlaylist().Add(item);
                    // Only the append path records an item, so the view scrolls to the last
                    // appended item and never after an insert.
                    _playitem = item;
                }
                else
                {
                    // Consecutive insertion: with index 2 and items A, B and C all accepted, A
                    // goes to 2, B to 3 and C to 4. Skipped items do not advance the offset.
                    myPlaylistContainer.GetUIPlaylist().Insert(index + offset, item);
                    offset++;
                }
            }

            if (f.Length > 0)
                ZennoLix.Panda.Controls.MessageBox.Show("\nThe following media files are not supported:\n\n" + f + "\nFile(s) will not be added to schedule.",
                                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            if (not_found.Length > 0)
                ZennoLix.Panda.Controls.MessageBox.Show("Files not found.\n" + not_found,
                                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);

            if (playlist.Count > 0)
            {
                String pls = String.Empty;
                foreach (string p in playlist)
                {
                    pls = pls + p + "\r\n";
                }
                ZennoLix.Panda.Controls.MessageBox.Show("The word \"Playlist\" is reserved to keep player's playback working properly. Please modify file name of following files and add again:\n" + pls,
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);

            }

            RefreshListview();
            if (_playitem != null)
                loopingList.ScrollIntoView(_playitem);
            if (UpdateRecent != null)
                UpdateRecent(this, new EventArgs());
        }

        public void Move(int oldIndex, int newIndex)
        {
            var items = myPlaylistContainer.GetUIPlaylist();

            if (oldIndex < 0 || newIndex < 0)
                return;

            // Moves by inserting a clone and removing the original, so the moved entry is a new
            // object. Moving forward from 1 to 3 in [A,B,C,D] inserts at 4 to give [A,B,C,D,B'],
            // then removes index 1 to give [A,C,D,B']. Moving back from 3 to 1 inserts at 1 to
            // give [A,D',B,C,D], then removes index 4 to give [A,D',B,C].
            var item = items[oldIndex].Clone();

            if (newIndex == -1)
            {
                items.RemoveAt(oldIndex);
                items.Add(item);
            }
            else if (newIndex > oldIndex)
            {
                items.Insert(newIndex + 1, item);
                items.RemoveAt(oldIndex);
            }
            else if (newIndex < oldIndex)
            {
                items.Insert(newIndex, item);
                items.RemoveAt(oldIndex + 1);
            }
            else return;

            RefreshListview();
        }

        public void InitListViewEventhandler()
        {
            // The list's context menu offers Open, Remove and Option, with headers from
            // application resources. It is wired together with the Delete key and double-click.
            ZennoLix.Panda.Controls.ContextMenu ExampleContextMenu = new ZennoLix.Panda.Controls.ContextMenu();
            ExampleContextMenu.OpenVisibility = ControlVisibility.Visible;
            ExampleContextMenu.OpenClick += new RoutedEventHandler(OpenFileClick);
            ExampleContextMenu.OpenHeader = Application.Current.FindResource("Menu.File.Open") as string;

            ExampleContextMenu.RemoveVisibility = ControlVisibility.Visible;
            ExampleContextMenu.RemoveClick += new RoutedEventHandler(DeleteItemsClick);
            ExampleContextMenu.RemoveHeader = Application.Current.FindResource("Button.Remove") as string;

            ExampleContextMenu.OptionVisibility = ControlVisibility.Visible;
            ExampleContextMenu.OptionClick += new RoutedEventHandler(EditItemsClick);
            ExampleContextMenu.OptionHeader = Application.Current.FindResource("Button.Option") as string;

            loopingList.ContextMenu = ExampleContextMenu;
            loopingList.KeyDown += new KeyEventHandler(ListView_KeyDown);
            loopingList.MouseDoubleClick += new MouseButtonEventHandler(ListView_MouseDoubleClick);
        }
        public void ListView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                _remove_selected_items();
            }
        }
        /// <summary>
        /// Asks before removing the selected items. The selection is copied first because removing
        /// from the playlist and refreshing the view changes SelectedItems.
        /// </summary>
        private void _remove_selected_items()
        {
            if (loopingList.SelectedItems.Count <= 0)
                return;

            var _str = "";
            var _list = new List<MediaItem>();
            foreach (MediaItem item in loopingList.SelectedItems)
            {
                try
                {
                    _list.Add(item);
                    // The confirmation lists at most 20 file names. For example, 25 selected shows
                    // 20 names, then "......", and a total of 25.
                    if(_list.Count <= 20)
                        _str = _str + item.Filename + "\r\n";
                }
                catch
                {
                }
            }

            if (_list.Count > 20)
                _str = _str + "......\r\n";

            if (System.Windows.MessageBoxResult.OK == ZennoLix.Panda.Controls.MessageBox.Show("Remove selected files: " + _list.Count.ToString() + " file(s) in total.\r\n" + _str, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation))
            {
                foreach (var item in _list)
                {
                    // Removal is made on the container's playlist. RefreshListview then rebuilds
                    // the display only if the user chose OK.
                    myPlaylistContainer.GetUIPlaylist().Remove(item);
                }
                RefreshListview();
            }
        }
        public void OpenFileClick(Object sender, RoutedEventArgs e)
        {
            if (loopingList.SelectedItem != null)
            {
                MediaItem SelectedItem = (MediaItem)loopingList.SelectedItem;
                OpenFile(SelectedItem.Filename);
            }
        }
        /// <summary>
        /// Opens a file with its associated program through the shell. Empty names and missing
        /// files do nothing, and any exception from the launch is swallowed.
        /// </summary>
        private void OpenFile(string src)
        {
            if (src == null || src == "")
                return;

            if (System.IO.File.Exists(src) == false)
                return;
            try
            {
                Process.Start(src);
            }
            catch
            {
            }
        }
        public void DeleteItemsClick(Object sender, RoutedEventArgs e)
        {         
            _remove_selected_items();
        }
        public void EditItemsClick(Object sender, RoutedEventArgs e)
        {
            _edit_selected_items();
        }
        /// <summary>
        /// Opens the item settings dialog for the selection. Text items are reported as not
        /// editable but still go into the list passed to the dialog. When every selected item is
        /// text, the dialog is not opened.
        /// </summary>
        public void _edit_selected_items()
        {

            if (loopingList.SelectedItems.Count <= 0)
                return;

            var itemList = new List<MediaItem>();
            String NotSupportString = "";
            int UnsupportCount = 0;

            foreach (MediaItem item in loopingList.SelectedItems)
            {
                if (item.Type == MediaItem.MediaType.Text)
                {
                    NotSupportString = NotSupportString + item.Filename + "\r\n";
                    UnsupportCount++;
                }
                itemList.Add(item);
            }

            if (NotSupportString != "")
            {
                ZennoLix.Panda.Controls.MessageBox.Show("Cannot edit media setting :\r\n" + NotSupportString, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }

            if (UnsupportCount == loopingList.SelectedItems.Count)
            {
                return;
            }

            bool subtitle_ticker = false;
            // The dialog is limited to subtitle-ticker mode when the model is BL200W family and
            // any region of the current layout accepts widgets.
            foreach (var region in m_RegionSelector.SelectLayout.RegionList)
            {
                if (region.ContentSupported.Widget == true && ZennoLix.Panda.DeviceTypeUtility.FamilyOfType(m_SelectedModel) == ZennoLix.Panda.DeviceHardwareFamily.BL200W)
                    subtitle_ticker = true;
            }

            var f = new ItemSetting(m_SelectedModel, itemList);
            // The dialog is owned by the single active window, or by none if no window is active,
            // and is centred on that owner.
            f.Owner = Application.Current.Windows.Cast<Window>().SingleOrDefault(x => x.IsActive);
            f.OnlySubtitleTicker = subtitle_ticker;
            f.ShowInTaskbar = false;
            f.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            f.ShowDialog();
            f = null;
        }

        private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking opens the selected item's file the same way as the context menu's
            // Open.
            if (((System.Windows.Controls.ListView)sender).SelectedItem != null)
            {
                MediaItem SelectedItem = (MediaItem)((System.Windows.Controls.ListView)sender).SelectedItem;
                OpenFile(SelectedItem.Filename);
            }
        }

        private void mnuVideoInput_Click(object sender, RoutedEventArgs e)
        {
            var builtin = new List<MediaItem>();
            // A video input item is appended through Add, which skips the file checks for this
            // type.
            var item = MediaItem.CreateVideoInputItem();
            builtin.Add(item);
            Add(-1, builtin);
        }
        #endregion

        /// <summary>
        /// Shows the settings dialog modally over the main window. It returns true only when the
        /// dialog result is true; false and null both count as cancel.
        /// </summary>
        private bool _show_options_dialog(List<MediaItem> itemList)
        {
            var dialog = new ItemSetting(m_SelectedModel, itemList);
            dialog.Owner = Window1.Instance;
            dialog.ShowInTaskbar = false;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            return dialog.ShowDialog() == true;
        }

        private bool _keep_playitem_duration(bool begin_default, int count, string dur)
        {
            // True when the begin flag is false, or when more than one item is involved and the
            // duration is not "Default". For example, (true, 3, "10") gives true and (true, 1,
            // "10") gives false.
            return begin_default == false || (count > 1 && dur != "Default");
        }

        private void loopingList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Remove and Option are offered while anything is selected. Option is then collapsed
            // if a file widget is part of a multi-item selection, or if any selected built-in
            // widget is marked Disabled in the profile.
            if (loopingList.SelectedItems.Count > 0)
            {
                m_EditorToolbar.RemoveButtonVisibility = ControlVisibility.Visible;
                m_EditorToolbar.OptionButtonVisibility = ControlVisibility.Visible;

                foreach (MediaItem item in loopingList.SelectedItems)
                {
                    if (item.Type == MediaItem.MediaType.Widget && loopingList.SelectedItems.Count != 1)
                    {
                        m_EditorToolbar.OptionButtonVisibility = ControlVisibility.Collapsed;
                        break;
                    }
                    if (item.Type == MediaItem.MediaType.BuiltinWidget && ManagerService.WidgetProfile[item.WidgetBuiltinId] != null && ManagerService.WidgetProfile[item.WidgetBuiltinId].Disabled)
                    {
                        m_EditorToolbar.OptionButtonVisibility = ControlVisibility.Collapsed;
                        break;
                    }
                }
            }
            else
            {
                m_EditorToolbar.RemoveButtonVisibility = ControlVisibility.Collapsed;
                m_EditorToolbar.OptionButtonVisibility = ControlVisibility.Collapsed;
            }
        }
    }
}
