/*
 * Draws and edits a weekly schedule as a grid of seven day columns by twenty-four hour rows. Each
 * time slot of the held Schedule appears as a coloured UI_TimeSlot on a transparent canvas laid
 * over the grid. Dragging on empty canvas draws a rubber-band rectangle that becomes a new slot on
 * release, and dragging a slot moves it in snapped steps and writes the new times and weekdays
 * back into it. All pixel and time conversions use cellWidth and cellHeight, which the size
 * handler recomputes before redrawing. Shared flags coordinate the slot and canvas handlers,
 * because slot mouse and drop events bubble up to the canvas afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ZennoLix.Panda.Task;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace FenraRia.UI.ProgramSchedule
{
    #region C_Schedule
    public partial class C_Schedule : UserControl
    {
        /// <summary>
        /// True between a left press on empty canvas and its release; only then does the release
        /// turn the dragged rectangle into a slot.
        /// </summary>
        private bool _createFlag;
        /// <summary>
        /// The selected data slot, matched by reference against each UI_TimeSlot.slot to find and
        /// border its rectangle; null means nothing is selected.
        /// </summary>
        private TimeSlot SelectedTimeSlot = null;
        /// <summary>
        /// Owning control; its preview is ended whenever the selection changes.
        /// </summary>
        private C_ProgramSchedule mParentControl;

        #region member variable

        #region Layout component
        /// <summary>
        /// Transparent canvas laid over the inner grid cells of _timePanel; every slot rectangle
        /// and the rubber band are its children, with x measured from Sunday's left edge and y from
        /// midnight.
        /// </summary>
        private Canvas _WeeklyCanvas = new Canvas();
        /// <summary>
        /// Pixel size of one day column and one hour row; these defaults hold until the size
        /// handler replaces them, and every conversion and snap step derives from them.
        /// </summary>
        private double cellWidth = 50;
        private double cellHeight = 30;
        private Point _start = new Point();
        private Point _end = new Point();
        private int TableItemNormalFontSize = 12;
        private SolidColorBrush GridBackground1 = new SolidColorBrush(Colors.LightSteelBlue);
        private SolidColorBrush GridBackground2 = new SolidColorBrush(Colors.Lavender);
        private List<UI_TimeSlot> UITimeSlotList = new List<UI_TimeSlot>();
        /// <summary>
        /// Half-transparent rubber-band rectangle; DrawWeeklyView clears it from the canvas, so the
        /// press handler re-adds it when missing.
        /// </summary>
        private Rectangle pseudoDisplaySlot = new Rectangle();
        private List<string> TimelineList = new List<string>();
        /// <summary>
        /// Weekday codes in column order, so a code's index is its canvas column; drawing, moving
        /// and position lookups all rely on this SUN-first order.
        /// </summary>
        private List<string> weekdaysList = new List<string>();
        /// <summary>
        /// Point (-1,-1) compared against _start before the rubber band is shown.
        /// </summary>
        private Point _error = new Point(-1, -1);
        /// <summary>
        /// Anchor for a slot move: the last pointer Y at which the slot was snapped, and an X at
        /// the slot's column midpoint; MoveDrawingTimeSlot measures travel from it, and releases
        /// reset it to (0,0).
        /// </summary>
        private Point _central = new Point();
        #endregion

        #region Schedule
        /// <summary>
        /// LoadSchedule replaces this instance rather than copying into it.
        /// </summary>
        private Schedule mSchedule = new Schedule();
        /// <summary>
        /// Canvas menu offering a full-week slot or a screen-off slot; the add button opens it too.
        /// </summary>
        private ZennoLix.Panda.Controls.ContextMenu Cm_AddTimeslot = new ZennoLix.Panda.Controls.ContextMenu();
        /// <summary>
        /// Set when a drag enters or drops on a slot rectangle, so the canvas Drop handler, which
        /// receives the same bubbled drop next, skips it instead of loading the template a second
        /// time.
        /// </summary>
        private bool isDropOnTimeslot = false;
        /// <summary>
        /// True while a slot rectangle holds the left button; it stops the canvas from starting a
        /// rubber band and switches mouse move into slot-moving mode.
        /// </summary>
        private bool isWorkingOnTimeslot = false;
        /// <summary>
        /// Screen size and rotation applied to new and loaded slots and handed to each drawn
        /// rectangle.
        /// </summary>
        private LayoutSizeInfo SelectedCategoryInfo = new LayoutSizeInfo();
        /// <summary>
        /// Keeps Canvas_MouseMove from starting another move while one is still being applied.
        /// </summary>
        private bool movingLock = false;
        /// <summary>
        /// Set after the edit dialog runs; the next canvas press consumes it instead of starting a
        /// rubber band, and a slot press while it is set selects without re-anchoring _central.
        /// </summary>
        private bool FlagDoubleClick = false;
        #endregion

        #region Device
        /// <summary>
        /// Device model passed to the edit dialog; UpdateSelecetdModel replaces it.
        /// </summary>
        private ZennoLix.Panda.DeviceType SelectedModel = ZennoLix.Panda.DeviceType.BritedexFHD;
        #endregion
        #endregion

        public C_Schedule(C_ProgramSchedule mParent)
        {
            // A failure while building the UI is shown in a message box rather than thrown,
            // leaving the control partly set up.
            try
            {
                InitializeComponent();
                mParentControl = mParent;
                InitUI();
            }
            catch (System.Exception es)
            {
                MessageBox.Show("C_Schedule Initialize failed" + "\n" + es.Message);
            }
        }

        public Schedule CurrentSchedule
        {
            get { return mSchedule; }
        }

        #region Init UI
        private void InitUI()
        {
            // The index in this list equals the canvas column, SUN being column 0.
            weekdaysList.Add("SUN");
            weekdaysList.Add("MON");
            weekdaysList.Add("TUE");
            weekdaysList.Add("WED");
            weekdaysList.Add("THU");
            weekdaysList.Add("FRI");
            weekdaysList.Add("SAT");

            //define_time_scale
            TimelineList.Add("");
            // Hour labels 00:00 through 24:00 follow the empty header label; init_week_view drops
            // the final "24:00", so the rows are the header plus 00:00 through 23:00.
            TimelineList.Add("00:00");
            TimelineList.Add("01:00");
            TimelineList.Add("02:00");
            TimelineList.Add("03:00");
            TimelineList.Add("04:00");
            TimelineList.Add("05:00");
            TimelineList.Add("06:00");
            TimelineList.Add("07:00");
            TimelineList.Add("08:00");
            TimelineList.Add("09:00");
            TimelineList.Add("10:00");
            TimelineList.Add("11:00");
            TimelineList.Add("12:00");
            TimelineList.Add("13:00");
            TimelineList.Add("14:00");
            TimelineList.Add("15:00");
            TimelineList.Add("16:00");
            TimelineList.Add("17:00");
            TimelineList.Add("18:00");
            TimelineList.Add("19:00");
            TimelineList.Add("20:00");
            TimelineList.Add("21:00");
            TimelineList.Add("22:00");
            TimelineList.Add("23:00");
            TimelineList.Add("24:00");

            // The weekday and time lists above must be filled before the grid is built from them.
            init_week_view(_timePanel);

            pseudoDisplaySlot.Fill = new SolidColorBrush(Colors.YellowGreen);
            pseudoDisplaySlot.Opacity = 0.5;
            // Stays hidden until a rubber-band drag actually moves.
            pseudoDisplaySlot.Visibility = Visibility.Hidden;
            //new a contextmenu to add timeslot
            Cm_AddTimeslot.AddVisibility = ZennoLix.Panda.Controls.ControlVisibility.Visible;
            Cm_AddTimeslot.AddHeader = Application.Current.FindResource("Button.Add") as string;
            Cm_AddTimeslot.AddClick += new RoutedEventHandler(CreateTimeslot);
            Cm_AddTimeslot.ScreenOffVisibility = ZennoLix.Panda.Controls.ControlVisibility.Visible;
            Cm_AddTimeslot.ScreenOffHeader = Application.Current.FindResource("Button.ScreenOff") as string;
            Cm_AddTimeslot.ScreenOffClick += new RoutedEventHandler(CreateVideoOffSlot);
        }

        public void Clear()
        {
            // Disables the toolbar, drops selection and move mode, empties the schedule and
            // redraws an empty canvas.
            DisableScheduleControlBtn();
            SelectedTimeSlot = null;
            isWorkingOnTimeslot = false;
            mSchedule.Reset();
            DrawWeeklyView();
        }

        public bool IsEmpty()
        {
            // Counts drawn rectangles, not schedule slots, so "looping" slots that are never drawn
            // do not make the view non-empty.
            if (UITimeSlotList.Count == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// One cell per column name and row name: row 0 shows the column headers, column 0 the row
        /// labels, and every other cell is told its hour and weekday. Rows alternate the two
        /// backgrounds by parity, so header row 0 takes background1. With 8 column names and 25 row
        /// names this adds 200 cells.
        /// </summary>
        private void Data2Grid(Grid grid, string[] col_names, string[] row_names, SolidColorBrush background1, SolidColorBrush background2)
        {
            int counter = 0;
            int cols = col_names.Length;
            int rows = row_names.Length;
            for (; counter < cols; counter++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            for (counter = 0; counter < rows; counter++)
            {
                grid.RowDefinitions.Add(new RowDefinition());
            }

            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    DrawingTimeTableCell m = new DrawingTimeTableCell();
                    if ((r % 2) == 0)
                        m.Background = background1;
                    else
                        m.Background = background2;

                    if (r == 0)
                    {
                        // The top-left corner cell lands here and shows col_names[0].
                        m.Content = col_names[c];
                        m.VerticalAlignment = VerticalAlignment.Center;
                    }
                    else if (c == 0)
                    {
                        m.Content = row_names[r];
                        m.VerticalAlignment = VerticalAlignment.Center;
                    }
                    else
                    {
                        m.Content = "";
                        // Inner cells keep the hour label of their row and the localised weekday
                        // header of their column.
                        m.SetHour(row_names[r]);
                        m.SetWeekday(col_names[c]);
                    }
                    m.FontSize = TableItemNormalFontSize;
                    m.Margin = new Thickness(1);
                    Grid.SetColumn(m, c);
                    Grid.SetRow(m, r);
                    grid.Children.Add(m);
                }
            }
        }

        /// <summary>
        /// Builds the 8 by 25 label grid and lays _WeeklyCanvas over its inner cells, so canvas
        /// point (0,0) is Sunday at 00:00; the handlers wired here drive all slot creation, moving
        /// and dropping.
        /// </summary>
        private void init_week_view(Grid WeekViewGrid)
        {
            int counter;

            List<string> row_names = new List<string>();
            List<string> col_names = new List<string>();
            // Stops before "24:00", which marks the bottom edge rather than a row; the 25 names
            // include the empty header label.
            for (counter = 0; counter < (TimelineList.Count) - 1; counter++)
            {
                row_names.Add(TimelineList[counter]);
            }

            // Corner label first, then localised day headers in the same SUN-to-SAT order as
            // weekdaysList.
            col_names.Add("-");
            col_names.Add(Application.Current.FindResource("Header.Sun") as string);
            col_names.Add(Application.Current.FindResource("Header.Mon") as string);
            col_names.Add(Application.Current.FindResource("Header.Tue") as string);
            col_names.Add(Application.Current.FindResource("Header.Wed") as string);
            col_names.Add(Application.Current.FindResource("Header.Thu") as string);
            col_names.Add(Application.Current.FindResource("Header.Fri") as string);
            col_names.Add(Application.Current.FindResource("Header.Sat") as string);

            Data2Grid(WeekViewGrid, col_names.ToArray(), row_names.ToArray(), GridBackground1, GridBackground2);

            _WeeklyCanvas.Background = new SolidColorBrush(Colors.Transparent);
            _WeeklyCanvas.MouseLeftButtonDown += Canvas_MouseLeftButtonDown;
            _WeeklyCanvas.MouseLeftButtonUp += Canvas_MouseLeftButtonUp;
            _WeeklyCanvas.MouseMove += Canvas_MouseMove;
            _WeeklyCanvas.Drop += _WeeklyCanvas_Drop;
            _WeeklyCanvas.DragEnter += _WeeklyCanvas_DragEnter;
            _WeeklyCanvas.MouseLeave += new MouseEventHandler(_WeeklyCanvas_MouseLeave);

            // Right-clicking empty canvas opens the add menu; slot rectangles carry their own
            // menu.
            _WeeklyCanvas.ContextMenu = Cm_AddTimeslot;
            Grid.SetColumn(_WeeklyCanvas, 1);
            // Covers the 7 day columns and 24 hour rows after the label column and header row.
            Grid.SetColumnSpan(_WeeklyCanvas, (col_names.Count) - 1);
            Grid.SetRow(_WeeklyCanvas, 1);
            Grid.SetRowSpan(_WeeklyCanvas, (row_names.Count) - 1);
            WeekViewGrid.Children.Add(_WeeklyCanvas);
        }

        void _WeeklyCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the canvas re-enables dropping and ends any press as if the button were
            // released, so a rubber band in progress becomes a slot at the pointer's current
            // position.
            _WeeklyCanvas.AllowDrop = true;
            // The null arguments are why the release handler reads the pointer from Mouse instead
            // of its event arguments.
            Canvas_MouseLeftButtonUp(null, null);     //Mouse up
        }

        public void LoadSchedule(Schedule newSchedule)
        {
            // Keeps the current size category.
            LoadSchedule(SelectedCategoryInfo, newSchedule);
        }

        public void LoadSchedule(LayoutSizeInfo info, Schedule newSchedule)
        {
            // The category is stored before redrawing because every drawn rectangle reads it.
            mSchedule = newSchedule;
            UpdateLayoutCategory(info);
            DrawWeeklyView();
        }

        #endregion

        #region Canvas event
        private void _WeeklyCanvas_Drop(object sender, DragEventArgs e)
        {
            // A drop on a slot rectangle bubbles here after UI_ts_Drop has handled it; clearing
            // the flag lets the next canvas drop through.
            if (isDropOnTimeslot == true)
            {
                //bypass draging action
                isDropOnTimeslot = false;
                return;
            }

            string[] formats = e.Data.GetFormats();
            List<MediaItem> mediaitems = new List<MediaItem>();
            // Only the first data format is examined, and only a template item is acted on.
            switch (formats[0])
            {
                case "FenraRia.UI.C_ScheduleTemplateItem":
                    {
                        C_ScheduleTemplateItem template;
                        template = e.Data.GetData(typeof(C_ScheduleTemplateItem)) as C_ScheduleTemplateItem;
                        LoadTemplateWeeklySchedule(template);
                    } break;
            }
        }

        private void LoadTemplateWeeklySchedule(C_ScheduleTemplateItem template)
        {
            // Asks before replacing only when something is drawn; anything but OK keeps the
            // current schedule.
            if (UITimeSlotList.Count != 0)
            {
                MessageBoxResult result = ZennoLix.Panda.Controls.MessageBox.Show("Replace current schedule?", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                if (result != MessageBoxResult.OK)
                    return;
            }

            Schedule schedule = new Schedule();
            // Loading into a fresh Schedule means a failed load leaves the current one untouched.
            if (schedule.LoadFile(template.Src.LocalPath) == false)
            {
                ZennoLix.Panda.Controls.MessageBox.Show("oops", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Every template slot is forced to the current screen size and rotation so it fits the
            // category being edited.
            foreach (var item in schedule.TimeslotPool.TimeslotList)
            {
                item.Layout.Size = SelectedCategoryInfo.Size;
                item.Layout.ScreenRotation = SelectedCategoryInfo.ScreenRotation;
            }

            //Reset.
            SelectedTimeSlot = null;
            DisableScheduleControlBtn();
            // Selection is cleared first because the old slot object is not part of the loaded
            // schedule.
            LoadSchedule(schedule);
        }

        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press right after the edit dialog only clears the double-click and move flags;
            // otherwise a press not already claimed by a slot rectangle, whose handler runs first
            // as the event bubbles, begins a rubber band at the pointer.
            if (FlagDoubleClick == false)
            {
                if (isWorkingOnTimeslot == false)
                {
                    _createFlag = true;
                    _start = e.GetPosition(_WeeklyCanvas);
                    // DrawWeeklyView removes all canvas children, so the rubber-band rectangle may
                    // need adding again.
                    if (_WeeklyCanvas.Children.Contains(pseudoDisplaySlot) == false)
                        _WeeklyCanvas.Children.Add(pseudoDisplaySlot);
                }
            }
            else
            {
                FlagDoubleClick = false;
                isWorkingOnTimeslot = false;
            }
        }


        private void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Hidden on every release, including the call made from MouseLeave.
            pseudoDisplaySlot.Visibility = Visibility.Hidden;
            // A slot is created only if this press started on empty canvas and no slot move is
            // active.
            if (_createFlag && isWorkingOnTimeslot == false)
            {
                _end = Mouse.GetPosition(_WeeklyCanvas);
                CreateTimeslot(_start, _end);
                _createFlag = false;
            }

            // Ends any slot move and clears the anchor.
            _central = new Point(0, 0);
            isWorkingOnTimeslot = false;
        }

        //Redraw the weekly view; already assume the _WeeklyCanvas is init.
        public void DrawWeeklyView()
        {
            // Removes every child, the rubber band included, and rebuilds one rectangle per slot
            // in pool order, so later slots draw above earlier ones.
            _WeeklyCanvas.Children.Clear();
            UITimeSlotList.Clear();

            foreach (TimeSlot ts in mSchedule.TimeslotPool.TimeslotList)
            {
                // Slots whose "name" meta value is "looping" stay in the schedule but are never
                // drawn, so they cannot be selected or moved here.
                if (ts.GetMetaValue("name") == "looping")
                {
                    continue;
                }
                Draw_UI_TimeSlot(ts);
            }
            _WeeklyCanvas.UpdateLayout();
        }

        private UI_TimeSlot Draw_UI_TimeSlot(TimeSlot ts)
        {
            // Places the rectangle from the slot's weekday indexes and times, registers it, and
            // borders it when it is the selected slot.
            UI_TimeSlot rectangle = new UI_TimeSlot(ts, SelectedCategoryInfo);

            // The "_BgColor" meta value becomes bytes read as alpha, red, green and blue.
            byte[] ARGB = CommonAPI.GetArgb(rectangle.slot.GetMetaValue("_BgColor"));
            rectangle.Background = new SolidColorBrush(Color.FromArgb(ARGB[0], ARGB[1], ARGB[2], ARGB[3]));
            rectangle.Opacity = 0.7;
            rectangle.BorderThickness = new Thickness(1);
            rectangle.VerticalAlignment = VerticalAlignment.Stretch;
            // Width covers every day from begin to end inclusive: MON-WED gives |1-3|+1 = 3
            // columns, 150 px at cellWidth 50.
            rectangle.Width = (Math.Abs(weekdaysList.IndexOf(ts.BeginWeekday) - weekdaysList.IndexOf(ts.EndWeekday)) + 1) * cellWidth;
            // Height is the distance between start and end: 09:00 to 17:30 at cellHeight 30 gives
            // |270-525| = 255 px.
            rectangle.Height = Math.Abs(GetPositionByTime(ts.StartTime) - GetPositionByTime(ts.EndTime));
            Canvas.SetLeft(rectangle, weekdaysList.IndexOf(ts.BeginWeekday) * cellWidth);
            Canvas.SetTop(rectangle, GetPositionByTime(ts.StartTime));
            // WPF Canvas ignores Right and Bottom when Left and Top are set, so these values store
            // the absolute right and bottom edges that MoveDrawingTimeSlot reads back with
            // GetRight and GetBottom.
            Canvas.SetRight(rectangle, ((weekdaysList.IndexOf(ts.EndWeekday)) + 1) * cellWidth);
            Canvas.SetBottom(rectangle, GetPositionByTime(ts.EndTime));
            _WeeklyCanvas.Children.Add(rectangle);
            UITimeSlotList.Add(rectangle);

            // A redraw keeps the same slot objects in the pool, so the selected slot's new
            // rectangle is bordered again.
            if (SelectedTimeSlot != null && SelectedTimeSlot == rectangle.slot)
            {
                rectangle.EnBorder();
            }
            Init_UI_TimeSlot_Eventhandling(rectangle);
            return rectangle;
        }

        private void Init_UI_TimeSlot_Eventhandling(UI_TimeSlot UI_ts)
        {
            // Each rectangle gets its own Edit/Remove menu; both act on SelectedTimeSlot, which
            // the right-press handler sets before the menu opens.
            ZennoLix.Panda.Controls.ContextMenu DtsContextMenu = new ZennoLix.Panda.Controls.ContextMenu();
            DtsContextMenu.OptionVisibility = ZennoLix.Panda.Controls.ControlVisibility.Visible;
            DtsContextMenu.OptionClick += new RoutedEventHandler(btn_Edit_Timeslot_Click);
            DtsContextMenu.OptionHeader = Application.Current.FindResource("Button.Edit") as string;
            DtsContextMenu.RemoveVisibility = ZennoLix.Panda.Controls.ControlVisibility.Visible;
            DtsContextMenu.RemoveClick += new RoutedEventHandler(btn_del_Timeslot_Click);
            DtsContextMenu.RemoveHeader = Application.Current.FindResource("Button.Remove") as string;

            UI_ts.ContextMenu = DtsContextMenu;
            UI_ts.MouseLeftButtonDown += UI_TimeslotMouseLeftButtonDown;
            UI_ts.MouseLeftButtonUp += UI_TimeSlotMouseLeftButtonUp;
            UI_ts.MouseRightButtonDown += UI_timslotMouseRightButtonDown;

            // A double-click edits the selected slot, which the left-press handler has just set.
            UI_ts.MouseDoubleClick += new MouseButtonEventHandler(btn_Edit_Timeslot_Click);
            UI_ts.MouseLeave += UI_ts_MouseLeave;
            UI_ts.Drop += new DragEventHandler(UI_ts_Drop);
            UI_ts.DragEnter += new DragEventHandler(UI_TimeSlotDragEnter);
            UI_ts.DragLeave += new DragEventHandler(UI_ts_DragLeave);
        }

        void UI_ts_DragLeave(object sender, DragEventArgs e)
        {
            // Clears the flag so a drop landing on empty canvas after leaving a slot is handled by
            // the canvas.
            isDropOnTimeslot = false;
        }

        private void UI_timslotMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Right press selects the slot so the menu's Edit and Remove act on it.
            UI_TimeSlot uiTs = (UI_TimeSlot)sender;
            Select_UI_Timeslot(uiTs);
        }

        void UI_ts_MouseLeave(object sender, MouseEventArgs e)
        {
            UI_TimeSlot ts = (UI_TimeSlot)sender;
            // Re-enables dropping that UI_TimeSlotDragEnter may have switched off.
            ts.AllowDrop = true;
        }

        private void UI_TimeSlotDragEnter(object sender, DragEventArgs e)
        {
            // Marks the drag as over a slot for the canvas Drop handler; media items and shell
            // file lists are refused on slots by switching off AllowDrop, while other formats stay
            // droppable.
            isDropOnTimeslot = true;
            string[] formats = e.Data.GetFormats();
            List<MediaItem> mediaitems = new List<MediaItem>();
            var ts = ((UI_TimeSlot)sender).slot;

            switch (formats[0])
            {
                case "FenraRia.MediaItem":
                case "Shell IDList Array":
                    {
                        ((UI_TimeSlot)sender).AllowDrop = false;
                    } break;
                default:
                    return;
            }
        }

        void UI_ts_Drop(object sender, DragEventArgs e)
        {
            // Same template handling as the canvas; the flag makes the bubbled canvas Drop skip
            // this drop.
            isDropOnTimeslot = true;
            string[] formats = e.Data.GetFormats();
            List<MediaItem> mediaitems = new List<MediaItem>();
            var ts = ((UI_TimeSlot)sender).slot;

            switch (formats[0])
            {
                case "FenraRia.UI.C_ScheduleTemplateItem":
                    {
                        C_ScheduleTemplateItem template;
                        template = e.Data.GetData(typeof(C_ScheduleTemplateItem)) as C_ScheduleTemplateItem;
                        LoadTemplateWeeklySchedule(template);
                    } break;
                default:
                    return;
            }
        }

        private void UI_TimeslotMouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            UI_TimeSlot Selected_UI_Timeslot = sender as UI_TimeSlot;
            if (Selected_UI_Timeslot == null)
                return;

            // A rectangle no longer in the drawn list is ignored.
            if (!UITimeSlotList.Contains(Selected_UI_Timeslot))
                return;

            // Selecting can replace the pressed rectangle with a freshly drawn one on top, so the
            // code below works from SelectedTimeSlot, not the sender.
            Select_UI_Timeslot(Selected_UI_Timeslot);

            if (!FlagDoubleClick)
            {
                // Y anchors at the pointer and X at the midpoint of the slot's columns: SUN-TUE (0
                // to 2) at cellWidth 50 gives 3*50/2 + 0 = 75.
                _central = e.GetPosition(_WeeklyCanvas);
                int start_day = weekdaysList.IndexOf(SelectedTimeSlot.BeginWeekday);
                int end_day = weekdaysList.IndexOf(SelectedTimeSlot.EndWeekday);
                _central.X = ((end_day - start_day + 1) * cellWidth) / 2 + (start_day * cellWidth);
                // Move mode also keeps the canvas press handler from starting a rubber band as
                // this event bubbles on.
                isWorkingOnTimeslot = true;
            }
            else
            {
                isWorkingOnTimeslot = true;
            }
        }

        private void Select_UI_Timeslot(UI_TimeSlot Selected_UI_Timeslot)
        {
            // Only a change of selection does anything: it enables the toolbar, ends the parent
            // preview, unborders the previous rectangle, moves the slot to the end of the pool,
            // then draws a new rectangle for it (added last, so on top) and removes the pressed
            // one.
            if (SelectedTimeSlot != Selected_UI_Timeslot.slot)
            {
                EnableScheduleControlBtn();
                mParentControl.mPreview.EndPreview();

                if (SelectedTimeSlot == null)
                {
                    SelectedTimeSlot = Selected_UI_Timeslot.slot;
                }
                else
                {
                    UI_TimeSlot Pre_Selected_UI_Timeslot = Get_UI_TimeSlot(SelectedTimeSlot);
                    if (Pre_Selected_UI_Timeslot != null)
                    {
                        Pre_Selected_UI_Timeslot.DisBorder();
                    }
                    SelectedTimeSlot = Selected_UI_Timeslot.slot;
                }
                mSchedule.TimeslotPool.MoveTimeslotToTop(SelectedTimeSlot);
                //we should redraw UI at top, or the newer UI will be overlapped to the SelectedTimeSlot
                UI_TimeSlot Draw_new_selected_timeslot = Draw_UI_TimeSlot(SelectedTimeSlot);
                // The pressed rectangle leaves the canvas and list; the newly drawn rectangle
                // stands in for it from here on.
                _WeeklyCanvas.Children.Remove(Selected_UI_Timeslot);
                UITimeSlotList.Remove(Selected_UI_Timeslot);
                Draw_new_selected_timeslot.EnBorder();
                _WeeklyCanvas.UpdateLayout();
                SelectedTimeSlot = Draw_new_selected_timeslot.slot;
            }
        }

        private void btn_Edit_Timeslot_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedTimeSlot == null)
                return;
            // The redraw below runs whether or not the dialog was confirmed.
            EditTimeSlot(SelectedTimeSlot);
            // Makes the next canvas press get consumed instead of starting a rubber band.
            FlagDoubleClick = true;
            DrawWeeklyView();
        }

        /// <summary>
        /// Context-menu Add: a SUN-SAT slot from 00:00 to 24:00 with a random colour and the
        /// default layout, then the edit dialog; the slot is removed again if no layout template
        /// exists or the dialog is not confirmed.
        /// </summary>
        private void CreateTimeslot(object sender, RoutedEventArgs e)
        {
            string startTime = "00:00";
            string endTime = "24:00";

            TimeSlot NewTimeslot = mSchedule.TimeslotPool.NewTimeslot(startTime, endTime, "SUN-SAT");
            NewTimeslot.SetMetaValue("_BgColor", RandomColor());

            if (!SetDefaultLayout(NewTimeslot))
            {
                mSchedule.TimeslotPool.RemoveTimeslot(NewTimeslot.UUID);
                return;
            }

            if (!EditTimeSlot(NewTimeslot))
            {
                mSchedule.TimeslotPool.RemoveTimeslot(NewTimeslot.UUID);
                return;
            }

            DrawWeeklyView();
        }

        private TimeSlot CreateTimeslot(Point startPoint, Point endPoint)
        {
            // Y values snap to half-hour steps: at cellHeight 30 the step is 15, so y=100 becomes
            // 105 (03:30) and y=230 becomes 225 (07:30); when both snap to the same value no slot
            // is made and null is returned.
            double min_step = cellHeight / 2;
            startPoint.Y = Math.Round(startPoint.Y / min_step) * min_step;
            endPoint.Y = Math.Round(endPoint.Y / min_step) * min_step;
            if (startPoint.Y == endPoint.Y) return null;

            TimeSlot ts = mSchedule.TimeslotPool.NewTimeslot();
            // The slot already sits in the pool, so it is removed again if no layout template
            // exists.
            if (!SetDefaultLayout(ts))
            {
                mSchedule.TimeslotPool.RemoveTimeslot(ts.UUID);
                return null;
            }

            // Start and end are the upper and lower snapped edges, whatever direction the drag
            // went.
            ts.StartTime = GetTimeByPosition(Math.Min(startPoint.Y, endPoint.Y));
            ts.EndTime = GetTimeByPosition(Math.Max(startPoint.Y, endPoint.Y));
            // Weekdays come from the columns of the left and right drag edges, clamped to
            // SUN..SAT: x from 60 to 170 at cellWidth 50 gives "MON-WED".
            ts.ParseWeekday(GetDateByPosition(Math.Min(startPoint.X, endPoint.X)) + "-" + GetDateByPosition(Math.Max(startPoint.X, endPoint.X)));

            ts.SetMetaValue("_BgColor", RandomColor());
            // No edit dialog here; the slot is drawn straight away.
            DrawWeeklyView();
            return ts;
        }

        private void CreateVideoOffSlot(object sender, RoutedEventArgs e)
        {
            // Context-menu Screen Off: one child whose playlist holds a single VideOff internal
            // item, drawn black; it gets the category size but no rotation or default layout, and
            // is removed unless the dialog is confirmed.
            TimeSlot NewTimeslot = mSchedule.TimeslotPool.NewTimeslot();
            System.Drawing.Size size = SelectedCategoryInfo.Size;
            NewTimeslot.Layout.Size = size;

            TimeslotChild child = NewTimeslot.NewChild();
            InternalPlayitem p = new InternalPlayitem(child.Playlist);
            p.InternalPlayitemType = InternalPlayitemType.VideOff;
            child.Playlist.AddPlayitem(p);

            //black background
            NewTimeslot.SetMetaValue("_BgColor", "#FF000000");

            if (EditTimeSlot(NewTimeslot))
                DrawWeeklyView();
            else
                mSchedule.TimeslotPool.RemoveTimeslot(NewTimeslot.UUID);
        }

        void UI_TimeSlotMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing on a slot ends move mode; the canvas also receives the bubbled release.
            _central = new Point(0, 0);
            isWorkingOnTimeslot = false;
        }

        public void EnableScheduleControlBtn()
        {
            // The edit and remove buttons are enabled only while a slot is selected.
            m_EditorToolbar.RemoveButtonVisibility = ZennoLix.Panda.Controls.ControlVisibility.Visible;
            m_EditorToolbar.OptionButtonVisibility = ZennoLix.Panda.Controls.ControlVisibility.Visible;
        }

        public void DisableScheduleControlBtn()
        {
            m_EditorToolbar.RemoveButtonVisibility = ZennoLix.Panda.Controls.ControlVisibility.Disabled;
            m_EditorToolbar.OptionButtonVisibility = ZennoLix.Panda.Controls.ControlVisibility.Disabled;
        }

        private UI_TimeSlot Get_UI_TimeSlot(TimeSlot ts)
        {
            // Linear search by slot reference; null when the slot is not drawn, as with a
            // "looping" slot.
            foreach (UI_TimeSlot UI_timeslot in UITimeSlotList)
            {
                if (UI_timeslot.slot == ts)
                    return UI_timeslot;
            }
            return null;
        }

        private double GetPositionByTime(TimeSpan time)
        {
            // 13:30 is 810 minutes, 13.5 hours, 405 px at cellHeight 30.
            double h = time.TotalMinutes / 60.0;
            return h * cellHeight;
        }

        private TimeSpan GetTimeByPosition(double _p)
        {
            // Negative positions clamp to midnight; there is no upper clamp, so 720 px at
            // cellHeight 30 gives 1440 minutes, a TimeSpan of 24 hours.
            double p = Math.Max(_p, 0);

            int total = (int)Math.Round(p * 60 / cellHeight);
            int h = total / 60;
            // Minutes are rounded to the nearest whole minute; with cellHeight 30, 405 gives 13:30
            // and 404 gives 13:28.
            int m = total % 60;
            return new TimeSpan(h, m, 0);
        }

        private string GetDateByPosition(double _p)
        {
            // Column of x, clamped to SUN for negative x and to SAT past the last column: 175 at
            // cellWidth 50 is column 3, WED.
            int idx = (int)(Math.Floor(_p / cellWidth));

            if (idx < 0)
                return weekdaysList[0];

            idx = Math.Min(idx, weekdaysList.Count - 1);
            return weekdaysList[idx];
        }

        private TimeSpan GetDuration(TimeSlot ts)
        {
            return ts.EndTime - ts.StartTime;
        }

        private int GetMinutes(string time)
        {
            // "13:30" gives 13*60 + 30 = 810; both parts around the colon must be numeric or
            // Convert.ToInt32 throws.
            int tmp = Convert.ToInt32(time.Split(':')[0]) * 60;
            return tmp + Convert.ToInt32(time.Split(':')[1]);
        }

        private string TimeSpan2String(TimeSpan time)
        {
            return time.ToString();
        }

        /// <summary>
        /// Moves a rectangle by the pointer's travel since _central and writes the new times and
        /// weekdays into its slot.
        /// </summary>
        private void MoveDrawingTimeSlot(UI_TimeSlot dts, Point from, Point to)
        {
            //calculate the delta time
            double deltaY = to.Y - from.Y;
            // Horizontal travel is truncated to whole columns: +120 px at cellWidth 50 moves 2
            // columns, 100 px; -40 moves none.
            double deltaX = (int)(((to.X - from.X) / cellWidth)) * cellWidth;

            //pre-change : (marginTop, marginBottom, marginLeft, marginRight)
            double _top = Canvas.GetTop(dts) + deltaY;
            double _bottom = Canvas.GetBottom(dts) + deltaY;
            double _left = Canvas.GetLeft(dts) + deltaX;
            double _right = Canvas.GetRight(dts) + deltaX;

            bool reach_bottom = false;
            double correct = 0;

            // A top above 0 shifts down to 0; otherwise a bottom past the canvas height shifts up,
            // and reach_bottom makes the snap below anchor on the bottom edge so the slot ends
            // exactly at the canvas end.
            if (_top < 0)
            {
                correct = 0 - _top;
            }
            else if (_bottom > _WeeklyCanvas.Height)
            {
                correct = _WeeklyCanvas.Height - _bottom;
                reach_bottom = true;
            }

            _top += correct;
            _bottom += correct;
            correct = 0;

            // Keeps the whole day span inside the seven columns.
            if (_left < 0)
            {
                correct = 0 - _left;
            }
            else if (_right > _WeeklyCanvas.Width)
            {
                correct = _WeeklyCanvas.Width - _right;
            }

            _left += correct;
            _right += correct;

            TimeSlot ts = dts.slot;
            // The slot's duration stays fixed; only its position changes.
            var _interval = ts.EndTime - ts.StartTime;
            double _height = _bottom - _top;
            // One twelfth of an hour row is five minutes; at cellHeight 30 that is 2.5 px.
            double min_step = cellHeight / 12;

            // Vertical moves apply only after the pointer travels at least one step from the
            // anchor, so smaller motion accumulates; a top of 262 then rounds to 262.5, a start of
            // 08:45 at cellHeight 30.
            if (Math.Abs(_central.Y - to.Y) >= min_step)
            {
                if (reach_bottom)
                {
                    _bottom = (Math.Round(_bottom / min_step)) * min_step;
                    Canvas.SetTop(dts, _bottom - _height);
                    Canvas.SetBottom(dts, _bottom);
                    ts.EndTime = GetTimeByPosition(_bottom);
                    ts.StartTime = ts.EndTime - _interval;
                }
                else
                {
                    _top = (Math.Round(_top / min_step)) * min_step;
                    Canvas.SetTop(dts, _top);
                    Canvas.SetBottom(dts, _top + _height);
                    ts.StartTime = GetTimeByPosition(_top);
                    ts.EndTime = ts.StartTime + _interval;
                }
                // Advancing the anchor makes the next call measure only new travel.
                _central.Y = to.Y;
            }

            if (deltaX != 0)
            {
                Canvas.SetLeft(dts, _left);
                Canvas.SetRight(dts, _right);
                // Subtracting 1 keeps a right edge lying on a column boundary in the last covered
                // day: left 50, right 200 at cellWidth 50 gives MON-WED.
                ts.ParseWeekday(GetDateByPosition(_left) + "-" + GetDateByPosition(_right - 1));
                _central.X = to.X;
            }

            // Refreshes the rectangle's shown info after the slot changed.
            dts.ShowInfo(SelectedCategoryInfo);
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            Point newPoint = e.GetPosition((Canvas)sender);

            // With the left button held, either moves the selected slot in move mode or stretches
            // the rubber band between _start and the pointer.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (isWorkingOnTimeslot)
                {
                    if (SelectedTimeSlot == null) return;
                    // Mouse moves that arrive while a move is still being applied are dropped.
                    if (movingLock == true) return;

                    movingLock = true;
                    if (Mouse.LeftButton == MouseButtonState.Pressed)
                    {
                        Point afterMove = e.GetPosition(_WeeklyCanvas);
                        TimeSlot backup = SelectedTimeSlot;
                        SelectedTimeSlot = backup;
                        UI_TimeSlot Selected_UI_Timeslot = Get_UI_TimeSlot(backup);
                        if (Selected_UI_Timeslot != null)
                            MoveDrawingTimeSlot(Selected_UI_Timeslot, _central, afterMove);
                    }
                    movingLock = false;
                }
                else if (_start != _error && _createFlag)
                {
                    pseudoDisplaySlot.Visibility = Visibility.Visible;
                    // The rubber band covers the box between press point and pointer in any drag
                    // direction.
                    pseudoDisplaySlot.Width = Math.Abs(_start.X - newPoint.X);
                    pseudoDisplaySlot.Height = Math.Abs(_start.Y - newPoint.Y);

                    Canvas.SetLeft(pseudoDisplaySlot, Math.Min(_start.X, newPoint.X));
                    Canvas.SetTop(pseudoDisplaySlot, Math.Min(_start.Y, newPoint.Y));

                    Canvas.SetRight(pseudoDisplaySlot, Math.Max(_start.X, newPoint.X));
                    Canvas.SetBottom(pseudoDisplaySlot, Math.Max(_start.Y, newPoint.Y));
                }
            }
        }

        /// <summary>
        /// Width is split into eight columns (label column plus seven days) after 15 px, height
        /// into 25 rows after 40 px, at least 25 px per row: 815 by 790 gives cellWidth 100 and
        /// cellHeight 30, a 700 by 720 canvas.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //assume that no panel is displayed.
            _view.Width = e.NewSize.Width;
            _view.Height = Math.Max(0, e.NewSize.Height - 40);
            cellWidth = (int)((_view.Width - 15) / 8);
            cellHeight = Math.Max((int)(_view.Height / 25), 25);
            _WeeklyCanvas.Width = 7 * cellWidth;
            _WeeklyCanvas.Height = 24 * cellHeight;
            _timePanel.Width = 8 * cellWidth;
            _timePanel.Height = 25 * cellHeight;
            DrawWeeklyView();
        }

        private string RandomColor()
        {
            // Builds "#FF" plus six hex digits, an opaque colour in the form read back from
            // "_BgColor".
            Random random = new Random();
            string chars = "0123456789ABCDEF";
            string NewColor = "#FF";
            for (int i = 0; i < 6; i++)
            {
                NewColor += chars[random.Next(15)];
            }
            return NewColor.ToUpper();
        }
        #endregion

        #region Button event
        private void btn_add_Timeslot_Click(object sender, RoutedEventArgs e)
        {
            // Opens the same menu the canvas uses, placed below the add button.
            Cm_AddTimeslot.PlacementTarget = (UIElement)sender;
            Cm_AddTimeslot.Placement = PlacementMode.Bottom;
            Cm_AddTimeslot.IsOpen = true;
        }

        private bool EditTimeSlot(TimeSlot Slot)
        {
            // Runs the modal edit dialog and returns true only when its result is true; callers
            // remove new slots on false.
            CreateTimeSlotWeekly EditWidget = new CreateTimeSlotWeekly(Slot, SelectedModel, SelectedCategoryInfo);
            EditWidget.Owner = Window1.Instance;
            EditWidget.ShowInTaskbar = false;
            EditWidget.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Screen-off slots have no content, so no reference list is built for them.
            if (!Slot.IsScreenOff)
            {
                EditWidget.SetContentCheckReference(GetContentList(Slot));
            }
            return EditWidget.ShowDialog() == true;
        }

        private Dictionary<string, string> GetContentList(TimeSlot Slot)
        {
            // Builds a file name to path map of the content used by every other slot, by removing
            // this slot from a clone so the live schedule is not touched; Dictionary.Add throws on
            // a repeated file name.
            Schedule backup = mSchedule.Clone();
            backup.TimeslotPool.RemoveTimeslot(Slot.UUID);

            Dictionary<string, string> localFilePaths = new Dictionary<string, string>();
            foreach (KeyValuePair<string, Content> pair in backup.ContentInfo.GetAllContents())
            {
                localFilePaths.Add(pair.Value.FileName, pair.Value.FilePath);
            }

            return localFilePaths;
        }

        private void DelTimeSlot()
        {
            // Does nothing with no selection; otherwise removes the slot by UUID, clears
            // selection, disables the toolbar and redraws.
            if (SelectedTimeSlot == null)
                return;

            mSchedule.TimeslotPool.RemoveTimeslot(SelectedTimeSlot.UUID);
            SelectedTimeSlot = null;
            DisableScheduleControlBtn();
            DrawWeeklyView();
        }

        private void btn_del_Timeslot_Click(object sender, RoutedEventArgs e)
        {
            DelTimeSlot();
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // The Delete key removes the selected slot, like the Remove menu item.
            if (e.Key == Key.Delete)
            {
                this.DelTimeSlot();
            }
        }
        #endregion

        public void UpdateSelecetdModel(ZennoLix.Panda.DeviceType type)
        {
            SelectedModel = type;
        }
        public void UpdateLayoutCategory(LayoutSizeInfo info)
        {
            // Takes effect at the next redraw or slot creation.
            SelectedCategoryInfo = info;
        }

        //define that how Drop function works when the mouse dragging at C_Schedule
        private void _WeeklyCanvas_DragEnter(object sender, DragEventArgs e)
        {
            // Looks only at the first format; neither branch changes the drag effects.
            string[] formats = e.Data.GetFormats();

            switch (formats[0])
            {
                case "FenraRia.MediaItem":
                    break;
                default:
                    return;
            }
        }

        private bool SetDefaultLayout(TimeSlot slot)
        {
            // Gives the slot the category size and rotation and one child per region of the first
            // layout template; with no templates it shows a message, leaves the slot unchanged and
            // returns false.
            List<Layout> templates = Utilities.LayoutTemplates.GetTemplateLayouts(SelectedCategoryInfo);
            if (templates.Count < 1)
            {
                MessageBox.Show("There is not available layouts.\n" + SelectedModel + "\n" + SelectedCategoryInfo.Size);
                return false;
            }

            var size = SelectedCategoryInfo.Size;
            slot.Layout.Size = size;
            slot.Layout.ScreenRotation = SelectedCategoryInfo.ScreenRotation;

            foreach (var region in templates[0].RegionList)
            {
                region.NewTimeslotChild(slot, size);
            }
            return true;
        }
    }
    #endregion
}
