/*
 * Runs a dialog for editing the playback settings of a list of media items at once: duration and
 * fitting mode for images, videos and PowerPoint slides, and effect, speed or duration and colors
 * for text. The constructor that takes the list fills the controls from it. Each control shows the
 * value shared by every item of its type, or a neutral value when the items differ. Save reads
 * each visible block into a small parameter struct and checks its duration against a three-second
 * minimum. It then writes the struct back to every item of that type and closes only if every
 * visible block passed. The text duration box and the speed combo are built in code and swapped in
 * when the effect selection changes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Media;
using System.Drawing;
using System;

namespace FenraRia
{
    using DeviceType = ZennoLix.Panda.DeviceType;

    /// <summary>
    /// Interaction logic for W_ItemSetting.xaml
    /// </summary>
    public partial class ItemSetting : Window
    {
        /// <summary>
        /// Smallest duration in seconds that passes validation. For example, "2" is rejected and
        /// "3" is accepted.
        /// </summary>
        private const int minDur = 3;
        /// <summary>
        /// Marker put in a parameter struct when the typed duration failed validation; Save skips
        /// every item of that type and keeps the dialog open.
        /// </summary>
        private const int IllegalDuration = -2;
        /// <summary>
        /// Marker for "no explicit duration". For video items it is written back as the string
        /// "Default", which means the full video length.
        /// </summary>
        private const int DefaultDuration = -1;
        private const int DisabledDuration = 0;//If duration == 0, it means this media item will keep display till next media item reach this zone.

        /// <summary>
        /// Items given to the list constructor; Save writes the chosen settings to each of them by
        /// type.
        /// </summary>
        private List<MediaItem> mItemList;

        /// <summary>
        /// Last values read from each settings block. A block that is collapsed after a failed save
        /// keeps the values from that save, so the next save applies them to its items again.
        /// </summary>
        private VideoImgPPT_Parameters Image_Parameters;
        private VideoImgPPT_Parameters PTT_Parameters;
        private VideoImgPPT_Parameters Video_Parameters;
        private TXT_Parameters Text_Parameters;

        /// <summary>
        /// Built at runtime inside Border_TextEffectParameter: the speed combo when Crawl is
        /// chosen, otherwise the duration box. Each builder sets the other field to null, so at
        /// most one of the two is non-null at a time, and the code that reads them checks for null
        /// first.
        /// </summary>
        ComboBox CbxTxtSpeed;
        TextBox TxtBx_TxtDuration;
        /// <summary>
        /// Duration text carried across effect switches, so a value typed before choosing Crawl
        /// comes back when a duration effect is chosen again.
        /// </summary>
        string TextDuration = string.Empty;
        /// <summary>
        /// Settings shared by image, video and slide blocks; duration holds seconds or one of the
        /// duration marker constants.
        /// </summary>
        private struct VideoImgPPT_Parameters
        {
            public int duration;
            public MediaItem.FittingType mFittingType;
        }

        /// <summary>
        /// Text settings; colors are kept as WPF color strings until they are written back to an
        /// item.
        /// </summary>
        private struct TXT_Parameters
        {
            public int duration;
            public MediaItem.TextEffectType mTextEffect;
            public MediaItem.TextSpeed mTextSpeed;
            public string FGColor;
            public string BGColor;
        }

        public ItemSetting()
        {
            // Shows all three media blocks without reading any items, so no values are filled in.
            InitializeComponent();
            init();
            imgSetting.Visibility = Visibility.Visible;
            videoSetting.Visibility = Visibility.Visible;
            pptSetting.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Sets captions and icons, then adapts the controls to the selected device model. CMP, NMP
        /// and XMP hide the fitting combos. HMP fills the combos and hooks the effect handler. Any
        /// other model gets neither.
        /// </summary>
        private void init()
        {
            this.Title= "Media item settings";
            string_img.Text = "Images";
            img_second.Text = "sec";
            video_second.Text = "sec";
            ppt_gap_sencon.Text = "sec";
            string_video.Text = "Videos";
            string_ppt_slide.Text = "PowerPoint slides";
            string_txt_slide.Text = "Text Ticker";

            Btn_Cancel.Content = "Cancel";
            Btn_Save.Content = "Save changes";
            string_play_item.Text = "Play image for ";
            Radio_VideoDefaultDur.Content = "Play full video length";
            string_play_video_for.Text = "Play video for";
            string_play_slides_for.Text = "show each slide for ";
            string_ppt_gap_dur.Text = "Each slide will display for the duration specified in PowerPoint. If no duration is specified, ";
            imgImageSetting.Source = new BitmapImage(new Uri(CommonInfo.iconImage, UriKind.Relative));
            imgVideoSetting.Source = new BitmapImage(new Uri(CommonInfo.iconVideo, UriKind.Relative));
            imgPPTSetting.Source = new BitmapImage(new Uri(CommonInfo.iconPPT, UriKind.Relative));
            imgTXTSetting.Source = new BitmapImage(new Uri(CommonInfo.iconTXT, UriKind.Relative));
            Tx_TextEffect.Text = "Effect";
            Tx_TextSize.Text = "Size:";
            Tx_TextColor.Text = "Text Color:";
            Tx_BgColor.Text = "Background Color:";
            Btn_TxtColor.Content = "Edit color";
            Btn_BgColor.Content = "Edit color";


           // The effect handler is attached here, before the list constructor calls
           // InitCommonParameters, so selecting an effect there already builds the speed combo or
           // duration box.
           switch (CommonAPI.GetRealModel(CommonInfo.SelectedModel))
            {
                case DeviceType.CMP:
                case DeviceType.NMP:
                case DeviceType.XMP:
                    HideExtraFeatures();
                    break;

                case DeviceType.HMP:
                    InitExtraFeatures();
                    break;
            }
        }
        /// <summary>
        /// The order in which items are added matters: GetTextAffect and GetFittingType turn a
        /// selected index back into an enum value by position, for example index 1 maps to ScrollUp
        /// and to TrimToRegion.
        /// </summary>
        private void InitExtraFeatures()
        {
            cbx_TxtEffect.SelectionChanged += new SelectionChangedEventHandler(cbx_TxtEffect_SelectionChanged);

            cbx_TxtEffect.Items.Add("Crawl through screen");
            cbx_TxtEffect.Items.Add("Scroll up");
            cbx_TxtEffect.Items.Add("No effect");

            cbx_TxtSize.Items.Add("Large");
            cbx_TxtSize.Items.Add("Average");
            cbx_TxtSize.Items.Add("Small");

            CbxImgFitting.Items.Add("Fit inside zone (keep aspect ratio)");
            CbxImgFitting.Items.Add("Fill and trim to zone (keep aspect ratio)");
            CbxImgFitting.Items.Add("Fill zone exactly (does not keep aspect ratio)");

            CbxPPTFitting.Items.Add("Fit inside zone (keep aspect ratio)");
            CbxPPTFitting.Items.Add("Fill and trim to zone (keep aspect ratio)");
            CbxPPTFitting.Items.Add("Fill zone exactly (does not keep aspect ratio)");

            CbxVideoFitting.Items.Add("Fit inside zone (keep aspect ratio)");
            CbxVideoFitting.Items.Add("Fill and trim to zone (keep aspect ratio)");
            CbxVideoFitting.Items.Add("Fill zone exactly (does not keep aspect ratio)");

            // The text parameter area starts empty; cbx_TxtEffect_SelectionChanged fills it once
            // an effect is selected.
            Border_TextEffectParameter.Child = null;
        }
        
        private void HideExtraFeatures()
        {
            CbxImgFitting.Visibility = Visibility.Hidden;
            CbxPPTFitting.Visibility = Visibility.Hidden;
            CbxVideoFitting.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Setup order matters. init adds the combo items and the effect handler.
        /// InitCommonParameters selects values, which builds the runtime text controls. The
        /// parameter structs are then reset, and blocks for absent media types are hidden last.
        /// </summary>
        public ItemSetting(List<MediaItem> items)
        {
            InitializeComponent();
            mItemList = items;
            init();
            InitCommonParameters(items);
            initParameterObjects();
            ShowFunctionBlock();
        }

        /// <summary>
        /// Resets every struct to "default or none"; Save replaces a struct only for blocks that
        /// are visible when it runs.
        /// </summary>
        private void initParameterObjects()
        {
            Image_Parameters.duration = DefaultDuration;
            Image_Parameters.mFittingType = MediaItem.FittingType.None;

            Video_Parameters.duration = DefaultDuration;
            Video_Parameters.mFittingType = MediaItem.FittingType.None;

            PTT_Parameters.duration = DefaultDuration;
            PTT_Parameters.mFittingType = MediaItem.FittingType.None;

            Text_Parameters.duration = DefaultDuration;
            Text_Parameters.mTextEffect = MediaItem.TextEffectType.None;
            Text_Parameters.mTextSpeed = MediaItem.TextSpeed.None;
            Text_Parameters.BGColor = string.Empty;
            Text_Parameters.FGColor = string.Empty;
           
        }

        /// <summary>
        /// Collects which media types occur in the item list, so that blocks for absent types can
        /// be hidden. For example, a list of only images hides the video, slide and text blocks.
        /// </summary>
        private void ShowFunctionBlock()
        {
            bool img = false;
            bool ppt = false;
            bool txt = false;
            bool video = false;
            foreach (MediaItem m in mItemList)
            {
                switch (m.Type)
                {
                    case MediaItem.MediaType.Image: img = true;
                        break;
                    case MediaItem.MediaType.PPT: ppt = true;
                        break;
                    case MediaItem.MediaType.Text: txt = true;
                        break;
                    case MediaItem.MediaType.Video: video = true;
                        break;
                }
            }
            ShowUIBlock(img, ppt, txt, video);
        }

        /// <summary>
        /// Hide the setting blocks of the media types that are not present
        /// </summary>
        private void ShowUIBlock(bool img, bool ppt, bool txt,bool video)
        {
            // Each block is hidden at most once, because the visibility check stops the window
            // height from being reduced twice for the same block. The window shrinks by the hidden
            // block's height, so no empty gap is left.
            if (!img)
            {
                if (imgSetting.Visibility != Visibility.Collapsed)
                {
                    imgSetting.Visibility = Visibility.Collapsed;
                    Height -= imgSetting.Height;
                }
            }
            if (!video)
            {
                if (videoSetting.Visibility != Visibility.Collapsed)
                {
                    videoSetting.Visibility = Visibility.Collapsed;
                    Height -= videoSetting.Height;
                }
            }
            if (!ppt)
            {
                if (pptSetting.Visibility != Visibility.Collapsed)
                {
                    pptSetting.Visibility = Visibility.Collapsed;
                    Height -= pptSetting.Height;
                }
            }
            if (!txt)
            {
                if (txtSetting.Visibility != Visibility.Collapsed)
                {
                    txtSetting.Visibility = Visibility.Collapsed;
                    Height -= txtSetting.Height;
                }
            }
        }
        /// <summary>
        /// Works out the duration shared by all items of one type. The first item's duration is
        /// taken, and any later item that differs clears it. For example, two images at "10" show
        /// "10", while "10" and "15" show an empty box. Only image, video and PPT have a box here.
        /// </summary>
        private void InitCommonDuration(MediaItem.MediaType Type)
        {
            string mTextDuration = "";
            MediaItem.MediaType type = Type;
            TextBox txtBx=null;
            switch (Type)
            {
                case MediaItem.MediaType.Image: txtBx = TxtBx_ImageDur;
                    break;
                case MediaItem.MediaType.Video: txtBx = TxtBx_videoDur;
                    break;
                case MediaItem.MediaType.PPT: txtBx = TxtBx_pptDur;
                    break;
            }

            foreach (MediaItem m in mItemList)
            {
                if (m.Type == type)
                {
                    // An empty string serves both as "not yet set" and as "values differ", so an
                    // item whose duration is itself empty leaves the first non-empty value in
                    // effect.
                    if (mTextDuration == "")
                    {
                        mTextDuration = m.Duration;
                    }
                    else if (mTextDuration != m.Duration)
                    {
                        mTextDuration = "";
                        break;
                    }
                }
            }
           

            if (mTextDuration != "")
            {
                if (Type == MediaItem.MediaType.Video)
                {
                    // For videos, "Default" selects the full-length radio button and leaves the
                    // box empty; an explicit value selects the other radio button, which enables
                    // the box.
                    if (mTextDuration == "Default")
                    {
                        txtBx.Text = "";
                        Radio_VideoDefaultDur.IsChecked = true;
                    }
                   else
                    {
                        txtBx.Text = mTextDuration;
                        ModifyVideoDur.IsChecked = true;
                    }
                }
                else
                {
                    if (mTextDuration == "Default")
                    {
                        // Images and slides have no full-length option, so a "Default" duration is
                        // shown as 7 seconds.
                        txtBx.Text = "7";
                    }
                    else
                    {
                        txtBx.Text = mTextDuration;
                    }
                }
            }
            else
            {
                // When the durations differ or no item has this type, video falls back to full
                // length and the other types show an empty box. An empty image or slide box fails
                // validation on save until a value is typed.
                if (Type == MediaItem.MediaType.Video)
                {
                    txtBx.Text = "";
                    Radio_VideoDefaultDur.IsChecked = true;
                }
                else
                {
                    txtBx.Text = string.Empty;
                }
            }
        }
        /// <summary>
        /// Same pattern as InitCommonDuration, with FittingType.None as the "unset or mixed"
        /// marker. Mixed, absent and FitInRegion values all select index 0, which is "Fit inside
        /// zone".
        /// </summary>
        private void InitCommonFittingMode(MediaItem.MediaType FilterType)
        {
            MediaItem.FittingType Fitting_Type1 = MediaItem.FittingType.None;
            ComboBox CbBox = null;
            switch(FilterType)
            {
                case MediaItem.MediaType.Image : CbBox = CbxImgFitting;
                    break;

                case MediaItem.MediaType.Video: CbBox = CbxVideoFitting;
                    break;

                case MediaItem.MediaType.PPT: CbBox = CbxPPTFitting;
                    break;
            }
            
            foreach (MediaItem m in mItemList)
            {
                if (m.Type == FilterType)
                {
                    if (Fitting_Type1 == MediaItem.FittingType.None)
                    {
                        Fitting_Type1 = m.Fitting;
                    }
                    else if (Fitting_Type1 != m.Fitting)
                    {
                        Fitting_Type1 = MediaItem.FittingType.None;
                        break;
                    }
                }
            }

            switch (Fitting_Type1)
            {
                case MediaItem.FittingType.FitInRegion:
                case MediaItem.FittingType.None:
                    CbBox.SelectedIndex = 0;
                    break;
                case MediaItem.FittingType.TrimToRegion:
                    CbBox.SelectedIndex = 1;
                    break;
                case MediaItem.FittingType.FillRegion:
                    CbBox.SelectedIndex = 2;
                    break;
            }
        }
        /// <summary>
        /// Applies text item settings to the text controls. Each text item overwrites the previous
        /// one, so with several text items the last one's colors and effect are shown. Common
        /// durations and fitting modes are then filled for the other three types.
        /// </summary>
        private void InitCommonParameters(List<MediaItem> items)
        {
            System.Drawing.Color textBgColor = System.Drawing.Color.Transparent;
            System.Drawing.Color textFgColor = System.Drawing.Color.Transparent;
            foreach (MediaItem m in items)
            {
                // Text items are recognised by their media type.
                if(m.Type == MediaItem.MediaType.Text)
                {
                    textBgColor = m.TextBgColor;
                    textFgColor = m.TextFgColor;

                    // Drawing colors are turned into HTML color strings, and WPF parses those back
                    // into its own Color type, so the labels can be painted with a
                    // SolidColorBrush.
                    string htmlBgColor = System.Drawing.ColorTranslator.ToHtml(textBgColor);
                    System.Windows.Media.Color backcolor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(htmlBgColor);

                    string htmlFgColor = System.Drawing.ColorTranslator.ToHtml(textFgColor);
                    System.Windows.Media.Color foColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(htmlFgColor);

                    TextFgColorLabel.Background = new SolidColorBrush(foColor);
                    TextBgColorLabel.Background = new SolidColorBrush(backcolor);
                    
                    // Setting cbx_TxtEffect.SelectedIndex raises SelectionChanged, which builds
                    // the matching runtime control. The null checks below then find that new
                    // control and load the item's speed or duration into it. If the index is
                    // already selected, no event fires and the control from before is reused.
                    switch (m.TextEffect)
                    {
                        case MediaItem.TextEffectType.Crawl:
                            cbx_TxtEffect.SelectedIndex = 0;
                         if (CbxTxtSpeed != null)
                         switch(m.TxtSpeed)
                            {
                                case MediaItem.TextSpeed.Fast: CbxTxtSpeed.SelectedIndex = 0;
                                    break;
                                case MediaItem.TextSpeed.Normal: CbxTxtSpeed.SelectedIndex = 1;
                                    break;
                                case MediaItem.TextSpeed.Slow: CbxTxtSpeed.SelectedIndex = 2;
                                    break;
                            }
                            break;

                        case MediaItem.TextEffectType.ScrollUp:
                            cbx_TxtEffect.SelectedIndex = 1;
                            if (TxtBx_TxtDuration != null)
                            TxtBx_TxtDuration.Text = m.Duration;
                            break;

                        case MediaItem.TextEffectType.NoneEffect:
                            cbx_TxtEffect.SelectedIndex = 2;
                            if (TxtBx_TxtDuration != null)
                            TxtBx_TxtDuration.Text = m.Duration;
                            break;
                    }
                    
                }
            }
            InitCommonDuration(MediaItem.MediaType.Image);
            InitCommonFittingMode(MediaItem.MediaType.Image);

            InitCommonDuration(MediaItem.MediaType.Video);
            InitCommonFittingMode(MediaItem.MediaType.Video);

            InitCommonDuration(MediaItem.MediaType.PPT);
            InitCommonFittingMode(MediaItem.MediaType.PPT);
        }
        
        /// <summary>
        /// Each visible block is read and validated on its own. Items of the types that passed are
        /// updated even when another type fails. The dialog closes with a true result only when no
        /// block failed.
        /// </summary>
        private void btn_Save_Click(object sender, RoutedEventArgs e)
        {
            bool img = true;
            bool ppt = true;
            bool text = true;
            bool video=true;
            if (imgSetting.Visibility == Visibility.Visible)
            {
               Image_Parameters= SaveImageParameters();

                // IllegalDuration is the only failure signal, so any other value, including
                // DefaultDuration, counts as valid.
                if(Image_Parameters.duration == IllegalDuration)
                {
                    img = false;
                }
            }
            if (videoSetting.Visibility ==Visibility.Visible)
            {
                Video_Parameters = SaveVideoParameters();
                if(Video_Parameters.duration == IllegalDuration)
                {
                    video = false;
                }
            }
            
            if (pptSetting.Visibility == Visibility.Visible)
            {
                PTT_Parameters= SavePPTparameters();
                if(PTT_Parameters.duration == IllegalDuration)
                {
                    ppt = false;
                }
            }
            if (txtSetting.Visibility == Visibility.Visible)
            {
                Text_Parameters = SaveTextParameters();
                if(Text_Parameters.duration == IllegalDuration)
                {
                    text = false;
                }
            }

            foreach (MediaItem m in mItemList)
            {
                switch (m.Type)
                {
                    case MediaItem.MediaType.Image:
                        if (img)
                        {
                            UpdateImage_Video_PPT_Parameters(m,Image_Parameters.duration,Image_Parameters.mFittingType);
                        }
                        break;
                    case MediaItem.MediaType.PPT:
                        if (ppt)
                        {
                            UpdateImage_Video_PPT_Parameters(m, PTT_Parameters.duration, PTT_Parameters.mFittingType);
                        }
                        break;
                    case MediaItem.MediaType.Video:
                        // The video overload is used so that DefaultDuration is written back as
                        // "Default" rather than "-1".
                        bool IsVideoItem = true;
                        if (video)
                        {
                            UpdateImage_Video_PPT_Parameters(m, Video_Parameters.duration, Video_Parameters.mFittingType,IsVideoItem);
                        }
                        break;
                    case MediaItem.MediaType.Text:
                        if (text)
                        {
                            UpdateTxtParameters(m, Text_Parameters.mTextEffect, Text_Parameters.mTextSpeed, Text_Parameters.duration, Text_Parameters.BGColor,Text_Parameters.FGColor);
                        }
                        break;
                }
            }


            if (!img || !ppt ||!text ||!video)
            {
                // The negated flags make ShowUIBlock collapse every block whose values were just
                // applied, so only the blocks that failed stay on screen for correction. A block
                // that was already hidden starts with a true flag and stays hidden.
                ShowUIBlock(!img, !ppt, !text,!video);
                System.Windows.MessageBox.Show("The minimum playback duration is 3 seconds.", "Warning",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        /// <summary>
        /// Maps a cbx_TxtEffect index to an effect. Any other index, including -1 when nothing is
        /// selected, gives NoneEffect.
        /// </summary>
        private MediaItem.TextEffectType GetTextAffect(int index)
        {
            switch (index)
            {
                case 0: return MediaItem.TextEffectType.Crawl;
                case 1: return MediaItem.TextEffectType.ScrollUp;
                case 2: return MediaItem.TextEffectType.NoneEffect;
                default: return MediaItem.TextEffectType.NoneEffect;
            }
        }

        /// <summary>
        /// Reads CbxTxtSpeed, which is only non-null while Crawl is selected; SaveTextParameters
        /// calls this only in that case. An index outside 0 to 2 gives Normal.
        /// </summary>
        private MediaItem.TextSpeed GetTextSpeed()
        {
            switch (CbxTxtSpeed.SelectedIndex)
            {
                case 0: return MediaItem.TextSpeed.Fast;
                case 1: return MediaItem.TextSpeed.Normal;
                case 2: return MediaItem.TextSpeed.Slow;
                default: return MediaItem.TextSpeed.Normal;
            }
        }

        /// <summary>
        /// Builds a duration attribute line from the text duration box, using 7 when the box is
        /// empty. For example, "12" gives duration="12" followed by CR LF. The box must exist,
        /// which is only the case while a non-Crawl effect is selected.
        /// </summary>
        private string GetstrTextDurationAttri()
        {
            string strDuration = string.Empty;
            string TextValue = string.Empty;

            if (TxtBx_TxtDuration.Text.Length <= 0)
            {
                TextValue = "7";
            }
            else
            {
                TextValue = TxtBx_TxtDuration.Text;
            }
            strDuration = "duration=\"" + TextValue + "\" \r\n";
            return strDuration;
        }

        private TXT_Parameters SaveTextParameters()
        {
            TXT_Parameters TextParam = new TXT_Parameters();

            TextParam.mTextEffect = GetTextAffect(cbx_TxtEffect.SelectedIndex);

            // Crawl has no duration, so DisabledDuration (0) is stored together with the speed.
            // ScrollUp and no-effect store a validated number of seconds and no speed.
            switch (TextParam.mTextEffect)
            {
                case MediaItem.TextEffectType.Crawl:
                    TextParam.mTextSpeed = GetTextSpeed();
                    TextParam.duration = DisabledDuration;
                    break;
                case MediaItem.TextEffectType.ScrollUp:
                case MediaItem.TextEffectType.NoneEffect:
                    if (IsLegalDuration(TxtBx_TxtDuration.Text))
                    {
                        TextParam.mTextSpeed = MediaItem.TextSpeed.None;
                        TextParam.duration =System.Convert.ToInt32(TxtBx_TxtDuration.Text);
                    }
                    else
                    {
                        TextParam.duration = IllegalDuration;
                        TextParam.mTextSpeed = MediaItem.TextSpeed.None;
                    }
                    break;
            }
            // The label brushes hold the chosen colors. WPF Color.ToString gives the #AARRGGBB
            // form, which UpdateTxtParameters later parses back into ARGB bytes.
            System.Windows.Media.Color backcolor = (((SolidColorBrush)TextBgColorLabel.Background).Color);
            TextParam.BGColor = backcolor.ToString();
            TextParam.FGColor = (((SolidColorBrush)TextFgColorLabel.Background).Color).ToString();
            return TextParam;
        }

        /// <summary>
        /// Index to fitting mode, matching the order in which the combo items were added. Any other
        /// index, including -1 when nothing is selected, gives FillRegion.
        /// </summary>
        private MediaItem.FittingType GetFittingType(int index)
        {
            switch (index)
            {
                case 0:
                    return MediaItem.FittingType.FitInRegion;
                case 1:
                    return MediaItem.FittingType.TrimToRegion;
                case 2:
                    return MediaItem.FittingType.FillRegion;
                default:
                    return MediaItem.FittingType.FillRegion;
            }
        }

        private VideoImgPPT_Parameters SavePPTparameters()
        {
            VideoImgPPT_Parameters PPT_Param = new VideoImgPPT_Parameters();

            // An empty or invalid box gives IllegalDuration, because slides have no default
            // duration to fall back on.
            if (IsLegalDuration(TxtBx_pptDur.Text))
            {
                PPT_Param.duration=System.Convert.ToInt32(TxtBx_pptDur.Text);
            }
            else
            {
                PPT_Param.duration = IllegalDuration;
            }
            PPT_Param.mFittingType = GetFittingType(CbxPPTFitting.SelectedIndex);
            return PPT_Param;
        }

        private VideoImgPPT_Parameters SaveVideoParameters()
        {
            VideoImgPPT_Parameters Video_Param = new VideoImgPPT_Parameters();
            // Full-length is chosen either by the radio button or by an empty box with the custom
            // option selected. Both store DefaultDuration, so only non-empty text is validated.
            if (Radio_VideoDefaultDur.IsChecked == true)
            {
                Video_Param.duration = DefaultDuration;
            }
            else
            {
                if (TxtBx_videoDur.Text.Length <= 0)
                {
                    Video_Param.duration = DefaultDuration;
                }
                else
                {
                    if (IsLegalDuration(TxtBx_videoDur.Text))
                    {
                        Video_Param.duration = System.Convert.ToInt32(TxtBx_videoDur.Text);
                    }
                    else
                    {
                        Video_Param.duration = IllegalDuration;
                    }
                }
            } //end if radio_VideoDefaultDur is Checked

            Video_Param.mFittingType = GetFittingType(CbxVideoFitting.SelectedIndex);
            return Video_Param;
        }

        private VideoImgPPT_Parameters SaveImageParameters()
        {
            VideoImgPPT_Parameters Image_Param = new VideoImgPPT_Parameters();
            //save image duration
            if (IsLegalDuration(TxtBx_ImageDur.Text))
            {
                Image_Param.duration =System.Convert.ToInt32(TxtBx_ImageDur.Text);
            }
            else
            {
                Image_Param.duration = IllegalDuration;
            }

            Image_Param.mFittingType = GetFittingType(CbxImgFitting.SelectedIndex);
            return Image_Param;
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Set by a Ctrl key press, so that the next key is let through without the CommonAPI
        /// filter; this lets shortcuts such as Ctrl+V reach the box.
        /// </summary>
        bool IsCtrl = false;
        /// <summary>
        /// PreviewKeyDown filter for duration boxes; setting e.Handled to true stops the key from
        /// reaching the box.
        /// </summary>
        private void VerifyKey(object sender, KeyEventArgs e)
        {
            // Enter moves focus to the Save button instead of being typed into the box.
            if (e.Key == Key.Enter)
            {
                Keyboard.Focus(Btn_Save);
                e.Handled = true;
                return;
            }
            // The key after Ctrl is always allowed, and the flag is cleared, so only one key per
            // Ctrl press goes past the filter.
            if (IsCtrl)
            {
                e.Handled = false;
                IsCtrl = false;
                return;
            }
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                IsCtrl = true;
                e.Handled = false;
                return;
            }

            // All other keys are accepted or blocked by CommonAPI.VerifyKey.
            if (CommonAPI.VerifyKey(e))
            {
                e.Handled = false;
                return;
            }
            else
            {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// The video duration box can be edited only while the custom duration option is selected.
        /// </summary>
        private void Radio_EditVideoDur_Checked(object sender, RoutedEventArgs e)
        {
            TxtBx_videoDur.IsEnabled = true;
        }

        private void Radio_EditVideoDur_Unchecked(object sender, RoutedEventArgs e)
        {
            TxtBx_videoDur.IsEnabled = false;
        }

        /// <summary>
        /// Chooses the label to edit from the button's name, opens the color picker at that label's
        /// current color and repaints the label only when the picker returns true. The label's
        /// Background must be a SolidColorBrush for the cast to work.
        /// </summary>
        private void BtnColorSelectClick(object sender, RoutedEventArgs e)
        {
            Label mvLabel=null;
            if(((System.Windows.Controls.Control)sender).Name=="Btn_TxtColor")
            {
                mvLabel= this.TextFgColorLabel;
            }
            else if(((System.Windows.Controls.Control)sender).Name=="Btn_BgColor")
            {
                mvLabel = this.TextBgColorLabel;
            }
            ColorPickerDialog colorDialog = new ColorPickerDialog();
            colorDialog.StartingColor = ((SolidColorBrush)mvLabel.Background).Color;
            colorDialog.Owner = this;
            bool? dialogResult = colorDialog.ShowDialog();
            if (dialogResult == true)
            {
                mvLabel.Background = new SolidColorBrush(colorDialog.SelectedColor);
            }
        }

        /// <summary>
        /// Captures the duration typed so far before the parameter area is rebuilt, and uses 7
        /// seconds when nothing was typed. While Crawl was selected the box is null, so the value
        /// captured before that is kept.
        /// </summary>
        private void cbx_TxtEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TxtBx_TxtDuration != null)
            {
                TextDuration = TxtBx_TxtDuration.Text;
            }

            if (TextDuration == "")
            {
                TextDuration = "7";
            }

            // Index 0 is Crawl, which takes a speed instead of a duration; every other index gets
            // a duration box.
            if (cbx_TxtEffect.SelectedIndex == 0)
            {
                LoadCbxSpeed();
            }
            else
            {
                LoadTxtBoxDuration(TextDuration);
            }
        }
        /// <summary>
        /// Replaces the parameter area with a new duration box, filtered by VerifyKey and prefilled
        /// with the given text. It then points TxtBx_TxtDuration at the box and clears CbxTxtSpeed,
        /// so later code sees only the box.
        /// </summary>
        private void LoadTxtBoxDuration(string duration)
        {
            Border_TextEffectParameter.Child = null;
            
            StackPanel durationPanel = new StackPanel();
            durationPanel.Orientation = Orientation.Horizontal;
            TextBlock txtbx_Durationhint = new TextBlock();
            txtbx_Durationhint.Margin = new System.Windows.Thickness(5);
            txtbx_Durationhint.Text = "Duration";

            TextBox txtbxDuration = new TextBox();
            txtbxDuration.Background = System.Windows.Media.Brushes.White;
            txtbxDuration.Width = 50;
            txtbxDuration.PreviewKeyDown += new KeyEventHandler(VerifyKey);
            txtbxDuration.Text = duration;

            TxtBx_TxtDuration= txtbxDuration;
            CbxTxtSpeed = null;

            durationPanel.Children.Add(txtbx_Durationhint);
            durationPanel.Children.Add(txtbxDuration);
            Border_TextEffectParameter.Child = durationPanel;
        }
        /// <summary>
        /// Replaces the parameter area with a new speed combo set to Normal, and clears
        /// TxtBx_TxtDuration so later code sees only the combo.
        /// </summary>
        private void LoadCbxSpeed()
        {
            Border_TextEffectParameter.Child = null;
            ComboBox CbxSpeed = new ComboBox();
            CbxSpeed.Items.Add("Fast");
            CbxSpeed.Items.Add("Normal");
            CbxSpeed.Items.Add("Slow");
            CbxSpeed.SelectedIndex = 1;
            CbxTxtSpeed = CbxSpeed;
            TxtBx_TxtDuration = null;
            CbxSpeed.VerticalAlignment = VerticalAlignment.Center;
            Border_TextEffectParameter.Child = CbxSpeed;
        }

        /// <summary>
        /// A duration is legal when it is not empty, has only ASCII digits and is at least minDur.
        /// For example, "" fails, "-5" and " 5" fail on the character check, "2" fails the minimum,
        /// and "10" passes. Because of the digit check, the conversion below never sees a sign or
        /// spaces.
        /// </summary>
        private bool IsLegalDuration(string duration)
        {
            if (duration.Length < 1)
            {
                return false;
            }
            foreach (char c in duration)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            if (System.Convert.ToInt32(duration) < minDur)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Overload for images and slides, whose durations are always written as a plain number.
        /// </summary>
        private void UpdateImage_Video_PPT_Parameters(MediaItem t, int dur, MediaItem.FittingType Fittype)
        {
            UpdateImage_Video_PPT_Parameters(t, dur, Fittype, false);
        }

        /// <summary>
        /// Writes the duration and fitting mode to one item. Only for videos is DefaultDuration
        /// written as "Default"; for the other types the number is written as it is.
        /// UpdateDescription is called last so the item's description reflects the new values.
        /// </summary>
        private void UpdateImage_Video_PPT_Parameters(MediaItem t, int dur, MediaItem.FittingType Fittype,bool IsVideoItem)
        {
            if (IsVideoItem)
            {
                if (dur == DefaultDuration)
                {
                    t.Duration = "Default";
                }
                else
                {
                    t.Duration = dur.ToString();
                }
            }
            else
                t.Duration = dur.ToString();

            t.Fitting = Fittype;
            t.UpdateDescription();
        }

        /// <summary>
        /// Writes text settings to one item. Crawl stores its speed and the duration "N/A". Other
        /// effects store the number of seconds and clear the speed.
        /// </summary>
        private void UpdateTxtParameters(MediaItem t, MediaItem.TextEffectType Effect, MediaItem.TextSpeed speed, int duration, string bgColor,string fgColor)
        {
            t.TextEffect = Effect;
            if (Effect == MediaItem.TextEffectType.Crawl)
            {
                t.TxtSpeed = speed;
                t.Duration = "N/A";
            }
            else
            {
                t.Duration = duration.ToString();
                t.TxtSpeed = MediaItem.TextSpeed.None;
            }
            // Each color string is parsed into four bytes, which are passed to FromArgb in the
            // order alpha, red, green, blue.
            byte[] bgColorArr = CommonAPI.GetArgb(bgColor);
            t.TextBgColor = System.Drawing.Color.FromArgb(bgColorArr[0], bgColorArr[1], bgColorArr[2], bgColorArr[3]);

            byte[] fgColorArr= CommonAPI.GetArgb(fgColor);
            t.TextFgColor = System.Drawing.Color.FromArgb(fgColorArr[0], fgColorArr[1], fgColorArr[2], fgColorArr[3]);
            t.UpdateDescription();
        }
       

    }
}
