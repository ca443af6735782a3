/*
 * Hosts the program editor and switches it between a looping playlist editor and a timeslot
 * schedule editor. It puts the matching side list (recent media or schedule templates) beside the
 * editor and shows the preview only for looping. A device model is set through
 * UpdateSelectedModel, which fills the aspect-ratio combo box; choosing a category there clears
 * the editors, passes the category to both and enables the control, which the constructor leaves
 * disabled. GetSchedule turns the current editor into a Schedule tagged with a '_shceduleMode'
 * meta value, and OpenTask reads that value back to pick the page and feed the loaded timeslots
 * into the right editor. Switching pages or categories asks the user before discarding existing
 * editing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ZennoLix.Device;
using ZennoLix.Panda;
using ZennoLix.Panda.Controls;
using ZennoLix.Panda.Task;
namespace FenraRia.UI.ProgramSchedule
{
    /// <summary>
    /// Interaction logic for C_ProgramSchedule.xaml
    /// </summary>
    public partial class C_ProgramSchedule : UserControl
    {
        #region Properties
        /// <summary>
        /// Raised at the end of a successful OpenTask with the file's player profile and its
        /// schedule mode.
        /// </summary>
        public event ProgramScheduleEventHandler TaskFileLoaded;

        /// <summary>
        /// Model last set by UpdateSelectedModel; it picks the schedule profile used for media
        /// filters, layout categories and defaults.
        /// </summary>
        private DeviceType CurrentModel = DeviceType.Unknown;
        public DeviceType SelectedModel
        {
            get { return CurrentModel; }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Which editor is shown; PrecheckShowPage compares against it, so asking for the page
        /// already shown is reported as Unchanged and nothing is cleared.
        /// </summary>
        private ProgramType mCurrentProgram;
        private C_Looping mLooping;
        private C_Schedule mSchedule;
        public C_Preview mPreview;

        /// <summary>
        /// Category last applied to the editors; when the user declines to clear, the combo box is
        /// reset to this one.
        /// </summary>
        LayoutSizeInfo SelectedCategoryInfo = new LayoutSizeInfo(); //  Looping 跟 Schedule 共同用的 Layout size.

        private RecentList RecentList = new RecentList();
        private ScheduleTemplateTab ScheduleTemplateList = new ScheduleTemplateTab();
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the preview, schedule editor, recent list and looping editor and wires their
        /// events. Both the preview and the looping editor call RefreshLoopingTab, so the recent
        /// list filter follows the looping content. A failure during set-up is shown in a message
        /// box rather than thrown.
        /// </summary>
        public C_ProgramSchedule()
        {
            InitializeComponent();

            try
            {
                btnExport.Content = btnExport.Content + " >>";
                mPreview = new C_Preview();
                _preview.Child = mPreview;
                mPreview.ME_Player.Source = null;
                mPreview.RefreshLoopingTab += mLooping_RefreshLoopingTab;

                mSchedule = new C_Schedule(this);
                RecentList.ProgramSchdule = this;
                RecentList.InitializeMenu();
                RecentList.AddMediaItem += mLoopingTab_AddMediaItem;
                RecentList.EnableDragdropManager();

                ScheduleTemplateList.Load();

                mLooping = new C_Looping();
                mLooping.PreviewControl = mPreview;
                mLooping.UpdateRecent += mLooping_RefreshLoopingTab;
                mLooping.HorizontalAlignment = HorizontalAlignment.Stretch;
                mLooping.VerticalAlignment = VerticalAlignment.Stretch;
                
                // Starts disabled; cbxLayoutCategory_SelectionChanged enables everything once a
                // layout category has been applied.
                IsEnabled = false;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("ProgramSchedule init failed.\n" + ex.Message);
            }
        }
        #endregion

        #region Methods
        #region General
        public void Clear()
        {
            mLooping.Clear();
            mSchedule.Clear();
        }

        /// <summary>
        /// For looping, a checked video-off option counts as content, so the page is empty only
        /// when video-off is unchecked and the playlist is empty. An Unknown program always counts
        /// as empty.
        /// </summary>
        public bool IsEmpty()
        {
            switch (mCurrentProgram)
            {
                case ProgramType.Looping:
                    if (!mLooping.IsVideoOffChecked)
                    {
                        if (mLooping.IsEmpty()) return true;
                    }
                    break;
                case ProgramType.Schedule:
                    if (mSchedule.IsEmpty()) return true;
                    break;
                case ProgramType.Unknown:
                    return true;
            }
            return false;
        }
        #endregion

        #region About Recent
        private void mLooping_RefreshLoopingTab(object sender, EventArgs e)
        {
            this.RefreshLoopingTab();
        }
        private void mLoopingTab_AddMediaItem(object sender, RecentListEventArgs e)
        {
            mLooping.Add(e.Index, e.ItemList);
        }
        public void RefreshLoopingTab()
        {
            // Rebuilds the recent list filter from the current model's profile, narrowed by the
            // looping editor's content filter.
            this.RecentList.Filter = ProfileAdapter.GetScheduleProfile(CurrentModel).GetMediaFilter(mLooping.GetContentFilter()).Filter;
        }
        /// <summary>
        /// The looping editor, which the older recent list (C_LoopingTab) adds its items to.
        /// </summary>
        public C_Looping GetLooping()
        {
            return mLooping;
        }
        #endregion

        #region About Choose Program Type
        /// <summary>
        /// Only when the precheck returns Succeed does it clear both editors, put the recent list
        /// in the side panel, host the looping editor and show the preview. Unchanged and Canceled
        /// leave everything as it is and are returned to the caller.
        /// </summary>
        public ChangeScheduleTypeResut ShowLoopingPage()
        {
            ChangeScheduleTypeResut ret = PrecheckShowPage(ProgramType.Looping);
            if (ret == ChangeScheduleTypeResut.Succeed)
            {
                Clear();
                mCurrentProgram = ProgramType.Looping;
                pnlRecentOrTemplate.Children.Clear();
                pnlRecentOrTemplate.Children.Add(this.RecentList);
                txtRecentOrTemplate.Text = Application.Current.FindResource("Header.Recent") as string;
                _schedule.Child = mLooping;
                
                pnlPreview.Visibility = Visibility.Visible;
                // Reapplies the width-dependent column and preview sizes for the new page, using
                // the control's current size.
                _resize_preview(new Size( Width, Height));
            }
            return ret;
        }

        /// <summary>
        /// Mirror of ShowLoopingPage for the timeslot editor: the template list replaces the recent
        /// list and the preview panel is collapsed.
        /// </summary>
        public ChangeScheduleTypeResut ShowSchedulePage()
        {
            ChangeScheduleTypeResut ret = PrecheckShowPage(ProgramType.Schedule);
            if (ret == ChangeScheduleTypeResut.Succeed)
            {
                Clear();

                mCurrentProgram = ProgramType.Schedule;
                pnlRecentOrTemplate.Children.Clear();
                pnlRecentOrTemplate.Children.Add(ScheduleTemplateList);
                txtRecentOrTemplate.Text = Application.Current.FindResource("Header.ScheduleTemplate") as string;
                _schedule.Child = mSchedule;
                pnlPreview.Visibility = Visibility.Collapsed;
                _resize_preview(new Size(Width, Height));
            }
            return ret;
        }

        public enum ChangeScheduleTypeResut
        {
            Succeed,
            Unchanged,
            Canceled
        }
        /// <summary>
        /// Returns Unchanged for the page already shown. Otherwise it asks for confirmation only
        /// when the page being left holds content, and reports Canceled if the user does not press
        /// OK.
        /// </summary>
        private ChangeScheduleTypeResut PrecheckShowPage(ProgramType stype)
        {
            bool bClear = false;
            if(this.mCurrentProgram == stype)
            {
                return ChangeScheduleTypeResut.Unchanged;            
            }
            switch(stype)
            {
                case ProgramType.Looping: // 切換 Schedule -> Looping 時，必須清除Schedule編輯內容
                    bClear = !mSchedule.IsEmpty();
                    break;
                case ProgramType.Schedule: // 切換 Looping -> Schedule，若有編輯Playlist 必須清除Looping編輯內容
                    // Leaving looping needs a prompt when the playlist has items, or when it is
                    // empty but the screen-switch box is checked; an empty playlist with the box
                    // unchecked switches silently.
                    bClear = mLooping.IsEmpty() ? 
                        mLooping.chkScreenSwitch.IsChecked == true ? true : false
                        : true;
                    break;
                case ProgramType.Unknown:
                    break;
            }
            if (bClear)
            {
                System.Windows.MessageBoxResult result
                   = ZennoLix.Panda.Controls.MessageBox.Show(Application.Current.FindResource("Text.ClearScheduleWarning") as string,
                   System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Warning);
                if (result != System.Windows.MessageBoxResult.OK)
                    return ChangeScheduleTypeResut.Canceled;
            }
            return ChangeScheduleTypeResut.Succeed;
        }
        #endregion


        /// <summary>
        /// In looping mode it builds a new Schedule with a loop timeslot for the looping editor,
        /// plus a video-off timeslot when that option is on. In schedule mode it returns the
        /// schedule editor's own object. The '_shceduleMode' value written here is what OpenTask
        /// uses to choose the page.
        /// </summary>
        public Schedule GetSchedule()
        {
            Schedule retSchedule = new Schedule();

            if (mCurrentProgram == ProgramType.Looping)
            {
                TimeSpan videoOnTime = mLooping.GetVideoOffTimer().VideoOnTime;
                TimeSpan videoOffTime = mLooping.GetVideoOffTimer().VideoOffTime;
                TimeSlot loopSlot = null, videoOffSlot = null;

                // A video-off slot is added only when the option is on and the on and off times
                // differ. With on 08:00 and off 20:00, the off slot is created first and the loop
                // slot gets 08:00–20:00. With on 20:00 and off 08:00, the loop slot is created
                // first and the off slot gets 08:00–20:00. The other slot's times are not set in
                // this method.
                if (mLooping.IsVideoOffChecked && videoOnTime != videoOffTime)
                {
                    if (videoOnTime < videoOffTime)
                    {
                        videoOffSlot = retSchedule.TimeslotPool.NewTimeslot();
                        loopSlot = retSchedule.TimeslotPool.NewTimeslot();

                        loopSlot.StartTime = videoOnTime;
                        loopSlot.EndTime = videoOffTime;
                    }
                    else
                    {
                        loopSlot = retSchedule.TimeslotPool.NewTimeslot();
                        videoOffSlot = retSchedule.TimeslotPool.NewTimeslot();

                        videoOffSlot.StartTime = videoOffTime;
                        videoOffSlot.EndTime = videoOnTime;
                    }
                    SetVideoOff(videoOffSlot);
                }
                else
                {
                    loopSlot = retSchedule.TimeslotPool.NewTimeslot();
                }
                
                // The loop slot goes to the looping editor in every case, with or without a
                // video-off slot.
                mLooping.SaveTimeslot(loopSlot);
                retSchedule.SetMetaValue("_shceduleMode", "looping");
            }
            else
            {
                retSchedule = this.mSchedule.CurrentSchedule;
                retSchedule.SetMetaValue("_shceduleMode", "timeslot");
            }
            return retSchedule;
        }

        /// <summary>
        /// Marks a timeslot as the video-off period. It names the slot and takes its layout size
        /// from the selected aspect-ratio item when one is selected. It then gives the slot one
        /// child whose playlist holds a single internal VideOff play item.
        /// </summary>
        private void SetVideoOff(TimeSlot ts)
        {
            ts.SetMetaValue("name", "Video off");
            System.Windows.Controls.ComboBoxItem category_item = cbxLayoutCategory.SelectedItem as ComboBoxItem;
            if(category_item != null)
            {
                LayoutSizeInfo size_info = (LayoutSizeInfo)category_item.Tag;
                ts.Layout.Size = size_info.Size;
            }

            TimeslotChild off_child = ts.NewChild();
            Playitem off_playitem = off_child.Playlist.AddPlayitem(PlayitemType.Internal);
            ((InternalPlayitem)off_playitem).InternalPlayitemType = InternalPlayitemType.VideOff;
        }

        #region About File
        public bool OpenTask(string file)
        {
            Schedule loadSchedule = new Schedule();
            if (false == loadSchedule.LoadFile(file))
            {
                return false;
            }

            string playerProfile = loadSchedule.GetMetaValue("playerProfile");
            string scheduleMode = loadSchedule.GetMetaValue("_shceduleMode").ToLower();
            string authorString = loadSchedule.GetMetaValue("author");
            DeviceVersion version = DeviceVersion.Parse(authorString.Substring(authorString.IndexOf("-") + 1));

            // The player profile decides the device model; an unknown one stops loading before
            // anything is cleared.
            DeviceType type = ManagerService.PlayerProfilePool.GetType(playerProfile);
            if (type == DeviceType.Unknown)
            {
                ZennoLix.Panda.Controls.MessageBox.Show("Unknown player");
                return false;
            }
            // Clear and UpdateSelectedModel must come before category selection, because
            // UpdateSelectedModel refills the combo box that _update_layout_category searches.
            Clear();
            UpdateSelectedModel(type);

            bool bloadCateSucceeded = false;
            // The first file layout whose size and rotation match a combo item selects that item.
            // If none match, the profile's default category is selected and the user is asked to
            // confirm the ratio.
            if (loadSchedule.LayoutPool.Layouts.Count > 0)
            {
                foreach (ZennoLix.Panda.Task.Layout layout in loadSchedule.LayoutPool.Layouts)
                {
                    if (_update_layout_category(layout.Size, layout.ScreenRotation))
                    {
                        bloadCateSucceeded = true;
                        break;
                    }
                }
            }
            if (!bloadCateSucceeded)
            {
                LayoutSizeInfo anyCate = ProfileAdapter.GetScheduleProfile(type).DefaultCategory;
                _update_layout_category(anyCate.Size, anyCate.ScreenRotation);
                System.Windows.MessageBox.Show("Project aspect ratio cannot be determined. To proceed, please confirm project aspect ratio in the drop down list.");
            }

            LayoutSizeInfo loadCategory = ProfileAdapter.GetScheduleProfile(type).DefaultCategory;
            if (loadCategory == null)
            {
                System.Windows.MessageBox.Show("there is no available layout category in selected model.");
                return false;
            }
            // The category passed to the editors starts as the profile default and is replaced by
            // a profile category matching the first layout's size and rotation. With several
            // matches the last one wins, because the loop does not stop early.
            if (loadSchedule.LayoutPool.Layouts.Count > 0)
            {
                foreach (LayoutSizeInfo info in ProfileAdapter.GetScheduleProfile(type).LayoutInfos)
                {
                    if (info.Size == loadSchedule.LayoutPool.Layouts[0].Size && info.ScreenRotation == loadSchedule.LayoutPool.Layouts[0].ScreenRotation)
                    {
                        loadCategory = info;
                    }
                }
            }

            foreach (TimeSlot timeslot in loadSchedule.TimeslotPool.TimeslotList)
            {
                if (timeslot.Mode == TimeSlotMode.Interactive)
                {
                    if (
                        (version >= DeviceVersion.Parse("3.0.32.0") &&
                        version < DeviceVersion.Parse("4.0.0.0")) ||
                        version >= DeviceVersion.Parse("4.0.10.0"))
                    {
                        timeslot.Mode = TimeSlotMode.Loop;
                    }
                    else
                    {
                        timeslot.Mode = ProfileAdapter.GetScheduleProfile(DeviceTypeUtility.Parse(playerProfile)).Interactive.BreakVideo ? TimeSlotMode.Single : TimeSlotMode.Loop;
                    }
                }
            }

            if (scheduleMode == "timeslot")
            {
                // Only Canceled aborts; Unchanged means the page was already shown, and the
                // editors were already cleared above. The schedule editor receives a clone of the
                // loaded schedule.
                if (ShowSchedulePage() == ChangeScheduleTypeResut.Canceled)
                    return false;
                mSchedule.LoadSchedule(loadCategory, loadSchedule.Clone());
            }
            else
            {
                if (ShowLoopingPage() == ChangeScheduleTypeResut.Canceled)
                    return false;

                // Looping files need at least one timeslot. The last slot with IsScreenOff false
                // becomes the loop slot and the last one with it true becomes the video-off slot.
                List<TimeSlot> timeslots = loadSchedule.TimeslotPool.TimeslotList;
                if (timeslots.Count == 0) return false;

                TimeSlot loopSlot = null, videoOffslot = null;
                foreach (TimeSlot timeslot in timeslots)
                {
                    if (timeslot.IsScreenOff == false) loopSlot = timeslot;
                    else videoOffslot = timeslot;
                }

                if (loopSlot != null)
                {
                    // A video-off slot is applied only when a loop slot exists and loaded
                    // successfully.
                    if (mLooping.LoadTimeslot(loopSlot, loadCategory) == false) return false;
                    if (videoOffslot != null) mLooping.SetVideoOff(loopSlot, videoOffslot);
                }
            }

            // Reached only after every step succeeded; each earlier failure returns false without
            // raising the event.
            if (TaskFileLoaded != null)
            {
                TaskFileLoaded(this, new ProgramScheduleEventArgs(playerProfile, scheduleMode));
            }
            return true;
        }
        #endregion

        #region Layout Adaption
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _resize_preview(e.NewSize);
        }

        /// <summary>
        /// In looping mode, a control narrower than 960 gets a 288-wide left column and a 180-high
        /// preview; otherwise 320 and 200. In schedule mode the column width is NaN, which WPF
        /// treats as automatic sizing.
        /// </summary>
        private void _resize_preview(Size userctrl_size)
        {
            if (mCurrentProgram == ProgramType.Looping)
            {
                if (userctrl_size.Width < 960)
                {
                    _left.Width = 288;
                    _preview.Height = 180.0;
                }
                else
                {
                    _left.Width = 320;
                    _preview.Height = 200.0;
                }
            }
            else
            {
                _left.Width = double.NaN;
            }
        }
        #endregion

        /// <summary>
        /// This member hides the inherited IsEnabled. Setting it enables or disables the looping
        /// and schedule editors, both side lists and the preview together. The getter reports the
        /// stored flag, and the control's own WPF enabled state is not changed here.
        /// </summary>
        public bool IsEnabled
        {
            get { return enable; }
            set { mLooping.IsEnabled = value;
                RecentList.IsEnabled = value;
                mSchedule.IsEnabled = value;
                ScheduleTemplateList.IsEnabled = value;
                mPreview.IsEnabled = value;
                enable = value;
            }
        }
        private bool enable;
        #region - Export -
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // Export is handed to the main window's shared instance.
            Window1.Instance.Export();
        }
        #endregion

        #region AspectRatio ComboBox
        /// <summary>
        /// Selects the combo item whose category has the given size and rotation and returns true.
        /// It returns false when no item matches or the list is empty, and the empty case also
        /// shows a message. A change of selection raises cbxLayoutCategory_SelectionChanged.
        /// </summary>
        private bool _update_layout_category(System.Drawing.Size size, int rotation)
        {
            if (cbxLayoutCategory.Items.Count < 1)
            {
                System.Windows.MessageBox.Show("no available aspect ratio at all. ");
                return false;
            }
            foreach (ComboBoxItem item in cbxLayoutCategory.Items)
            {
                LayoutSizeInfo info = (LayoutSizeInfo)item.Tag;
                if (info.Size == size && info.ScreenRotation == rotation)
                {
                    cbxLayoutCategory.SelectedItem = item;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Pushes the model to both editors and the preview, records it among recent model
        /// selections and refills the aspect-ratio list from the model's schedule profile. The
        /// first category is preselected unless another has the default category's size, in which
        /// case the last such one is. For example, with sizes A, B, B and default B, the third item
        /// is selected.
        /// </summary>
        public void UpdateSelectedModel(DeviceType model)
        {
            this.CurrentModel = model;
            this.mLooping.SelectedModel = model;
            this.mSchedule.UpdateSelecetdModel(model);
            this.mPreview.UpdateSelectedModel(model);
            
            ManagerService.Recent.AddModelSelection(model);
            cbxLayoutCategory.Items.Clear();
            ScheduleInfo scheduleProfile = ProfileAdapter.GetScheduleProfile(model);
            ComboBoxItem selection = null;
            foreach (LayoutSizeInfo info in scheduleProfile.GetLayoutCategories())
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = info.Description;
                item.Tag = info;
                cbxLayoutCategory.Items.Add(item);
                if ((selection == null) || (info.Size == scheduleProfile.DefaultCategory.Size)) selection = item;
            }
            cbxLayoutCategory.SelectedItem = selection;
        }

        /// <summary>
        /// Set just before a programmatic revert of the combo box, so the SelectionChanged that the
        /// revert raises is skipped once instead of prompting again.
        /// </summary>
        bool m_IgnoreCbxLayoutCategoryNextSelectionChanged = false;
        #endregion
        /// <summary>
        /// Applying a new category discards current editing, so a non-empty program needs OK first;
        /// on any other answer the previous category is reselected and the method returns. After
        /// confirmation both editors are cleared and given the new category, which is stored before
        /// the control is enabled.
        /// </summary>
        private void cbxLayoutCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(m_IgnoreCbxLayoutCategoryNextSelectionChanged)
            {
                m_IgnoreCbxLayoutCategoryNextSelectionChanged = false;
                return;
            }

            if (cbxLayoutCategory.SelectedItem == null) return;

            ComboBoxItem item = cbxLayoutCategory.SelectedItem as ComboBoxItem;
            LayoutSizeInfo info = item.Tag as LayoutSizeInfo;

            // Nothing to do when the chosen category is the one already applied.
            if (info == SelectedCategoryInfo) return;

            if (!this.IsEmpty())
            {
                System.Windows.MessageBoxResult result
                  = ZennoLix.Panda.Controls.MessageBox.Show(Application.Current.FindResource("Text.ClearScheduleWarning") as string,
                  System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Warning);
                if (result != System.Windows.MessageBoxResult.OK)
                {
                    m_IgnoreCbxLayoutCategoryNextSelectionChanged = true;
                    _update_layout_category(SelectedCategoryInfo.Size, SelectedCategoryInfo.ScreenRotation);
                    return;
                }
            }

            Clear();

            mLooping.UpdateLayoutCategory(info);
            mSchedule.UpdateLayoutCategory(info);
            SelectedCategoryInfo = info;
            IsEnabled = true;
        }
        #endregion
    }

    /// <summary>
    /// Event data for TaskFileLoaded: Model carries the player profile string, and ScheduleType
    /// carries the '_shceduleMode' text in lower case.
    /// </summary>
    public class ProgramScheduleEventArgs : EventArgs
    {
        public string Model = string.Empty;
        public string ScheduleType = string.Empty;
        public ProgramScheduleEventArgs(string model, string scheduleType)
        {
            Model = model;
            ScheduleType = scheduleType;
        }
    } 
}
