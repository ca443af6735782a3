/*
 * Lets the user edit playback settings for a list of media items at once and writes the result
 * back into those same item objects. The constructor builds the custom widget option rows, hides
 * or disables controls that the device's schedule profile does not support, loads the controls
 * from the items, and shows only the sections for media types found in the list. When items of one
 * type disagree on duration, fitting or transition, the shared control falls back to a neutral
 * value. btnSave_Click checks each visible section, using a section's visibility as its "still to
 * check" mark. Only after every check passes does it copy the values into the items and close with
 * DialogResult true.
 */
namespace FenraRia.UI.ProgramSchedule
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using ZennoLix.Panda;
    using ZennoLix.Panda.Controls;
    using ZennoLix.Panda.Preference;

    public partial class ItemSetting : Window
    {
        #region Nested type declaration(s)
        public enum ItemType
        {
            Video,
            Image,
            Text
        }

        /// <summary>
        /// Holds one media type's values while btnSave_Click runs. One instance is made per type
        /// and filled only when that type's section is visible. After all checks pass, its values
        /// are copied into every item of that type.
        /// </summary>
        class ItemParameters
        {
            public MediaItem.TransitionType Transition = MediaItem.TransitionType.None;

            public MediaItem.TextEffectType mTextEffect = MediaItem.TextEffectType.None;
            public MediaItem.TextSpeed mTextSpeed = MediaItem.TextSpeed.None;
            public System.Drawing.Color FGColor;
            public System.Drawing.Color BGColor;

            /// <summary>
            /// Passing null means "no specific duration" and always succeeds. Any other text must
            /// parse as an int and pass _is_valid_dur with the non-widget minimum. For example, "2"
            /// fails, "3" and "86400" succeed, and "" or "abc" fail at int.TryParse. On failure
            /// m_duration is left as it was.
            /// </summary>
            public bool TrySetDuration(string text) {
                if (text == null) {
                    m_duration = null;
                    return true;
                }

                int dur;
                if (!int.TryParse(text, out dur)) {
                    return false;
                }

                if (!_is_valid_dur(dur, MediaItem.MediaType.Other)) {
                    return false;
                }

                m_duration = dur;
                return true;
            }

            /// <summary>
            /// A null value is saved as "Default" for video, audio and text items.
            /// </summary>
            public int? Duration { get { return m_duration; } }

            int? m_duration = null;

            public MediaItem.FittingType Fitting = MediaItem.FittingType.None;
            public Dictionary<Guid, Dictionary<string,string>> mBuiltinWidgetPreference = new Dictionary<Guid, Dictionary<string, string>>();
        }
        #endregion

        #region Private data member declarations(s)
        /// <summary>
        /// Duration limits in seconds, applied by _is_valid_dur. Built-in and custom widgets use
        /// c_MinimumWidgetDuration in place of c_MinimumDuration, and all types share the same
        /// maximum.
        /// </summary>
        private const int c_MinimumDuration = 3;
        private const int c_MaximumDuration = 86400;
        private const int c_MinimumWidgetDuration = 5;
        /// <summary>
        /// Limit on the character count of each optional field's name and of its value, checked on
        /// save for custom widgets.
        /// </summary>
        private const int c_MaximumWidgetArguLength = 2000;
        private const int c_DisabledDuration = 0;
        private const int c_DefaultDuration = -1;
        /// <summary>
        /// Sets the number of custom widget option rows. It sizes tb_Name and tb_Value and bounds
        /// every loop over them, so a widget with more preferences shows and keeps only the first
        /// five.
        /// </summary>
        private const int c_NumberOfWidgetOptionalFields = 5;

        /// <summary>
        /// Returns true when min &lt;= dur &lt;= c_MaximumDuration. For example, 4 passes for
        /// MediaType.Other because the minimum is 3, but fails for BuiltinWidget or Widget because
        /// the minimum is 5. 86401 fails for every type.
        /// </summary>
        private static bool _is_valid_dur(int dur, MediaItem.MediaType type) {
            int min = ((type == MediaItem.MediaType.BuiltinWidget) ||
                       (type == MediaItem.MediaType.Widget)) ? c_MinimumWidgetDuration : c_MinimumDuration;

            if (dur < min) {
                return false;
            }
            if (dur > c_MaximumDuration) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Write-only. Setting it to true collapses the crawl and scroll choices in the text effect
        /// list, and false makes them visible again.
        /// </summary>
        public bool OnlySubtitleTicker {
            set {
                cbxiTickerCrawl.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
                cbxiTickerScroll.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// The caller's list itself. Save changes these items in place, while Cancel closes without
        /// touching them.
        /// </summary>
        List<MediaItem> mItemList = null;

        /// <summary>
        /// Parallel arrays: index i holds the name and value boxes shown in grid row i + 1. They
        /// are filled in the constructor, loaded in init_parameter_by_item and read in
        /// btnSave_Click.
        /// </summary>
        TextBox[] tb_Name = new TextBox[c_NumberOfWidgetOptionalFields];
        TextBox[] tb_Value = new TextBox[c_NumberOfWidgetOptionalFields];

        #endregion

        /// <summary>
        /// Holds the device type passed to the constructor.
        /// </summary>
        private DeviceType SelectedModel = DeviceType.AD310;

        /// <summary>
        /// The call order matters. The option rows must exist before init_parameter_by_item writes
        /// into tb_Name and tb_Value. Device setup runs before item setup, so
        /// pnlTextDurationEnableWhenCrawl is set before the text effect selection changes.
        /// ShowFunctionBlock comes last, so section visibility reflects the loaded items.
        /// </summary>
        public ItemSetting(DeviceType type, List<MediaItem> items)
        {
            this.InitializeComponent();

            TextBlock[] tb = new TextBlock[c_NumberOfWidgetOptionalFields];

            // Each pass adds a "Field N" label, a name box and a value box to one grid row. Rows 1
            // to 5 are used, and row 0 is not touched by this loop.
            for (int i = 0; i < c_NumberOfWidgetOptionalFields; ++i)
            {
                int j = i + 1;

                tb[i] = new TextBlock();
                tb[i].Text = "Field " + j;
                tb[i].VerticalAlignment = VerticalAlignment.Center;
                Grid.SetRow(tb[i], j);
                Grid.SetColumn(tb[i], 0);
                gd_OptionalFields.Children.Add(tb[i]);

                this.tb_Name[i] = new TextBox();
                this.tb_Name[i].Margin = new Thickness(2, 2, 2, 2);
                this.tb_Name[i].Width = 95;
                Grid.SetRow(this.tb_Name[i], j);
                Grid.SetColumn(this.tb_Name[i], 1);
                gd_OptionalFields.Children.Add(this.tb_Name[i]);

                this.tb_Value[i] = new TextBox();
                this.tb_Value[i].Margin = new Thickness(2, 2, 2, 2);
                this.tb_Value[i].Width = 140;
                Grid.SetRow(this.tb_Value[i], j);
                Grid.SetColumn(this.tb_Value[i], 2);
                gd_OptionalFields.Children.Add(this.tb_Value[i]);
            }

            SelectedModel = type;
            mItemList = items;

            // Device rules first hide unsupported controls. Item values are then written into
            // whichever controls remain.
            init_parameter_by_device(type);
            init_parameter_by_item(items);

            ShowFunctionBlock();
        }

        // disable unused UI element that is different on devices
        // default setting
        private void init_parameter_by_device(DeviceType device) {
            // Reads the per-device capability rules that decide which fitting, transition, effect
            // and duration controls stay usable.
            ScheduleInfo am_rule = ProfileAdapter.GetScheduleProfile(device);

        #region image
            if (!am_rule.Image.FittingSupported) {
                cbxImgFitting.Visibility = System.Windows.Visibility.Collapsed;
                cbxPPTFitting.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!am_rule.Image.TransitionSupported) {
                cbxImageTransition.Visibility = System.Windows.Visibility.Collapsed;
            }
        #endregion

        #region video
            if (!am_rule.Video.FittingSupported) {
                cbxVideoFitting.Visibility = System.Windows.Visibility.Collapsed;
            }

        #endregion

        #region text
            if (!am_rule.Text.EffectSupported) {
                cbxTextEffect.Visibility = System.Windows.Visibility.Collapsed;
                pnlTextEffectSpace.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (am_rule.Text.TextToWidget) {
                pnlDisableTextSpeed.Visibility = System.Windows.Visibility.Collapsed;
            }

        #endregion

            // Duration panels are disabled rather than collapsed, so they stay visible but cannot
            // be edited on devices without duration support.
            panel_VideoDuration.IsEnabled = am_rule.Video.DurationSupported;
            panel_AudioDuration.IsEnabled = am_rule.Audio.DurationSupported;
            pnlImageDuration.IsEnabled = am_rule.Image.DurationSupported;
            // The PPT duration panel follows the image rule, because the profile has no separate
            // PPT entry here.
            pnlPPTDuration.IsEnabled = am_rule.Image.DurationSupported;

            pnlVideoInputFitting.Visibility = am_rule.VideoInput.FittingSupported ? Visibility.Visible : Visibility.Collapsed;

            // Remembered for cbx_TxtEffect_SelectionChanged. While it is false, choosing crawl
            // hides the text duration panel, and save then stores "Default".
            pnlTextDurationEnableWhenCrawl = am_rule.Text.TextToWidget;

        #region clear UC
            Border_TextEffectParameter.Child = null;
        #endregion
        }

        bool   pnlTextDurationEnableWhenCrawl;

        /// <summary>
        /// Items are read in list order. When two items of one text or widget kind exist, the later
        /// one overwrites the controls. Image, video, video input, PPT and audio controls are
        /// filled after the loop by scans that compare all items of a type.
        /// </summary>
        private void init_parameter_by_item(List<MediaItem> items) {
            foreach (MediaItem item in items) {
            #region TEXT
                if (item.Type == MediaItem.MediaType.Text) {
                // color setting
                    btnTextColor.WindowFormColor = item.TextFgColor;
                    btnTextBgColor.WindowFormColor = item.TextBgColor;

                // control setting
                    switch(item.TxtSpeed) {
                    // The index order Fast, Normal, Slow matches GetTextSpeed. Any other speed,
                    // including None, selects Normal.
                    case MediaItem.TextSpeed.Fast:
                        CbxTxtSpeed.SelectedIndex = 0;
                        break;
                    case MediaItem.TextSpeed.Normal:
                    default:
                        CbxTxtSpeed.SelectedIndex = 1;
                        break;
                    case MediaItem.TextSpeed.Slow:
                        CbxTxtSpeed.SelectedIndex = 2;
                        break;
                    }
                    // Copied raw, so it can be "Default". cbx_TxtEffect_SelectionChanged replaces
                    // non-numeric text with 7 when it shows the duration panel.
                    txbTextDuration.Text = item.Duration;
                    // Mirrors GetTextAffect. An effect value outside these three leaves the
                    // current selection unchanged.
                    switch(item.TextEffect) {
                    case MediaItem.TextEffectType.Crawl:
                        cbxTextEffect.SelectedIndex = 0;
                        break;
                    case MediaItem.TextEffectType.ScrollUp:
                        cbxTextEffect.SelectedIndex = 1;
                        break;
                    case MediaItem.TextEffectType.NoneEffect:
                        cbxTextEffect.SelectedIndex = 2;
                        break;
                    }
                }
            #endregion

            #region WIDGET
                else if (MediaItem.MediaType.BuiltinWidget == item.Type) {
                    // Applied to a widget's color picker when its stored "color" preference cannot
                    // be parsed, for example when it is missing.
                    const string _DefaultColor = "#00aba9";

                    // Direction and time format come from the global settings, not from the item,
                    // and save writes them back there.
                    if (ManagerService.Settings.TextDirection == AMSettings.TextDirectionType.LeftToRight) {
                        rdoBidiLtr.IsChecked = true;
                    }
                    else {
                        rdoBidiRtl.IsChecked = true;
                    }

                    if (ManagerService.Settings.TimeFormat == AMSettings.TimeFormatType.Hour24) {
                        chk24HourClock.IsChecked = true;
                    }
                    else {
                        chk24HourClock.IsChecked = false;
                    }

                    // In each widget branch, a duration that is not an integer leaves the duration
                    // control at its current value.
                    if (ManagerService.WidgetProfile.Clock.Id == item.WidgetBuiltinId) {
                        int duration;
                        if (int.TryParse(item.Duration, out duration)) {
                            durClock.Duration = duration;
                        }
                        if (!btnClockColor.TryParseHtmlColor(item.GetWidgetPreference("color"))) {
                            btnClockColor.HtmlColor = _DefaultColor;
                        }
                    }
                    else if (ManagerService.WidgetProfile.Calendar.Id == item.WidgetBuiltinId) {
                        int duration;
                        if (int.TryParse(item.Duration, out duration)) {
                            durCalendar.Duration = duration;
                        }
                        if (!btnCalendarColor.TryParseHtmlColor(item.GetWidgetPreference("color"))) {
                            btnCalendarColor.HtmlColor = _DefaultColor;
                        }
                    }
                    else if (ManagerService.WidgetProfile.Weather.Id == item.WidgetBuiltinId) {
                        int duration;
                        if (int.TryParse(item.Duration, out duration)) {
                            durWeather.Duration = duration;
                        }
                        if (!btnWeatherColor.TryParseHtmlColor(item.GetWidgetPreference("color"))) {
                            btnWeatherColor.HtmlColor = _DefaultColor;
                        }
                        cmbWeatherCity.Text = item.GetWidgetPreference("cities");
                        // Only an exact "C" selects Celsius. Anything else, including a missing
                        // preference, selects Fahrenheit.
                        if (item.GetWidgetPreference("scale") == "C") {
                            rdoWeatherC.IsChecked = true;
                        }
                        else {
                            rdoWeatherF.IsChecked = true;
                        }
                    }
                    else if (ManagerService.WidgetProfile.Twitter.Id == item.WidgetBuiltinId) {
                        int duration;
                        if (int.TryParse(item.Duration, out duration)) {
                            durTwitter.Duration = duration;
                        }
                        if (!btnTwitterColor.TryParseHtmlColor(item.GetWidgetPreference("color"))) {
                            btnTwitterColor.HtmlColor = _DefaultColor;
                        }
                        txbTwitterUser.Text = item.GetWidgetPreference("users");
                    }
                    else if (ManagerService.WidgetProfile.YahooNews.Id == item.WidgetBuiltinId) {
                        int duration;
                        if (int.TryParse(item.Duration, out duration)) {
                            durYNews.Duration = duration;
                        }
                        if (!btnYNewsColor.TryParseHtmlColor(item.GetWidgetPreference("color"))) {
                            btnYNewsColor.HtmlColor = _DefaultColor;
                        }
                        cmbYNewsTopic.Text = item.GetWidgetPreference("topics");
                    }
                    else if (ManagerService.WidgetProfile.Rss.Id == item.WidgetBuiltinId) {
                        int duration;
                        if (int.TryParse(item.Duration, out duration)) {
                            durRss.Duration = duration;
                        }
                        if (!btnRssColor.TryParseHtmlColor(item.GetWidgetPreference("color"))) {
                            btnRssColor.HtmlColor = _DefaultColor;
                        }
                        txbRssUrl.Text = item.GetWidgetPreference("urls");
                    }
                    else if (ManagerService.WidgetProfile.Webpage.Id == item.WidgetBuiltinId) {
                        int duration;
                        if (int.TryParse(item.Duration, out duration)) {
                            durWebpage.Duration = duration;
                        }
                        txbWebpageUrl.Text = item.GetWidgetPreference("url");
                    }
                }
            #endregion

            #region WIDGET file (Custom Widget)
                else if (MediaItem.MediaType.Widget == item.Type) {
                    int dur_int;
                    // If the item's duration is not an integer, the control keeps its current
                    // value.
                    if (int.TryParse(item.Duration, out dur_int)) {
                        durWidget.Duration = dur_int;
                    }
                    tb_WidgetPath.Text = item.Filename;
                    // Counts the rows filled for this item. Rows past this item's preference count
                    // keep whatever an earlier item wrote.
                    int count = 0;

                    foreach (KeyValuePair<string, string> wp_list in item.WidgetPreference) {
                        if (count >= c_NumberOfWidgetOptionalFields) {
                            break;
                        }
                        tb_Name[count].Text  = wp_list.Key;
                        tb_Value[count].Text = wp_list.Value;
                        count++;
                    }
                }
            #endregion
            }

            // Each of these scans mItemList on its own, so they need only the item list and not
            // the loop above. Transition is set for images only.
            InitCommonDuration(MediaItem.MediaType.Image);
            InitCommonFittingMode(MediaItem.MediaType.Image);
            InitCommonTransitionMode(MediaItem.MediaType.Image);
            InitCommonDuration(MediaItem.MediaType.Video);
            InitCommonFittingMode(MediaItem.MediaType.Video);
            InitCommonDuration(MediaItem.MediaType.VideoInput);
            InitCommonFittingMode(MediaItem.MediaType.VideoInput);
            InitCommonDuration(MediaItem.MediaType.PPT);
            InitCommonFittingMode(MediaItem.MediaType.PPT);
            InitCommonDuration(MediaItem.MediaType.Audio);
        }

        /// <summary>
        /// Hidden keeps each combo box's layout space, while Collapsed removes it.
        /// </summary>
        private void HideFittingMode() {
            cbxImgFitting.Visibility = Visibility.Hidden;
            cbxPPTFitting.Visibility = Visibility.Hidden;
            cbxVideoFitting.Visibility = Visibility.Hidden;
            cbxVideoInputFitting.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Collapses every section and then re-shows those needed by the item types in mItemList.
        /// btnSave_Click calls it again after a failed check, to restore sections it collapsed
        /// while validating.
        /// </summary>
        private void ShowFunctionBlock() {
            audioSetting.Visibility = System.Windows.Visibility.Collapsed;
            imgSetting.Visibility = System.Windows.Visibility.Collapsed;
            videoSetting.Visibility = System.Windows.Visibility.Collapsed;
            videoInputSetting.Visibility = System.Windows.Visibility.Collapsed;
            pptSetting.Visibility = System.Windows.Visibility.Collapsed;
            txtSetting.Visibility = System.Windows.Visibility.Collapsed;
            bdrDirection.Visibility = System.Windows.Visibility.Collapsed;
            bdrTimeFormat.Visibility = System.Windows.Visibility.Collapsed;
            bdrClock.Visibility = System.Windows.Visibility.Collapsed;
            bdrCalendar.Visibility = System.Windows.Visibility.Collapsed;
            bdrWeather.Visibility = System.Windows.Visibility.Collapsed;
            bdrTwitter.Visibility = System.Windows.Visibility.Collapsed;
            bdrYNews.Visibility = System.Windows.Visibility.Collapsed;
            bdrRss.Visibility = System.Windows.Visibility.Collapsed;
            bdrWebpage.Visibility = System.Windows.Visibility.Collapsed;
            bdrWidget.Visibility = System.Windows.Visibility.Collapsed;

            // A type appearing several times still shows one section, because repeated assignments
            // are harmless.
            foreach (MediaItem item in mItemList) {
                switch (item.Type) {
                case MediaItem.MediaType.Audio:
                    audioSetting.Visibility = System.Windows.Visibility.Visible;
                    break;
                case MediaItem.MediaType.Image:
                    imgSetting.Visibility = System.Windows.Visibility.Visible;
                    break;
                case MediaItem.MediaType.PPT:
                    pptSetting.Visibility = System.Windows.Visibility.Visible;
                    break;
                case MediaItem.MediaType.Text:
                    txtSetting.Visibility = System.Windows.Visibility.Visible;
                    break;
                case MediaItem.MediaType.Video:
                    videoSetting.Visibility = System.Windows.Visibility.Visible;
                    break;
                case MediaItem.MediaType.VideoInput:
                    videoInputSetting.Visibility = System.Windows.Visibility.Visible;
                    break;
                case MediaItem.MediaType.BuiltinWidget:
                    // Built-in widgets marked Disabled, or missing from the widget profile, get no
                    // section, so their fields are not validated.
                    if (ManagerService.WidgetProfile[item.WidgetBuiltinId] != null && !ManagerService.WidgetProfile[item.WidgetBuiltinId].Disabled) {
                        if (item.WidgetBuiltinId == ManagerService.WidgetProfile.Clock.Id) {
                            bdrClock.Visibility = System.Windows.Visibility.Visible;
                        }
                        else if (item.WidgetBuiltinId == ManagerService.WidgetProfile.Calendar.Id) {
                            bdrCalendar.Visibility = System.Windows.Visibility.Visible;
                        }
                        else if (item.WidgetBuiltinId == ManagerService.WidgetProfile.Weather.Id) {
                            bdrWeather.Visibility = System.Windows.Visibility.Visible;
                        }
                        else if (item.WidgetBuiltinId == ManagerService.WidgetProfile.Twitter.Id) {
                            bdrTwitter.Visibility = System.Windows.Visibility.Visible;
                        }
                        else if (item.WidgetBuiltinId == ManagerService.WidgetProfile.YahooNews.Id) {
                            bdrYNews.Visibility = System.Windows.Visibility.Visible;
                        }
                        else if (item.WidgetBuiltinId == ManagerService.WidgetProfile.Rss.Id) {
                            bdrRss.Visibility = System.Windows.Visibility.Visible;
                        }
                        else if (item.WidgetBuiltinId == ManagerService.WidgetProfile.Webpage.Id) {
                            bdrWebpage.Visibility = System.Windows.Visibility.Visible;
                        }
                        // The shared direction and time format panels appear when any enabled
                        // built-in widget in the list asks for them.
                        if (ManagerService.WidgetProfile[item.WidgetBuiltinId].BidiText) {
                            bdrDirection.Visibility = System.Windows.Visibility.Visible;
                        }
                        if (ManagerService.WidgetProfile[item.WidgetBuiltinId].TimeFormat) {
                            bdrTimeFormat.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                    break;
                case MediaItem.MediaType.Widget:
                    bdrWidget.Visibility = System.Windows.Visibility.Visible;
                    break;
                }
            }
        }

        /// <summary>
        /// Puts the duration shared by all items of Type into that type's box. An empty theDuration
        /// means no value has been seen yet, or that the items disagree. Video and audio also set
        /// the full/specific radio buttons.
        /// </summary>
        private void InitCommonDuration(MediaItem.MediaType Type) {
            string theDuration = "";

            MediaItem.MediaType FilterType = Type;
            TextBox text = null;

            switch (Type) {
                case MediaItem.MediaType.Image:
                    text = txtImageDur;
                    break;
                case MediaItem.MediaType.Video:
                    text = txtVideoDur;
                    break;
                case MediaItem.MediaType.VideoInput:
                    text = txtVideoInputDuration;
                    break;
                case MediaItem.MediaType.PPT:
                    text = txtPptDur;
                    break;
                case MediaItem.MediaType.Audio:
                    text = txtAudioDur;
                    break;
            }

            // For example, durations "10" and "10" keep "10", while "10" then "15" reset to "" and
            // stop the scan. An item with an empty duration is treated as not seen.
            foreach (MediaItem item in mItemList) {
                if (item.Type == FilterType) {
                    if (theDuration == "") {
                        theDuration = item.Duration;
                    }
                    else if (theDuration != item.Duration) {
                        theDuration = "";
                        break;
                    }
                }
            }

            if (theDuration != "") {
                if (Type == MediaItem.MediaType.Video) {
                    // "Default" means full playback length, so the box is cleared and the full
                    // duration radio is checked.
                    if (theDuration == "Default") {
                        text.Text = "";
                        rdoVideoFullDuration.IsChecked = true;
                    }
                    else {
                        text.Text = theDuration;
                        rdoVideoSpecificDuration.IsChecked = true;
                    }
                }
                else if (Type == MediaItem.MediaType.VideoInput) {
                    // Video input has no "Default" handling, so the stored text is shown as it is.
                    text.Text = theDuration;
                }
                else if (Type == MediaItem.MediaType.Audio) {
                    if (theDuration == "Default") {
                        text.Text = "";
                        rdoAudioFullDuration.IsChecked = true;
                    }
                    else {
                        text.Text = theDuration;
                        rdoAudioSpecificDuration.IsChecked = true;
                    }
                }
                else {
                    // Image and PPT items show 7 in place of "Default".
                    if (theDuration == "Default") {
                        text.Text = "7";
                    }
                    else {
                        text.Text = theDuration;
                    }
                }
            }
            else {
                // 目前 user 控制項有多種數值
                // 若只有 video 可以套用 Default 字眼
                // 因此在只剩下 video 時, 要相容這個字眼
                if (Type == MediaItem.MediaType.Video) {
                    text.Text = "";
                    rdoVideoFullDuration.IsChecked = true;
                }
                else {
                    // Audio with mixed or no durations clears the box but leaves the radio buttons
                    // as they were.
                    text.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Selects the fitting shared by all items of FilterType, using None as the "not seen or
        /// mixed" marker. Only image, video, video input and PPT have a combo box, and this method
        /// is only called with those types.
        /// </summary>
        private void InitCommonFittingMode(MediaItem.MediaType FilterType) {
            MediaItem.FittingType theFittingType = MediaItem.FittingType.None;
            ComboBox cbx = null;
            switch (FilterType) {
            case MediaItem.MediaType.Image:
                cbx = cbxImgFitting;
                break;
            case MediaItem.MediaType.Video:
                cbx = cbxVideoFitting;
                break;
            case MediaItem.MediaType.VideoInput:
                cbx = cbxVideoInputFitting;
                break;
            case MediaItem.MediaType.PPT:
                cbx = cbxPPTFitting;
                break;
            }

            foreach (MediaItem item in mItemList) {
                if (item.Type == FilterType) {
                    // Because None is the marker, an item with None followed by one with
                    // TrimToRegion gives TrimToRegion and is not treated as mixed.
                    if (theFittingType == MediaItem.FittingType.None) {
                        theFittingType = item.Fitting;
                    }
                    else if (theFittingType != item.Fitting) {
                        theFittingType = MediaItem.FittingType.None;
                        break;
                    }
                }
            }

            // Mixed or unset fitting shows index 0, the same entry as FitInRegion. Any other
            // fitting value leaves the selection unchanged.
            switch (theFittingType) {
            case MediaItem.FittingType.None:
            case MediaItem.FittingType.FitInRegion:
                cbx.SelectedIndex = 0;
                break;
            case MediaItem.FittingType.TrimToRegion:
                cbx.SelectedIndex = 1;
                break;
            case MediaItem.FittingType.FillRegion:
                cbx.SelectedIndex = 2;
                break;
            }
        }

        /// <summary>
        /// Selects the transition shared by all image items. Any other media type returns at once
        /// and changes nothing.
        /// </summary>
        private void InitCommonTransitionMode(MediaItem.MediaType FilterType) {
            MediaItem.TransitionType theTransitionType = MediaItem.TransitionType.None;

            ComboBox cbx = null;
            switch (FilterType) {
            case MediaItem.MediaType.Image:
                cbx = cbxImageTransition;
                break;
            default:
                return;
            }

            // A separate flag is needed here because None is a real transition with its own entry.
            // For example, None followed by FadeIn counts as mixed and shows index 0.
            bool seenTransition = false;
            foreach (MediaItem item in mItemList) {
                if (item.Type == FilterType) {
                    if (!seenTransition) {
                        theTransitionType = item.Transition;
                        seenTransition = true;
                    }
                    else if (theTransitionType != item.Transition) {
                        theTransitionType = MediaItem.TransitionType.None;
                        break;
                    }
                }
            }

            // Index order matches GetTransitionType.
            switch (theTransitionType) {
            case MediaItem.TransitionType.None:
                cbx.SelectedIndex = 0;
                break;
            case MediaItem.TransitionType.FadeIn:
                cbx.SelectedIndex = 1;
                break;
            case MediaItem.TransitionType.BarWipeLeftToRight:
                cbx.SelectedIndex = 2;
                break;
            case MediaItem.TransitionType.BarWipeTopToBottom:
                cbx.SelectedIndex = 3;
                break;
            default:
                cbx.SelectedIndex = 0;
                break;
            }
        }

        /// <summary>
        /// Validates each visible section in turn, shows one warning and returns on the first
        /// failure, and otherwise writes the values into every item and closes. Nothing in the
        /// items or global settings changes unless every check passes.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e) {
            bool defaultDurErr = false, defaultUrlErr = false, defaultWidgetDurErr = false, defaultWidgetArguErr = false;

            // Each type starts with a null duration and the default field values. Only sections
            // that are visible later fill these in.
            ItemParameters ImageParameter = new ItemParameters();
            ImageParameter.Fitting = MediaItem.FittingType.None;
            ItemParameters VideoParameter = new ItemParameters();
            ItemParameters VideoInputParameter = new ItemParameters();
            VideoInputParameter.Fitting = MediaItem.FittingType.None;
            ItemParameters AudioParameter = new ItemParameters();
            ItemParameters PPTParameter = new ItemParameters();
            VideoInputParameter.Fitting = MediaItem.FittingType.None;
            ItemParameters TextParameter = new ItemParameters();
            PPTParameter.Fitting = MediaItem.FittingType.None;
            TextParameter.mTextEffect = MediaItem.TextEffectType.None;
            TextParameter.mTextSpeed = MediaItem.TextSpeed.None;

            // Runs once. A break leaves at the first failing check and skips every later section.
            do {
        #region media item parameter
            // A visible section still needs checking. After it passes it is collapsed, so
            // ShowFunctionBlock must restore visibility if a later check fails.
            if (audioSetting.Visibility == System.Windows.Visibility.Visible) {
                // When full duration is chosen, null is stored, which becomes "Default" on save.
                if (rdoAudioSpecificDuration.IsChecked == true) {
                    if (AudioParameter.TrySetDuration(txtAudioDur.Text) == false) {
                        defaultDurErr = true;
                        break;
                    }
                }
                else {
                    AudioParameter.TrySetDuration(null);
                }
                audioSetting.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (imgSetting.Visibility == System.Windows.Visibility.Visible) {
                // Images and PPT always need a numeric duration within the limits. An empty box
                // fails.
                if (ImageParameter.TrySetDuration(txtImageDur.Text) == false) {
                    defaultDurErr = true;
                    break;
                }
                ImageParameter.Transition = GetTransitionType(cbxImageTransition.SelectedIndex);
                ImageParameter.Fitting = GetFittingType(cbxImgFitting.SelectedIndex);

                imgSetting.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (videoSetting.Visibility == Visibility.Visible) {
                if (rdoVideoSpecificDuration.IsChecked == true) {
                    if (VideoParameter.TrySetDuration(txtVideoDur.Text) == false) {
                        defaultDurErr = true;
                        break;
                    }
                }
                else {
                    VideoParameter.TrySetDuration(null);
                }

                VideoParameter.Fitting = GetFittingType(cbxVideoFitting.SelectedIndex);

                videoSetting.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (videoInputSetting.Visibility == Visibility.Visible) {
                if (VideoInputParameter.TrySetDuration(txtVideoInputDuration.Text) == false) {
                    defaultDurErr = true;
                    break;
                }
                VideoInputParameter.Fitting = GetFittingType(cbxVideoInputFitting.SelectedIndex);

                videoInputSetting.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (pptSetting.Visibility == Visibility.Visible) {
                if (PPTParameter.TrySetDuration(txtPptDur.Text) == false) {
                    defaultDurErr = true;
                    break;
                }

                PPTParameter.Fitting = GetFittingType(cbxPPTFitting.SelectedIndex);
                pptSetting.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (txtSetting.Visibility == System.Windows.Visibility.Visible) {
                TextParameter.mTextEffect = GetTextAffect(this.cbxTextEffect.SelectedIndex);
                // Speed applies only to crawl. Every other effect stores TextSpeed.None.
                TextParameter.mTextSpeed = (TextParameter.mTextEffect == MediaItem.TextEffectType.Crawl) ? GetTextSpeed() : MediaItem.TextSpeed.None;

                // A crawl whose duration panel is hidden saves "Default". Otherwise the box must
                // hold a valid number, even for crawl on devices that keep the panel shown.
                if (TextParameter.mTextEffect == MediaItem.TextEffectType.Crawl
                    && pnlTextDuration.Visibility == System.Windows.Visibility.Collapsed)
                {
                    TextParameter.TrySetDuration(null);
                }
                else if (TextParameter.TrySetDuration(txbTextDuration.Text) == false) {
                    defaultDurErr = true;
                    break;
                }

                TextParameter.BGColor = btnTextBgColor.WindowFormColor;
                TextParameter.FGColor = btnTextColor.WindowFormColor;
                txtSetting.Visibility = System.Windows.Visibility.Collapsed;
            }
        #endregion
        #region builtin widget parameter
            // Built-in widget durations come from the duration controls as ints and need at least
            // c_MinimumWidgetDuration seconds.
            if (bdrClock.Visibility == Visibility.Visible) {
                if (_is_valid_dur(durClock.Duration, MediaItem.MediaType.BuiltinWidget) == false) {
                    defaultWidgetDurErr = true;
                    break;
                }
                bdrClock.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (bdrCalendar.Visibility == Visibility.Visible) {
                if (_is_valid_dur(durCalendar.Duration, MediaItem.MediaType.BuiltinWidget) == false) {
                    defaultWidgetDurErr = true;
                    break;
                }
                bdrCalendar.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (bdrWeather.Visibility == Visibility.Visible) {
                if (_is_valid_dur(durWeather.Duration, MediaItem.MediaType.BuiltinWidget) == false) {
                    defaultWidgetDurErr = true;
                    break;
                }
                bdrWeather.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (bdrTwitter.Visibility == Visibility.Visible) {
                if (_is_valid_dur(durTwitter.Duration, MediaItem.MediaType.BuiltinWidget) == false) {
                    defaultWidgetDurErr = true;
                    break;
                }
                bdrTwitter.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (bdrYNews.Visibility == Visibility.Visible) {
                if (_is_valid_dur(durYNews.Duration, MediaItem.MediaType.BuiltinWidget) == false) {
                    defaultWidgetDurErr = true;
                    break;
                }
                bdrYNews.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (bdrRss.Visibility == Visibility.Visible) {
                if (_is_valid_dur(durRss.Duration, MediaItem.MediaType.BuiltinWidget) == false) {
                    defaultWidgetDurErr = true;
                    break;
                }
                Uri rss_url;
                // The RSS address must parse as an absolute URI. Text such as "feed.xml" with no
                // scheme fails.
                if (Uri.TryCreate(txbRssUrl.Text, UriKind.Absolute, out rss_url) == false) {
                    defaultUrlErr = true;
                    break;
                }
                bdrRss.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (bdrWebpage.Visibility == Visibility.Visible) {
                if (_is_valid_dur(durWebpage.Duration, MediaItem.MediaType.BuiltinWidget) == false) {
                    defaultWidgetDurErr = true;
                    break;
                }
                bdrWebpage.Visibility = System.Windows.Visibility.Collapsed;
            }
        #endregion

        #region widget file parameter
            if (bdrWidget.Visibility == System.Windows.Visibility.Visible) {
                if (_is_valid_dur(durWidget.Duration, MediaItem.MediaType.Widget) == false) {
                    defaultWidgetDurErr = true;
                    break;
                }
                // This break leaves only the for loop. The flag alone carries the error to the
                // checks after the do block.
                for (int i = 0; i < c_NumberOfWidgetOptionalFields; ++i) {
                    if (tb_Name[i].Text.Length > c_MaximumWidgetArguLength || tb_Value[i].Text.Length > c_MaximumWidgetArguLength) {
                        defaultWidgetArguErr = true;
                        break;
                    }
                }
                bdrWebpage.Visibility = System.Windows.Visibility.Collapsed;
            }
        #endregion
            } while (false);

            // At most one flag can be set, because each failure leaves the block. This restores
            // the sections that were collapsed as they passed.
            if (defaultDurErr || defaultUrlErr || defaultWidgetDurErr || defaultWidgetArguErr) {
                ShowFunctionBlock();
            }

            if (defaultDurErr) {
                // The message quotes the non-widget minimum, since this flag is set only by media
                // and text durations.
                ZennoLix.Panda.Controls.MessageBox.Show("The playback duration should be between " + c_MinimumDuration + " and " + c_MaximumDuration + " seconds.", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (defaultUrlErr) {
                ZennoLix.Panda.Controls.MessageBox.Show(Application.Current.FindResource("Text.InvalidUri") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (defaultWidgetDurErr) {
                ZennoLix.Panda.Controls.MessageBox.Show(Application.Current.FindResource("Text.WidgetDuration") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (defaultWidgetArguErr) {
                ZennoLix.Panda.Controls.MessageBox.Show(Application.Current.FindResource("Text.MaximumWidgetArgumentLength") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

        #region common setting
            // Written on every successful save, whether or not a built-in widget is in the list.
            ManagerService.Settings.TextDirection = rdoBidiRtl.IsChecked == true ? AMSettings.TextDirectionType.RightToLeft : AMSettings.TextDirectionType.LeftToRight;
            ManagerService.Settings.TimeFormat = chk24HourClock.IsChecked == true ? AMSettings.TimeFormatType.Hour24 : AMSettings.TimeFormatType.Hour12;
        #endregion

            #region media item value
            // The switch covers the listed types. Items of any other type are left unchanged.
            foreach (MediaItem item in mItemList) {
                switch (item.Type) {
                case MediaItem.MediaType.Image:
                    // An image item always has its section visible, so a successful save has a
                    // non-null duration here.
                    item.Duration = ImageParameter.Duration.ToString();
                    item.Fitting = ImageParameter.Fitting;
                    item.Transition = ImageParameter.Transition;
                    break;
                case MediaItem.MediaType.PPT:
                    item.Duration = PPTParameter.Duration.ToString();
                    item.Fitting = PPTParameter.Fitting;
                    break;
                case MediaItem.MediaType.Video:
                    // Null means full length and is stored as the word "Default". Otherwise the
                    // number is stored as text.
                    item.Duration = VideoParameter.Duration == null ? "Default" : VideoParameter.Duration.ToString();
                    item.Fitting = VideoParameter.Fitting;
                    break;
                case MediaItem.MediaType.VideoInput:
                    item.Duration = VideoInputParameter.Duration.ToString();
                    item.Fitting = VideoInputParameter.Fitting;
                    break;
                case MediaItem.MediaType.Audio:
                    item.Duration = AudioParameter.Duration == null ? "Default" : AudioParameter.Duration.ToString();
                    break;
                case MediaItem.MediaType.Text:
                    item.TextEffect = TextParameter.mTextEffect;
                    item.TxtSpeed = TextParameter.mTextSpeed;
                    item.Duration = TextParameter.Duration == null ? "Default": TextParameter.Duration.ToString();
                    item.TextBgColor = TextParameter.BGColor;
                    item.TextFgColor = TextParameter.FGColor;
                    break; 
            #endregion

                case MediaItem.MediaType.BuiltinWidget:
                #region builtin widget value
                    if (item.WidgetBuiltinId == ManagerService.WidgetProfile.Clock.Id) {
                        // Invariant culture keeps the stored number free of locale-specific
                        // formatting.
                        item.Duration = durClock.Duration.ToString(CultureInfo.InvariantCulture);
                        item.SetWidgetPreference("color", btnClockColor.HtmlColor);
                    }
                    else if (item.WidgetBuiltinId == ManagerService.WidgetProfile.Calendar.Id) {
                        item.Duration = durCalendar.Duration.ToString(CultureInfo.InvariantCulture);
                        item.SetWidgetPreference("color", btnCalendarColor.HtmlColor);
                    }
                    else if (item.WidgetBuiltinId == ManagerService.WidgetProfile.Weather.Id) {
                        item.Duration = durWeather.Duration.ToString(CultureInfo.InvariantCulture);
                        item.SetWidgetPreference("color", btnWeatherColor.HtmlColor);
                        item.SetWidgetPreference("cities", cmbWeatherCity.Text);
                        item.SetWidgetPreference("scale", rdoWeatherC.IsChecked == true ? "C" : "F");
                    }
                    else if (item.WidgetBuiltinId == ManagerService.WidgetProfile.Twitter.Id) {
                        item.Duration = durTwitter.Duration.ToString(CultureInfo.InvariantCulture);
                        item.SetWidgetPreference("color", btnTwitterColor.HtmlColor);
                        item.SetWidgetPreference("users", txbTwitterUser.Text);
                    }
                    else if (item.WidgetBuiltinId == ManagerService.WidgetProfile.YahooNews.Id) {
                        item.Duration = durYNews.Duration.ToString(CultureInfo.InvariantCulture);
                        item.SetWidgetPreference("color", btnYNewsColor.HtmlColor);
                        item.SetWidgetPreference("topics", cmbYNewsTopic.Text);
                    }
                    else if (item.WidgetBuiltinId == ManagerService.WidgetProfile.Rss.Id) {
                        item.Duration = durRss.Duration.ToString(CultureInfo.InvariantCulture);
                        item.SetWidgetPreference("color", btnRssColor.HtmlColor);
                        item.SetWidgetPreference("urls", txbRssUrl.Text);
                    }
                    else if (item.WidgetBuiltinId == ManagerService.WidgetProfile.Webpage.Id) {
                        item.Duration = durWebpage.Duration.ToString(CultureInfo.InvariantCulture);
                        item.SetWidgetPreference("url", txbWebpageUrl.Text);
                    }
                #endregion
                    break;

                case MediaItem.MediaType.Widget:
                #region widget file value
                    item.Duration = durWidget.Duration.ToString(CultureInfo.InvariantCulture);
                    // Preferences are rebuilt from the rows. A row with an empty name is dropped
                    // even if its value has text, and original preferences past the fifth are not
                    // kept.
                    item.WidgetPreference.Clear();
                    for (int i = 0; i < c_NumberOfWidgetOptionalFields; ++i) {
                        if (!string.IsNullOrEmpty(tb_Name[i].Text)) {
                            item.SetWidgetPreference(tb_Name[i].Text, tb_Value[i].Text);
                        }
                    }
                #endregion
                    break;
                }
            }
            // Setting DialogResult to true makes ShowDialog return true, so the caller knows the
            // items were changed. Cancel closes without setting it.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// The inverse of the effect mapping in init_parameter_by_item. Index 2, or -1 when nothing
        /// is selected, gives NoneEffect.
        /// </summary>
        private MediaItem.TextEffectType GetTextAffect(int index) {
            switch (index) {
                case 0:
                    return MediaItem.TextEffectType.Crawl;
                case 1:
                    return MediaItem.TextEffectType.ScrollUp;
                default:
                    return MediaItem.TextEffectType.NoneEffect;
            }
        }
        /// <summary>
        /// Reads the speed list directly. Index 1, an unknown index or no selection (-1) gives
        /// Normal.
        /// </summary>
        private MediaItem.TextSpeed GetTextSpeed() {
            switch (CbxTxtSpeed.SelectedIndex) {
            case 0:
                return MediaItem.TextSpeed.Fast;
            case 1:
            default:
                return MediaItem.TextSpeed.Normal;
            case 2:
                return MediaItem.TextSpeed.Slow;
            }
        }

        /// <summary>
        /// Builds a duration attribute followed by CRLF. For example, "12" gives duration="12" and
        /// an empty box gives duration="7". The text is not checked as a number.
        /// </summary>
        private string GetstrTextDurationAttri() {
            string strEffect = string.Empty;
            string strDur = string.Empty;

            if (this.txbTextDuration.Text.Length <= 0) {
                strDur = "7";
            }
            else {
                strDur = this.txbTextDuration.Text;
            }
            strEffect = "duration=\"" + strDur + "\" \r\n";
            return strEffect;
        }

        /// <summary>
        /// Index 0 or 1 maps directly. Any other index, including -1 for no selection, gives
        /// FillRegion.
        /// </summary>
        private MediaItem.FittingType GetFittingType(int index) {
            switch (index) {
                case 0:
                    return MediaItem.FittingType.FitInRegion;
                case 1:
                    return MediaItem.FittingType.TrimToRegion;
                default:
                    return MediaItem.FittingType.FillRegion;
            }
        }

        /// <summary>
        /// The inverse of the index mapping in InitCommonTransitionMode. Unknown indexes give None.
        /// </summary>
        private MediaItem.TransitionType GetTransitionType(int index) {
            switch (index) {
                case 0:
                    return MediaItem.TransitionType.None;
                case 1:
                    return MediaItem.TransitionType.FadeIn;
                case 2:
                    return MediaItem.TransitionType.BarWipeLeftToRight;
                case 3:
                    return MediaItem.TransitionType.BarWipeTopToBottom;
                default:
                    return MediaItem.TransitionType.None;
            }
        }

        /// <summary>
        /// Closes without writing anything back to the items or settings.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// Set when a Ctrl key goes down, so that the next key press passes through unfiltered (for
        /// shortcuts) and the flag then clears.
        /// </summary>
        bool IsCtrl = false;

        /// <summary>
        /// Filters key presses in the duration boxes. Setting e.Handled to true blocks a key and
        /// false lets it through.
        /// </summary>
        private void VerifyKey(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return)  // Enter
            {
                // Enter does not submit. It only moves focus to the button.
                Keyboard.Focus(btnOkCancel);
                e.Handled = true;
                return;
            }
            // The flag clears after one key, whether or not Ctrl is still held at that point.
            if (IsCtrl) {
                e.Handled = false;
                IsCtrl = false;
                return;
            }
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl) {
                IsCtrl = true;
                e.Handled = false;
                return;
            }
            // 要能打數字；要能用方向建

            if (CommonAPI.VerifyKey(e)) {
                e.Handled = false;
                return;
            }

            // 防止打英文字母
            e.Handled = true;
        }

        /// <summary>
        /// Moves focus to the video duration box so the user can type the number at once.
        /// </summary>
        private void rdoVideoSpecificDuration_Checked(object sender, RoutedEventArgs e) {
            txtVideoDur.Focus();
        }

        /// <summary>
        /// The audio box is enabled only while the specific duration option is checked, and
        /// unchecking disables it again.
        /// </summary>
        private void Radio_EditAudioDur_Checked(object sender, RoutedEventArgs e) {
            txtAudioDur.IsEnabled = true;
            txtAudioDur.Focus();
        }

        private void Radio_EditAudioDur_Unchecked(object sender, RoutedEventArgs e) {
            txtAudioDur.IsEnabled = false;
        }
        
        /// <summary>
        /// Index 0 is crawl, the only effect with a speed. Crawl also hides the duration panel
        /// unless the device profile set TextToWidget.
        /// </summary>
        private void cbx_TxtEffect_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            pnlTextSpeed.Visibility = (this.cbxTextEffect.SelectedIndex == 0) ? 
                System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            if (cbxTextEffect.SelectedIndex == 0 && pnlTextDurationEnableWhenCrawl == false) {
                pnlTextDuration.Visibility = System.Windows.Visibility.Collapsed;
            }
            else {
                // int.TryParse sets dur to 0 when it fails, so 7 is set again. For example,
                // "Default" or "" becomes "7" and "12" stays "12".
                int dur = 7;
                if (int.TryParse(txbTextDuration.Text, out dur) == false) {
                    dur = 7;
                }
                pnlTextDuration.Visibility = System.Windows.Visibility.Visible;
                txbTextDuration.Text = dur.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Stores the picker's custom colors in global settings after the user changes them.
        /// PickColor10 is the only sender type used.
        /// </summary>
        void PickColorButton_ColorDialogCustomsChanged(object sender, RoutedEventArgs e) {
            PickColor10 uc = sender as PickColor10;
            if (null == uc) {return;}

            ManagerService.Settings.ColorDialogCustoms = uc.ColorDialogCustoms;
        }

        /// <summary>
        /// Loads the shared custom colors into the picker before its dialog opens, so every color
        /// button offers the same custom set.
        /// </summary>
        void PickColorButton_ColorDialogOpening(object sender, RoutedEventArgs e) {
            PickColor10 uc = sender as PickColor10;
            if (null == uc) {return;}

            uc.ColorDialogCustoms = ManagerService.Settings.ColorDialogCustoms;
        }

        /// <summary>
        /// Picks a temperature scale from the chosen city. "New York" and "Los Angeles" select
        /// Fahrenheit, and any other selection, including a non-string item or none, selects
        /// Celsius. This overrides the scale loaded from the item.
        /// </summary>
        private void cmbWeatherCity_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (this.cmbWeatherCity.SelectedItem is string) {
                if (this.cmbWeatherCity.SelectedItem.Equals("New York") || this.cmbWeatherCity.SelectedItem.Equals("Los Angeles")) {
                    this.rdoWeatherF.IsChecked = true;
                    return;
                }
            }

            this.rdoWeatherC.IsChecked = true;
        }
    }
}
