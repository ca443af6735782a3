/*
 * A dialog that edits one weekly TimeSlot: a weekday range, a start and end time in 5-minute
 * steps, a background colour and, unless the slot is screen-off, its playlist through an embedded
 * C_Looping control. After the constructor stores its arguments, initUI fills the combo boxes and
 * hosts the playlist editor. The start and end combo boxes narrow each other's choices through
 * SelectionChanged handlers, and the Set*Flag fields stop those handlers from re-entering one
 * another. Saving checks the inputs with _get_time_params and shows a localized message on
 * failure. Otherwise it writes the times, weekday range, colour and playlist back into the slot
 * and closes with DialogResult true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FenraRia.UI.ProgramSchedule;
using ZennoLix.Panda;
using System.Collections.Generic;
using ZennoLix.Panda.Task;

namespace FenraRia.UI
{
    /// <summary>
    /// Interaction logic for CreateTimeSlotWeekly.xaml
    /// </summary>
    public partial class CreateTimeSlotWeekly : Window
    {
        /// <summary>
        /// Results of _get_time_params. btn_Save_Click turns each failure into a localized message.
        /// </summary>
        enum TimeStatus
        {
            ok,
            InvalidTime,
            InvalidOrder,
            InvalidWeekday,
            BelowMinDuration,
        };

        TimeSlot currentTimeSlot = null;       
        string DataDir = "";
        List<String> WeekdayList = new List<string>();
        List<String> HourList = new List<string>();
        List<String> MinuteList = new List<string>();
        /// <summary>
        /// Stays null for screen-off slots, because initUI creates it only for slots with a
        /// playlist.
        /// </summary>
        C_Looping mC_Looping = null;

        String selectedColor = "";
        DeviceType SelectedModel = DeviceType.BRITEDEX;
        /// <summary>
        /// Each flag is true while one handler rebuilds the other combo box's items, so the
        /// SelectionChanged events raised by that rebuild return at once.
        /// </summary>
        bool SetStartWeekdayFlag = false;
        bool SetEndWeekdayFlag = false;
        bool SetEndHourFlag = false;
        bool SetStartHourFlag = false;

        LayoutSizeInfo SelectedCategoryInfo = new LayoutSizeInfo();

        public CreateTimeSlotWeekly(TimeSlot ts, DeviceType type, LayoutSizeInfo info)
        {
            // The model and layout info are stored before initUI because initUI passes both to the
            // new C_Looping. InitializeComponent must run first so the combo boxes exist.
            this.SelectedCategoryInfo = info;
            this.SelectedModel = type;
            InitializeComponent();
            this.currentTimeSlot = ts;
            DataDir = ManagerService.Settings.DataDir;
            initUI(ts);
        }
        private void initUI(TimeSlot ts)
        {
            Init_cb_Week_n_Time(ts);

            // Screen-off slots have no playlist, so the playlist area is hidden and the window
            // shrinks to its minimum size.
            if (ts.IsScreenOff)
            {
                LoopingListView.Visibility = Visibility.Hidden;
                this.winEditTimeSlot.Title = Application.Current.FindResource("Button.ScreenOff") as string;
                this.Height = this.MinHeight;
                this.Width = this.MinWidth;
            }
            else
            {
                mC_Looping = new C_Looping();
                mC_Looping.SelectedModel = this.SelectedModel;
                // When C_Looping reports a missing file, the playlist is saved back into the slot
                // at once.
                mC_Looping.FileMissingEvent += new FileMissingEventHandler(LoopingFileLost_EventHandler);
                mC_Looping.DisableVideoOffContrl();
                mC_Looping.UpdateLayoutCategory(this.SelectedCategoryInfo);
                mC_Looping.LoadTimeslot(ts, this.SelectedCategoryInfo);
                LoopingListView.Child = mC_Looping;

                this.winEditTimeSlot.Title = Application.Current.FindResource("Button.Edit") as string;
            }
            // An empty colour is replaced with green when the slot is saved.
            selectedColor = ts.GetMetaValue("_BgColor");
        }

        public void SetLayoutSize(LayoutSizeInfo info)
        {
            this.SelectedCategoryInfo = info;
            if (!this.currentTimeSlot.IsScreenOff)
            {
                mC_Looping.UpdateLayoutCategory(info);
            }
        }

        public void SetContentCheckReference(Dictionary<string, string> ContentDictionary)
        {
            mC_Looping.SetContentCheckReference(ContentDictionary);
        }

        void LoopingFileLost_EventHandler(object sender, EventArgs e)
        {
            SavePlaylist();
        }

        private void Init_cb_Week_n_Time(TimeSlot ts)
        {
            // HourList holds 25 entries, "00" to "24". The start list uses only "00"–"23", while
            // the end list also offers "24" so a slot can run to midnight.
            for (int j = 0; j <= 24; j++)
            {
                if (j < 10)
                {
                    HourList.Add("0" + j.ToString());
                }
                else
                {
                    HourList.Add(j.ToString());
                }
            }
            for (int h = 0; h < 24; h++)
            {
                cb_startHour.Items.Add(HourList[h]);
            }
            for (int h = 0; h <= 24; h++)
            {
                cb_endHour.Items.Add(HourList[h]);
            }

            // Twelve minute entries are added, "00", "05", … "55". Stored minutes are rounded down
            // to one of these by GetMinute.
            for (int i = 0; i < 60; i += 5)
            {
                if (i < 10)
                {
                    MinuteList.Add("0" + i.ToString());
                }
                else
                {
                    MinuteList.Add(i.ToString());
                }

            }
            for (int k = 0; k < MinuteList.Count; k++)
            {
                cb_startMinute.Items.Add(MinuteList[k]);
                cb_endMinute.Items.Add(MinuteList[k]);
            }

            // Weekday names are localized through CommonAPI.GetWeekday and start with Sunday.
            // btn_Save_Click converts them back with GetInternalWeekday.
            WeekdayList.Add(CommonAPI.GetWeekday("SUN"));
            WeekdayList.Add(CommonAPI.GetWeekday("MON"));
            WeekdayList.Add(CommonAPI.GetWeekday("TUE"));
            WeekdayList.Add(CommonAPI.GetWeekday("WED"));
            WeekdayList.Add(CommonAPI.GetWeekday("THU"));
            WeekdayList.Add(CommonAPI.GetWeekday("FRI"));
            WeekdayList.Add(CommonAPI.GetWeekday("SAT"));

            for (int k = 0; k < 7; k++)
            {
                cb_startWeekday.Items.Add(WeekdayList[k]);
                cb_endWeekday.Items.Add(WeekdayList[k]);
            }
            // The start day gets index 0 first so that, when the end day is set, the end handler's
            // check for two selections passes and it narrows the start list. Setting the real
            // start day then narrows the end list.
            cb_startWeekday.SelectedIndex = 0;
            cb_endWeekday.SelectedIndex = cb_endWeekday.Items.IndexOf(CommonAPI.GetWeekday(ts.EndWeekday));
            cb_startWeekday.SelectedIndex = cb_startWeekday.Items.IndexOf(CommonAPI.GetWeekday(ts.BeginWeekday));

            // The start hour and minute are also given index 0 first so that setting the end hour
            // below triggers the end-hour handler.
            cb_startHour.SelectedIndex = 0;
            cb_startMinute.SelectedIndex = 0;

            // TimeSpan(24,0,0).ToString() gives "1.00:00:00", so Substring(0,2) would yield "1."
            // instead of "24". Midnight is therefore handled apart from other times.
            if (ts.EndTime == new System.TimeSpan(24, 00, 00))
            {
                cb_endHour.SelectedIndex = cb_endHour.Items.IndexOf("24");
                cb_endMinute.Text = "00";
            }
            else
            {
                // For other times, ToString() gives "hh:mm:ss". For example, 13:47:00 yields hour
                // "13" and minute "47", which GetMinute rounds to "45".
                cb_endHour.SelectedIndex = cb_endHour.Items.IndexOf(ts.EndTime.ToString().Substring(0, 2));
                cb_endMinute.Text = GetMinute(ts.EndTime.ToString().Substring(3, 2));
            }

            cb_startHour.SelectedIndex = cb_startHour.Items.IndexOf(ts.StartTime.ToString().Substring(0, 2));
            cb_startMinute.Text = GetMinute(ts.StartTime.ToString().Substring(3, 2));
        }

        static string GetMinute(string strMin)
        {
            // Integer division rounds down to a multiple of 5: "47" becomes 45 and returns "45",
            // while "03" becomes 0 and returns "00". Text that is not a number makes
            // Convert.ToInt32 throw.
            int i = Convert.ToInt32(strMin);
            i = i / 5 * 5;//轉換為5的整數倍
            strMin = String.Empty;
            if (i < 10)
            {
                strMin = "0" + i.ToString();
            }
            else
            {
                strMin = i.ToString();
            }
            return strMin;
        }

        TimeStatus _get_time_params(ref TimeSpan start_time, ref TimeSpan end_time)
        {
            short s_h = 0;
            short s_m = 0;
            short e_h = 0;
            short e_m = 0;

            // Reads the selected combo items, not their text, so only listed values are parsed.
            if (!short.TryParse(cb_startHour.SelectedItem.ToString(), out s_h))
            {
                return TimeStatus.InvalidTime;
            }
            if (!short.TryParse(cb_startMinute.SelectedItem.ToString(), out s_m))
            {
                return TimeStatus.InvalidTime;
            }

            if (!short.TryParse(cb_endHour.SelectedItem.ToString(), out e_h))
            {
                return TimeStatus.InvalidTime;
            }
            if (!short.TryParse(cb_endMinute.SelectedItem.ToString(), out e_m))
            {
                return TimeStatus.InvalidTime;
            }

            if (s_h > 23)
            {
                return TimeStatus.InvalidTime;
            }
            if (s_m > 60)
            {
                return TimeStatus.InvalidTime;
            }
            if (e_h > 24)
            {
                return TimeStatus.InvalidTime;
            }
            if (e_m > 60)
            {
                return TimeStatus.InvalidTime;
            }

            start_time = new TimeSpan(s_h, s_m, 0);
            // An end hour of 24 ignores the end minute and always means 24:00. For example, 24 and
            // 30 give 24:00.
            if (e_h == 24)
            {
                end_time = new TimeSpan(24, 00, 00);
            }
            else
            {
                end_time = new TimeSpan(e_h, e_m, 0);
            }

            // Start and end are compared as times of day, whatever weekday range is chosen. The
            // start must be strictly earlier than the end.
            if (start_time >= end_time)
            {
                return TimeStatus.InvalidOrder;
            }
            // A slot must last at least 10 minutes. For example, 09:00–09:05 returns
            // BelowMinDuration, while 09:00–09:10 passes.
            if ((end_time - start_time) < TimeSpan.FromMinutes(10))
            {
                return TimeStatus.BelowMinDuration;
            }
            // The weekdays are checked last, so any time error is reported first.
            if (cb_startWeekday.SelectedIndex == -1 || cb_endWeekday.SelectedIndex == -1)
            {
                return TimeStatus.InvalidWeekday;
            }

            return TimeStatus.ok;
        }

        private void btn_Save_Click(object sender, RoutedEventArgs e)
        {           
            string str = string.Empty;

            TimeSpan ts_start = TimeSpan.Zero;
            TimeSpan ts_end = TimeSpan.Zero;

            switch (_get_time_params(ref ts_start, ref ts_end))
            {
                case TimeStatus.InvalidTime:
                    str = Application.Current.FindResource("Text.Timeslot.InvalidTime") as string;
                    break;
                case TimeStatus.InvalidOrder:
                    str = Application.Current.FindResource("Text.Timeslot.InvalidTimeOrder") as string;
                    break;
                case TimeStatus.BelowMinDuration:
                    str = Application.Current.FindResource("Text.Timeslot.InvalidDuration") as string;
                    break;
                case TimeStatus.InvalidWeekday:
                    str = Application.Current.FindResource("Text.Timeslot.InvalidWeekday") as string;
                    break;

                case TimeStatus.ok:
                default:
                    break;
            }

            // An empty str means _get_time_params returned ok. Any message stops the save and
            // leaves the slot unchanged.
            if (str.Length > 0)
            {
                ZennoLix.Panda.Controls.MessageBox.Show(str,
                                MessageBoxButton.OK,
                                MessageBoxImage.Exclamation);
                return;
            }

            if (selectedColor == String.Empty)
            {
                // Colors.Green.ToString() stores the colour as an ARGB hex string.
                selectedColor = Colors.Green.ToString();
            }

            currentTimeSlot.StartTime = ts_start;
            currentTimeSlot.EndTime = ts_end;

            // The weekday range is passed to ParseWeekday as "start-end", using the internal day
            // codes.
            currentTimeSlot.ParseWeekday(
                CommonAPI.GetInternalWeekday(cb_startWeekday.SelectedItem.ToString()) + "-"
                + CommonAPI.GetInternalWeekday(cb_endWeekday.SelectedItem.ToString()));

            currentTimeSlot.SetMetaValue("_BgColor", selectedColor);
            
            if (!currentTimeSlot.IsScreenOff)
            {
                // SavePlaylist runs after the times and colour are set, and the slot it returns
                // replaces currentTimeSlot.
                SavePlaylist();
            }

            this.DialogResult = true;
            this.Close();
        }

        private void SavePlaylist()
        {
            // mC_Looping.SaveTimeslot is given the slot being edited, and its result becomes the
            // new currentTimeSlot.
            currentTimeSlot = mC_Looping.SaveTimeslot(currentTimeSlot);
        }

        #region btn click        

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        #endregion

        private void cb_startWeekday_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SetEndWeekdayFlag) return;
            if (cb_startWeekday.SelectedIndex == -1 || cb_endWeekday.SelectedIndex == -1) return;

            SetStartWeekdayFlag = true;
            // The index comes from the full WeekdayList, not from the combo box, because the combo
            // box may already hold a filtered list.
            int index = WeekdayList.IndexOf(cb_startWeekday.SelectedItem.ToString());
            string endWeekday = cb_endWeekday.SelectedItem.ToString();
            // The end list keeps only the start day and later days. For example, a start of TUE
            // leaves TUE to SAT. The previous end day is then restored by its text.
            cb_endWeekday.Items.Clear();
            for (int i = index; i < WeekdayList.Count; i++)
            {
                cb_endWeekday.Items.Add(WeekdayList[i]);
            }
            cb_endWeekday.Text = endWeekday;
            SetStartWeekdayFlag = false;
        }

        private void cb_endWeekday_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SetStartWeekdayFlag) return;
            if (cb_startWeekday.SelectedIndex == -1 || cb_endWeekday.SelectedIndex == -1) return;

            SetEndWeekdayFlag = true;
            // The start list is rebuilt with Sunday through the chosen end day, so the start day
            // cannot come after the end day.
            int index = WeekdayList.IndexOf(cb_endWeekday.SelectedItem.ToString());
            string startWeekday = cb_startWeekday.SelectedItem.ToString();
            cb_startWeekday.Items.Clear();
            for (int i = 0; i <= index; i++)
            {
                cb_startWeekday.Items.Add(WeekdayList[i]);
            }
            cb_startWeekday.Text = startWeekday;
            SetEndWeekdayFlag = false;
        }

        #region 判斷鍵盤按鈕
        private bool VerifyKey(System.Windows.Input.KeyEventArgs e)
        {
            // Returns true for digits, numpad digits, Oem1 (the semicolon/colon key on US
            // layouts), Backspace, Home, End, Insert, Delete, either Shift key and the Left and
            // Right arrows.
            if ((e.Key >= System.Windows.Input.Key.D0 && e.Key <= System.Windows.Input.Key.D9)
                || (e.Key >= System.Windows.Input.Key.NumPad0 && e.Key <= System.Windows.Input.Key.NumPad9)
                || (e.Key == System.Windows.Input.Key.Oem1) || (e.Key == System.Windows.Input.Key.Back) || (e.Key == System.Windows.Input.Key.Home)
                || (e.Key == System.Windows.Input.Key.End) || (e.Key == System.Windows.Input.Key.Insert) || (e.Key == System.Windows.Input.Key.Delete)
                || (e.Key == System.Windows.Input.Key.RightShift) || (e.Key == System.Windows.Input.Key.LeftShift)
                || (e.Key == System.Windows.Input.Key.Left) || (e.Key == System.Windows.Input.Key.Right)
                 )
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void cb_startHour_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SetEndHourFlag) return;
            if (cb_startHour.SelectedIndex == -1 || cb_endHour.SelectedIndex == -1) return;

            SetStartHourFlag = true;
            int index = HourList.IndexOf(cb_startHour.SelectedItem.ToString());
            string endHour = cb_endHour.SelectedItem.ToString();
            cb_endHour.Items.Clear();
            // The end list runs from the start hour up to "24". For example, a start of "08"
            // offers "08" to "24". The same hour stays allowed because minute order is checked
            // only on save.
            for (int i = index; i < HourList.Count; i++)
            {
                cb_endHour.Items.Add(HourList[i]);
            }
            cb_endHour.Text = endHour;
            SetStartHourFlag = false;
        }

        private void cb_endHour_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SetStartHourFlag) return;
            if (cb_startHour.SelectedIndex == -1 || cb_endHour.SelectedIndex == -1) return;
            // 24:00 is the only valid time in hour 24, so the end minute is locked to "00".
            if (cb_endHour.SelectedItem.ToString() == "24")
            {
                cb_endMinute.IsEnabled = false;
                cb_endMinute.SelectedItem = "00";
            }
            else
            {
                cb_endMinute.IsEnabled = true;
            }

            SetEndHourFlag = true;
            int index = HourList.IndexOf(cb_endHour.SelectedItem.ToString());
            // An end of "24" maps to 23 because the start list stops at "23". For example, an end
            // of "10" leaves start hours "00"–"10", and "24" leaves "00"–"23".
            if (index == 24)
            {
                index = 23;
            }
            string startHour = cb_startHour.SelectedItem.ToString();
            cb_startHour.Items.Clear();
            for (int i = 0; i <= index; i++)
            {
                cb_startHour.Items.Add(HourList[i]);
            }
            cb_startHour.Text = startHour;
            SetEndHourFlag = false;
        }
        #endregion


    }
}
