/*
 * Models one playlist entry. Its media type is derived from the file extension, and per-type
 * defaults are then applied for fitting, text colours and duration. The duration is kept as a
 * string that is either whole seconds or the AMStringTable.DEFAULT_DURATION sentinel. A path-based
 * constructor runs init, then InitParameters, then UpdateDescription; the two static factories
 * cover video input and built-in widgets, which have no file. Description is rebuilt whenever
 * duration, text settings or widget preferences change, and PropertyChanged is raised only for Seq
 * and Description. Clone rebuilds an item through the same constructors, then copies the fields
 * that matter for its type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Drawing;

using ZennoLix.Panda;
using ZennoLix.Panda.Configuration;
using ZennoLix.Panda.UI;


namespace FenraRia
{
    /// <summary>
    /// 媒體項目
    /// </summary>
    public class MediaItem : INotifyPropertyChanged
    {
        /// <summary>
        /// NoneEffect and None are separate values. The parameterless constructor sets None, while
        /// InitParameters gives text items NoneEffect.
        /// </summary>
        public enum TextEffectType
        {
            Crawl = 0,
            ScrollUp = 1,
            NoneEffect = 2,
            None = 3
        }

        /// <summary>
        /// Speed shows up in a text item's description only when its effect is Crawl; otherwise the
        /// duration is shown instead.
        /// </summary>
        public enum TextSpeed
        {
            Fast = 0,
            Normal = 1,
            Slow = 2,
            None = 3
        }

        public enum FontSize
        {
            Large = 0,
            Average = 1,
            Small = 2
        }

        public enum MediaType
        {
            Other = 0,
            Audio = 1,
            Image = 2,
            PPT = 3,
            Video = 4,
            Text = 5,
            VideoInput = 6,
            BuiltinWidget = 7,
            Widget = 8,
        }

        public enum FittingType
        {
            FitInRegion = 0,

            TrimToRegion = 1,

            FillRegion = 2,

            None = 3
        }

        public enum TransitionType
        {
            None,

            FadeIn,

            BarWipeLeftToRight,

            BarWipeTopToBottom,

            BarWipeRightToLeft,

            BarWipeBottomToTop
        }

        private MediaType m_Type;
        private string m_Description;
        private int m_Seq;
        /// <summary>
        /// Holds whole seconds or DEFAULT_DURATION. Video, audio and file-widget descriptions pass
        /// it through Convert.ToInt32 when it is not the sentinel, so any other value must parse as
        /// an integer there.
        /// </summary>
        private string m_Duration;
        private string m_Filename;
        private TransitionType m_Transition;
        private FittingType m_Fitting;
        private TextSpeed m_TextSpeed;
        /// <summary>
        /// A plain public field: changing it raises no notification and does not refresh
        /// Description.
        /// </summary>
        public FontSize Font;
        private TextEffectType m_TextEffect;
        private Color m_TextFgColor;
        private Color m_TextBgColor;

        /// <summary>
        /// Setting Type alone neither rebuilds Description nor notifies; InitParameters is the path
        /// that sets Type and refreshes together.
        /// </summary>
        public MediaType Type
        {
            get { return m_Type; }
            set
            {
                m_Type = value;
            }
        }

        /// <summary>
        /// VideoInput shares the video icon. BuiltinWidget has no case of its own, so it falls to
        /// the unknown icon along with Other.
        /// </summary>
        public string TypeImage
        {
            get
            {
                switch (Type)
                {
                    case MediaType.Video:
                    case MediaType.VideoInput:
                        return ImageResource.Video.UriSource.ToString();
                    case MediaType.Image:
                        return ImageResource.Image.UriSource.ToString();
                    case MediaType.PPT:
                        return ImageResource.PPT.UriSource.ToString();
                    case MediaType.Audio:
                        return ImageResource.Audio.UriSource.ToString();
                    case MediaType.Text:
                        return ImageResource.TXT.UriSource.ToString();
                    case MediaType.Widget:
                        return ImageResource.Widget.UriSource.ToString();
                    case MediaType.Other:
                    default:
                        return ImageResource.Unknown.UriSource.ToString();
                }
            }
        }

        public int Seq
        {
            get { return m_Seq; }
            set { m_Seq = value; NotifyPropertyChanged("Seq"); }
        }

        /// <summary>
        /// 顯示時間(單位為秒)
        /// </summary>
        public string Duration
        {
            // Calling UpdateDescription here assigns Description, which raises PropertyChanged. A
            // duration change therefore reaches bound views through Description, not through a
            // notification for Duration itself.
            get { return m_Duration; }
            set { m_Duration = value; UpdateDescription(); }
        }

        #region Widget
        private Guid m_WidgetBuiltinId = Guid.Empty;
        /// <summary>
        /// Adding to this dictionary directly skips the description refresh; SetWidgetPreference
        /// performs it.
        /// </summary>
        public Dictionary<string, string> WidgetPreference = new Dictionary<string, string>();
        #endregion

        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; NotifyPropertyChanged("Description"); }
        }

        /// <summary>
        /// Built-in widgets have no file path, so their display name stands in for the file name.
        /// </summary>
        public string Filename
        {
            get
            {
                if (Type == MediaType.BuiltinWidget)
                    return SimpleFilename;
                else
                    return m_Filename;
            }
        }

        public string SimpleFilename
        {
            get
            {
                if (Type == MediaType.VideoInput)
                {
                    // The video input name comes from the application's resource dictionary rather
                    // than from a path.
                    return Application.Current.FindResource("Header.Content.VideoInput").ToString();
                }
                else if (Type == MediaType.BuiltinWidget)
                {
                    // The widget is looked up by its id. A null result yields "Unknown Widget",
                    // and a disabled widget yields a placeholder name instead of its own.
                    Widget w = ManagerService.WidgetProfile[WidgetBuiltinId];
                    if (w == null) return "Unknown Widget";
                    if (w.Disabled) return "Temporary Unsupport Widget";
                    return w.Name;
                }
                else
                {
                    return CommonAPI.SimplePath(m_Filename);
                }
            }
        }

        public TransitionType Transition
        {
            get { return m_Transition; }
            set { m_Transition = value; }
        }

        public FittingType Fitting
        {
            get { return m_Fitting; }
            set { m_Fitting = value; }
        }

        public TextSpeed TxtSpeed
        {
            get { return m_TextSpeed; }
            set { m_TextSpeed = value; UpdateDescription(); }
        }

        public TextEffectType TextEffect
        {
            get { return m_TextEffect; }
            set { m_TextEffect = value; UpdateDescription(); }
        }

        public Color TextFgColor
        {
            get { return m_TextFgColor; }
            set { m_TextFgColor = value; }
        }

        public Color TextBgColor
        {
            get { return m_TextBgColor; }
            set { m_TextBgColor = value; }
        }

        /// <summary>
        /// Default seconds for images and slides, applied only when the duration passed in equals
        /// DEFAULT_DURATION.
        /// </summary>
        const int c_DefaultImageDuration = 7;
        const int c_DefaultSlideDuration = 7;

        /// <summary>
        /// 建構子
        /// </summary>
        public MediaItem()
        {
            m_Duration = "";
            m_Filename = "";
            m_Description = "";
            m_Seq = 0;

            // The text setters below call UpdateDescription, but Type is Other at this point, so
            // those calls reach the default case and leave Description empty.
            Type = MediaType.Other;
            Fitting = FittingType.None;
            TextEffect = TextEffectType.None;
            TxtSpeed = TextSpeed.Normal;

            m_TextFgColor = Color.Transparent;
            m_TextBgColor = Color.Transparent;
        }

        public static MediaItem CreateVideoInputItem()
        {
            MediaItem item = new MediaItem();
            // Video input starts with a 300-second duration.
            item.InitParameters(MediaType.VideoInput);
            return item;
        }

        public static MediaItem CreateBuiltinWidget(Guid id)
        {
            MediaItem item = new MediaItem();
            // The id must be set before InitParameters, because the UpdateDescription call at its
            // end compares WidgetBuiltinId to choose which preference to show.
            item.m_WidgetBuiltinId = id;
            item.InitParameters(MediaType.BuiltinWidget);
            return item;
        }
        public Guid WidgetBuiltinId { get { return m_WidgetBuiltinId; } }

        public string GetWidgetPreference(string key)
        {
            // A missing key gives an empty string instead of an exception.
            if (WidgetPreference.ContainsKey(key)) return WidgetPreference[key];
            return string.Empty;
        }

        /// <summary>
        /// Adds the key or overwrites its value, then refreshes Description, because built-in
        /// widget descriptions are read from these preferences.
        /// </summary>
        public void SetWidgetPreference(string name, string content)
        {
            if (WidgetPreference.ContainsKey(name))
            {
                WidgetPreference[name] = content;
            }
            else
            {
                WidgetPreference.Add(name, content);
            }
            UpdateDescription();
        }


        private void init(string duration, int seq, string path, DeviceType model)
        {
            // The fields are assigned directly, before InitParameters runs, so its
            // DEFAULT_DURATION checks see the caller's duration exactly as passed.
            m_Duration = duration;
            m_Filename = path;
            m_Seq = seq;

            // The extension is lower-cased, so "Photo.JPG" matches ".jpg". An unlisted extension
            // leaves Type as Other, and no description is built.
            string ext = System.IO.Path.GetExtension(path).ToLower();
            switch (ext)
            {
                case ".mp3":
                    InitParameters(MediaType.Audio);
                    break;
                case ".jpg":
                case ".jpeg":
                case ".png":
                case ".bmp":
                    InitParameters(MediaType.Image);
                    break;
                case ".pptx":
                case ".ppt":
                    InitParameters(MediaType.PPT);
                    break;
                case ".wmv":
                case ".mov":
                case ".mp4":
                case ".divx":
                case ".mpg":
                case ".mpeg":
                case ".avi":
                    InitParameters(MediaType.Video);
                    break;
                case ".txt":
                case ".text":
                    // Text is the only type whose defaults depend on the model, so only this case
                    // passes it on.
                    InitParameters(MediaType.Text, model);
                    break;
                case ".wgt":
                    InitParameters(MediaType.Widget);
                    break;
                default:
                    break;
            }
        }

        public MediaItem(string duration, int seq, string path)
        {
            // Without a model, DeviceType.XPR_100 is used.
            init(duration, seq, path, DeviceType.XPR_100);
        }

        public MediaItem(string duration, int seq, string path, DeviceType model)
        {
            init(duration, seq, path, model);
        }

        private void InitParameters(MediaType type)
        {
            InitParameters(type, DeviceType.XPR_100);
        }

        /// <summary>
        /// Sets Type, then the defaults for that type, then rebuilds Description. VideoInput and
        /// BuiltinWidget always overwrite the duration (300 and 30). Image, PPT, Text and Widget
        /// replace it only when it is DEFAULT_DURATION, and Video and Audio keep whatever was
        /// passed.
        /// </summary>
        private void InitParameters(MediaType type, DeviceType model)
        {
            Type = type;
            switch (type)
            {
                case MediaType.Image:
                    Fitting = FittingType.FillRegion;
                    if (m_Duration == AMStringTable.DEFAULT_DURATION)
                        m_Duration = c_DefaultImageDuration.ToString();
                    break;
                case MediaType.PPT:
                    Fitting = FittingType.FillRegion;
                    if (m_Duration == AMStringTable.DEFAULT_DURATION)
                        m_Duration = c_DefaultSlideDuration.ToString();
                    break;
                case MediaType.Video:
                    Fitting = FittingType.FitInRegion;
                    break;
                case MediaType.VideoInput:
                    Fitting = FittingType.FitInRegion;
                    m_Duration = "300";
                    break;
                case MediaType.Text:
                    m_TextFgColor = System.Drawing.Color.White;
                    m_TextBgColor = System.Drawing.Color.Green;

                    // These two setters each call UpdateDescription while Type is already Text,
                    // which builds interim descriptions. The final call at the end of this method
                    // produces the one that remains.
                    TxtSpeed = TextSpeed.Normal;
                    TextEffect = TextEffectType.NoneEffect;
                    Font = FontSize.Average;

                    // Worked example for a text item with duration "Default": on an Android-family
                    // model it becomes "300" when the product code is "posi" and "20" otherwise.
                    // On any other family it becomes "7".
                    if (m_Duration == AMStringTable.DEFAULT_DURATION)
                    {
                        if (DeviceTypeUtility.FamilyOfType(model) == DeviceHardwareFamily.Android)
                        {
                            if (ManagerService.Settings.ProductCode.Equals("posi"))
                            {
                                m_Duration = "300";
                            }
                            else
                            {
                                m_Duration = "20";
                            }
                        }
                        else
                        {
                            m_Duration = "7";
                        }
                    }
                    break;
                case MediaType.Widget:
                    if (m_Duration == AMStringTable.DEFAULT_DURATION)
                        m_Duration = "30";
                    break;
                case MediaType.BuiltinWidget:
                    m_Duration = "30";
                    break;
                case MediaType.Audio:
                    break;
            }

            UpdateDescription();
        }


        /// <summary>
        /// Builds the display text from Type and the current duration or settings. For example,
        /// video "45" gives "&lt;Header.Duration&gt;: 45 sec"; text with Crawl and Normal gives
        /// "Crawl-Normal"; and text with NoneEffect and "7" gives "NoneEffect-7sec". Types with no
        /// case, and built-in widgets whose id matches none of the five known widgets, leave
        /// Description unchanged.
        /// </summary>
        public void UpdateDescription()
        {
            switch (Type)
            {
                case MediaType.VideoInput:
                case MediaType.Video:
                    if (m_Duration == AMStringTable.DEFAULT_DURATION)
                        Description = Application.Current.FindResource("Text.FullDuration") as string;
                    else
                        Description = (Application.Current.FindResource("Header.Duration") as string) + ": " + Convert.ToInt32(m_Duration) + " sec";
                    break;
                case MediaType.Audio:
                    if (m_Duration == AMStringTable.DEFAULT_DURATION)
                        Description = Application.Current.FindResource("Text.FullDuration") as string;
                    else
                        Description = Application.Current.FindResource("Header.Duration") + ": " + Convert.ToInt32(m_Duration) + " sec";
                    break;
                case MediaType.Image:
                    // Images use the raw string without converting it to an integer, unlike video,
                    // audio and file widgets.
                    Description = Application.Current.FindResource("Header.Duration") + ": " + m_Duration + " sec";
                    break;
                case MediaType.Text:
                    {
                        var builder = new System.Text.StringBuilder();
                        builder.Append(TextEffect.ToString() + "-");

                        if (TextEffect == TextEffectType.Crawl)
                            builder.Append(TxtSpeed.ToString());
                        else
                            builder.Append(Duration + "sec");

                        Description = builder.ToString();
                    }
                    break;
                case MediaType.BuiltinWidget:
                    {
                        // Each known built-in widget shows a different preference key as its
                        // description.
                        if (WidgetBuiltinId == ManagerService.WidgetProfile.Weather.Id)
                            Description = GetWidgetPreference("cities");
                        else if (WidgetBuiltinId == ManagerService.WidgetProfile.Twitter.Id)
                            Description = GetWidgetPreference("users");
                        else if (WidgetBuiltinId == ManagerService.WidgetProfile.YahooNews.Id)
                            Description = GetWidgetPreference("topics");
                        else if (WidgetBuiltinId == ManagerService.WidgetProfile.Rss.Id)
                            Description = GetWidgetPreference("urls");
                        else if (WidgetBuiltinId == ManagerService.WidgetProfile.Webpage.Id)
                            Description = GetWidgetPreference("url");
                    }
                    break;
                case MediaType.Widget:
                    Description = Application.Current.FindResource("Header.Duration") + ": " + Convert.ToInt32(m_Duration) + " sec";
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Makes a new instance rather than copying fields wholesale. Video input and built-in
        /// widgets come from their factories, so their Seq starts at 0. Everything else goes
        /// through the path constructor, so Type is derived again from the file's extension. Audio
        /// items receive only what that constructor sets, and PropertyChanged subscribers are not
        /// carried over.
        /// </summary>
        public MediaItem Clone()
        {
            MediaItem item = null;

            if (Type == MediaType.VideoInput)
            {
                item = MediaItem.CreateVideoInputItem();
            }
            else if (Type == MediaType.BuiltinWidget)
            {
                item = CreateBuiltinWidget(this.WidgetBuiltinId);
            }
            else
            {
                item = new MediaItem(Duration, Seq, Filename);
            }

            switch (item.Type)
            {
                case MediaType.Image:
                case MediaType.PPT:
                case MediaType.Video:
                case MediaType.VideoInput:
                    // The backing fields are written directly, so no interim description is built
                    // and no notification is raised; the source's Description is copied as it is.
                    item.m_Fitting = m_Fitting;
                    item.m_Transition = m_Transition;
                    item.m_Duration = m_Duration;
                    item.m_Description = m_Description;
                    break;
                case MediaType.Text:
                    {
                        item.TextFgColor = TextFgColor;
                        item.TextBgColor = TextBgColor;
                        item.TxtSpeed = TxtSpeed;
                        item.TextEffect = TextEffect;
                        item.Font = Font;
                        item.m_Duration = m_Duration;
                        item.m_Description = m_Description;
                        break;
                    }
                case MediaType.BuiltinWidget:
                case MediaType.Widget:
                    {
                        item.m_Duration = m_Duration;
                        // Going through SetWidgetPreference refreshes the clone's description from
                        // the copied preferences.
                        foreach (var wp in this.WidgetPreference)
                            item.SetWidgetPreference(wp.Key, wp.Value);
                        break;
                    }
            }
            return item;
        }

        #region INotifyPropertyChanged 成員
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

    }
}
