/*
 * Converts between the playback engine's timeslot model and an editor model of a screen layout. A
 * Layout holds Region rectangles, given as fractions of the screen, plus a button mode and an
 * audience mode, and each Region carries flags for the content kinds it accepts.
 * Layout.ConvertFromTimeslot and Region.ConvertFromTaskRegion read a timeslot in, while
 * ConvertToTimeslotMode, GpioBeginTypeToTask and Region.NewTimeslotChild write the mode, trigger
 * and child rectangles back. PlaylistContainer keeps one UIPlaylist per pair of region and start
 * trigger (Auto, a numbered external button, or Audience), filled either empty from a Layout or
 * from a timeslot's children, and tracks which pair is selected. Regions are matched by
 * Region.IsSame, which allows a tolerance of 0.05 on each coordinate instead of requiring
 * equality.
 */
#region Import Namespace
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


#endregion

namespace FenraRia.UI.ProgramSchedule
{
    /// <summary>
    /// 一個播放之版面配置
    /// </summary>
    public class Layout
    {
        /// <summary>
        /// Position in this array is the button number: index 0 is Auto and indexes 1 to 12 are
        /// ExternalGpio1 to ExternalGpio12, which both IndexToGpioBeginType and GpioBeginTypeToTask
        /// rely on.
        /// </summary>
        private static ZennoLix.Panda.ChannelBeginType[] gpioArray = new ZennoLix.Panda.ChannelBeginType[] {
                    ZennoLix.Panda.ChannelBeginType.Auto,
                    ZennoLix.Panda.ChannelBeginType.ExternalGpio1, ZennoLix.Panda.ChannelBeginType.ExternalGpio2, ZennoLix.Panda.ChannelBeginType.ExternalGpio3,
                    ZennoLix.Panda.ChannelBeginType.ExternalGpio4, ZennoLix.Panda.ChannelBeginType.ExternalGpio5, ZennoLix.Panda.ChannelBeginType.ExternalGpio6,
                    ZennoLix.Panda.ChannelBeginType.ExternalGpio7, ZennoLix.Panda.ChannelBeginType.ExternalGpio8, ZennoLix.Panda.ChannelBeginType.ExternalGpio9,
                    ZennoLix.Panda.ChannelBeginType.ExternalGpio10, ZennoLix.Panda.ChannelBeginType.ExternalGpio11, ZennoLix.Panda.ChannelBeginType.ExternalGpio12
                };
        /// <summary>
        /// Only the Layout(Guid) constructor sets this; ConvertFromTimeslot and Clone leave it at
        /// Guid.Empty.
        /// </summary>
        private Guid m_uuid = System.Guid.Empty;
        /// <summary>
        /// ConvertFromTimeslot does not fill Width or Height, so a layout read from a timeslot
        /// reports 0 by 0.
        /// </summary>
        public int Width = 0;
        public int Height = 0;
        public string ImagePATH = string.Empty;
        /// <summary>
        /// Button mode; together with Audience it picks the TimeSlotMode in ConvertToTimeslotMode
        /// and decides which button playlists PlaylistContainer.LoadLayout creates.
        /// </summary>
        public GpioMode GpioMode = GpioMode.None;
        /// <summary>
        /// Typed as GpioMode, but only None and LoopAndBreak are set or tested in this code;
        /// LoopAndBreak means the layout has audience-triggered playlists.
        /// </summary>
        public GpioMode Audience = GpioMode.None;

        /// <summary>
        /// 所有的Region
        /// </summary>
        private List<Region> m_RegionList = new List<Region>();

        #region Public Function

        /// <summary>
        /// Builds the editor model of a slot's layout: each task region is converted, those that
        /// convert to null are skipped, the rest are sorted, then the slot mode is split into a
        /// button mode and an audience mode. Width, Height and uuid are not set.
        /// </summary>
        public static Layout ConvertFromTimeslot(ZennoLix.Panda.Task.TimeSlot slot)
        {
            Layout retval = new Layout();

            Region r = null;
            foreach (ZennoLix.Panda.Task.Region child in slot.Layout.Regions)
            {
                r = Region.ConvertFromTaskRegion(child);
                if (r != null)
                    retval.AddRegion(r);
            }
            // Puts the regions in RegionComparer order, largest area first, whatever order the
            // slot listed them in.
            retval.Sort();
            switch (slot.Mode)
            {
                case ZennoLix.Panda.Task.TimeSlotMode.GpioOnceInterruptible:
                    retval.GpioMode = GpioMode.OnceThenBack;
                    break;
                case ZennoLix.Panda.Task.TimeSlotMode.GpioOnceNoneInterruptible:
                    retval.GpioMode = GpioMode.OnceThenBackNonInterrupt;
                    break;
                // The two trigger-when-audience modes also set Audience to LoopAndBreak;
                // ConvertToTimeslotMode gets the same slot mode back from the button mode alone,
                // so the round trip holds.
                case ZennoLix.Panda.Task.TimeSlotMode.GpioOnceInterruptibleTriggerWhenAudience:
                    retval.GpioMode = GpioMode.OnceThenBackTriggerWhenAudience;
                    retval.Audience = GpioMode.LoopAndBreak;
                    break;
                case ZennoLix.Panda.Task.TimeSlotMode.GpioOnceNoneInterruptibleTriggerWhenAudience:
                    retval.GpioMode = GpioMode.OnceThenBackNonInterruptTriggerWhenAudience;
                    retval.Audience = GpioMode.LoopAndBreak;
                    break;
                case ZennoLix.Panda.Task.TimeSlotMode.GpioLoop:
                    retval.GpioMode = GpioMode.LoopAndBreak;
                    break;
                // AudienceLoop sets only Audience; Loop and any other mode fall to default and
                // leave both modes at None.
                case ZennoLix.Panda.Task.TimeSlotMode.AudienceLoop:
                    retval.Audience = GpioMode.LoopAndBreak;
                    break;
                default:
                    break;
            }

            return retval;
        }

        /// <summary>
        /// The counterpart of ConvertFromTimeslot: the editor's button and audience modes give the
        /// slot's mode. Both None give Loop.
        /// </summary>
        public static ZennoLix.Panda.Task.TimeSlotMode ConvertToTimeslotMode(GpioMode gpioMode, GpioMode audience)
        {
            // The button mode wins: the audience mode is looked at only when the button mode is
            // None or another value not listed here. For example OnceThenBack with audience
            // LoopAndBreak gives GpioOnceInterruptible, and the audience part is dropped.
            switch (gpioMode)
            {
                case GpioMode.OnceThenBack:
                    return ZennoLix.Panda.Task.TimeSlotMode.GpioOnceInterruptible;
                case GpioMode.OnceThenBackNonInterrupt:
                    return ZennoLix.Panda.Task.TimeSlotMode.GpioOnceNoneInterruptible;
                case GpioMode.OnceThenBackTriggerWhenAudience:
                    return ZennoLix.Panda.Task.TimeSlotMode.GpioOnceInterruptibleTriggerWhenAudience;
                case GpioMode.OnceThenBackNonInterruptTriggerWhenAudience:
                    return ZennoLix.Panda.Task.TimeSlotMode.GpioOnceNoneInterruptibleTriggerWhenAudience;
                case GpioMode.LoopAndBreak:
                    return ZennoLix.Panda.Task.TimeSlotMode.GpioLoop;
                default:
                    return audience == GpioMode.LoopAndBreak ? ZennoLix.Panda.Task.TimeSlotMode.AudienceLoop : ZennoLix.Panda.Task.TimeSlotMode.Loop;
            }
        }

        /// <summary>
        /// The counterpart of the mapping in PlaylistContainer.LoadTimeslot: buttons 1 to 6 are
        /// saved as Hgpio1 to Hgpio6; every other trigger is saved as it stands.
        /// </summary>
        public static ZennoLix.Panda.ChannelBeginType GpioBeginTypeToTask(ZennoLix.Panda.ChannelBeginType beginType)
        {
            // Hgpio1 to Hgpio6 line up with gpioArray indexes 1 to 6.
            ZennoLix.Panda.ChannelBeginType[] hgpio = new ZennoLix.Panda.ChannelBeginType[] {
                    ZennoLix.Panda.ChannelBeginType.Hgpio1, ZennoLix.Panda.ChannelBeginType.Hgpio2, ZennoLix.Panda.ChannelBeginType.Hgpio3,
                    ZennoLix.Panda.ChannelBeginType.Hgpio4, ZennoLix.Panda.ChannelBeginType.Hgpio5, ZennoLix.Panda.ChannelBeginType.Hgpio6
                };
            // Example: ExternalGpio3 sits at index 3, so hgpio[2], Hgpio3, is returned. Auto
            // (index 0), ExternalGpio7 to ExternalGpio12 (7 to 12) and values not in gpioArray
            // (IndexOf gives -1) fail the range test and come back unchanged.
            int idx = Array.IndexOf(gpioArray, beginType);
            if (1 <= idx && idx <= hgpio.Length)
                return hgpio[idx - 1];
            return beginType;
        }

        /// <summary>
        /// Turns a button number into its trigger: 1 gives ExternalGpio1 and 12 gives
        /// ExternalGpio12, while 0, negative numbers and 13 or more give Auto.
        /// </summary>
        public static ZennoLix.Panda.ChannelBeginType IndexToGpioBeginType(int idx)
        {
            if (1 <= idx && idx < gpioArray.Length)
                return gpioArray[idx];
            else
                return ZennoLix.Panda.ChannelBeginType.Auto;
        }

        public Guid uuid { get { return this.m_uuid; } }

        /// <summary>
        /// A fresh array is built on each call, so callers cannot add or remove regions through it,
        /// though the Region objects in it are the same ones and can be changed.
        /// </summary>
        public Region[] RegionList { get { return this.m_RegionList.ToArray(); } }

        /// <summary>
        /// Builds a throwaway array through RegionList just to read its length.
        /// </summary>
        public int RegionCount { get { return this.RegionList.Length; } }

        #endregion

        #region Constructors

        public Layout() { }

        public Layout(Guid uuid)
        {
            this.m_uuid = uuid;
        }

        #endregion

        /// <summary>
        /// Copies the size and a new list holding the same Region objects, so changing a region
        /// through the clone also changes it here; uuid, ImagePATH, GpioMode and Audience keep
        /// their defaults in the clone.
        /// </summary>
        public Layout Clone()
        {
            Layout clonePL = new Layout();
            clonePL.Width = this.Width;
            clonePL.Height = this.Height;
            clonePL.m_RegionList = new List<Region>(this.RegionList);
            return clonePL;
        }

        /// <summary>
        /// No check for duplicates: LoadLayout uses each Region object as part of a dictionary key,
        /// so one object added twice makes LoadLayout throw.
        /// </summary>
        public void AddRegion(Region NewRegion)
        {
            this.m_RegionList.Add(NewRegion);
        }

        /// <summary>
        /// List.IndexOf matches by reference here, since Region does not override Equals, not by
        /// IsSame; gives -1 when absent.
        /// </summary>
        public int IndexOf(Region NewRegion)
        {
            return this.m_RegionList.IndexOf(NewRegion);
        }

        /// <summary>
        /// Checks run cheapest first: region counts, widget support, a region-by-region match, then
        /// both modes. The match only asks that each region here has some IsSame partner there, so
        /// with regions A and A' (IsSame to A) here and A and C there, both match A and the result
        /// can still be true.
        /// </summary>
        public Boolean IsSame(Layout TargetLayout)
        {
            if (this.m_RegionList.Count != TargetLayout.m_RegionList.Count)
                return false;

            if (this.IsSupportWidget() != TargetLayout.IsSupportWidget())
                return false;

            Boolean RegionMatch = false;

            foreach (Region myRegion in this.RegionList)
            {
                RegionMatch = false;
                foreach (Region TargetRegion in TargetLayout.RegionList)
                {
                    if (myRegion.IsSame(TargetRegion))
                    {
                        RegionMatch = true;
                        break;
                    }
                }

                if (RegionMatch == false)
                    return false;
            }
            if (this.GpioMode != TargetLayout.GpioMode)
                return false;
            if (this.Audience != TargetLayout.Audience)
                return false;
            return true;
        }

        /// <summary>
        /// List.Sort is not stable, so regions equal in area, Start_X and Start_Y may swap places.
        /// </summary>
        public void Sort()
        {
            RegionComparer c = new RegionComparer();
            this.m_RegionList.Sort(c);
        }

        /// <summary>
        /// True as soon as any region accepts widgets; an empty layout gives false.
        /// </summary>
        public Boolean IsSupportWidget()
        {
            foreach (Region region in this.RegionList)
            {
                if (region.ContentSupported.Widget)
                    return true;
            }

            return false;
        }
    }

    /// <summary>
    /// 一個versionn上的region
    /// </summary>
    public class Region
    {
        /// <summary>
        /// Start_X and Start_Y are fractions of the screen as well; NewTimeslotChild multiplies all
        /// four by the pixel width or height.
        /// </summary>
        public double Start_X = 0;						//X位置
        public double Start_Y = 0;						//Y位置
        public double WidthRatio = 0;					//Width比例, [0,1.0f]
        public double HeightRatio = 0;					//Height比例, [0,1.0f]
        /// <summary>
        /// Written to the task region by NewTimeslotChild but not read back by
        /// ConvertFromTaskRegion, so a region read from a timeslot has z-index 0.
        /// </summary>
        public int Z_index = 0;
        /// <summary>
        /// Read only by UIPlaylist.IsSame, where two playlists also match when their regions share
        /// the same non-null Class; ConvertFromTaskRegion leaves it null.
        /// </summary>
        public string Class = null;
        
        /// <summary>
        /// 哪些型態內容是可以支援的
        /// </summary>
        public ContentFilter ContentSupported = new ContentFilter(false, false, false, false, false);
        public string ImagePATH = string.Empty;						//Region背景圖檔路徑

        #region Struct

        public struct ContentFilter
        {
            public bool Text;
            public bool Image;
            public bool Video;
            public bool Audio;
            public bool Widget;
            /// <summary>
            /// The parameters run Audio, Video, Image, Text, Widget, not in field order, so
            /// positional calls must follow this order.
            /// </summary>
            public ContentFilter(bool bAudio, bool bVideo, bool bImage, bool bText, bool bWidget)
            {
                Audio = bAudio;
                Text = bText;
                Image = bImage;
                Video = bVideo;
                Widget = bWidget;
            }
        }

        #endregion

        #region Public Static Function

        /// <summary>
        /// A null input gives null, which ConvertFromTimeslot and LoadTimeslot treat as a region to
        /// skip. Each flag is set only when its meta value is exactly "yes".
        /// </summary>
        public static Region ConvertFromTaskRegion(ZennoLix.Panda.Task.Region region)
        {
            if (region == null) return null;

            Region retval = new Region(region.XRatio, region.YRatio, region.WidthRatio, region.HeightRatio);
            if (region.GetMetaValue("_imageSupport") == "yes")
                retval.ContentSupported.Image = true;
            if (region.GetMetaValue("_videoSupport") == "yes")
                retval.ContentSupported.Video = true;
            if (region.GetMetaValue("_textSupport") == "yes")
                retval.ContentSupported.Text = true;
            if (region.GetMetaValue("_audioSupport") == "yes")
                retval.ContentSupported.Audio = true;
            if (region.GetMetaValue("_widgetSupport") == "yes")
                retval.ContentSupported.Widget = true;

            // doNothing is true when at least one of audio, video, image or text was marked. If
            // none was, the region is opened to audio, image and video but not text: a region with
            // only _widgetSupport ends with Widget, Audio, Image and Video true and Text false.
            bool doNothing = retval.ContentSupported.Audio ||
                retval.ContentSupported.Video ||
                retval.ContentSupported.Image ||
                retval.ContentSupported.Text;
            
            if (!doNothing)
            {
                retval.ContentSupported.Audio = true;
                retval.ContentSupported.Image = true;
                retval.ContentSupported.Video = true;
            }

            return retval;
        }

        /// <summary>
        /// The counterpart of ConvertFromTaskRegion: a child of the slot on this region's area of a
        /// screen of the given size, with its z-index and the region's content flags as metas.
        /// Convert.ToInt32 rounds halves to the nearest even number, so 960.5 becomes 960.
        /// </summary>
        public ZennoLix.Panda.Task.TimeslotChild NewTimeslotChild(ZennoLix.Panda.Task.TimeSlot slot, System.Drawing.Size size)
        {
            // Example on a 1920 by 1080 screen: Start_X 0.25 and WidthRatio 0.5 give x 480 and
            // width 960.
            ZennoLix.Panda.Task.TimeslotChild child = slot.NewChild(Convert.ToInt32(Start_X * size.Width), Convert.ToInt32(Start_Y * size.Height),
                Convert.ToInt32(WidthRatio * size.Width), Convert.ToInt32(HeightRatio * size.Height));
            child.Region.ZIndex = Z_index;
            // Only true flags are written; a region with no flags gets no metas and is read back
            // by ConvertFromTaskRegion with audio, image and video on.
            if (ContentSupported.Image)
                child.Region.SetMetaValue("_imageSupport", "yes");
            if (ContentSupported.Text)
                child.Region.SetMetaValue("_textSupport", "yes");
            if (ContentSupported.Video)
                child.Region.SetMetaValue("_videoSupport", "yes");
            if (ContentSupported.Audio)
                child.Region.SetMetaValue("_audioSupport", "yes");
            if (ContentSupported.Widget)
                child.Region.SetMetaValue("_widgetSupport", "yes");
            return child;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Z_index stays 0, Class null and every content flag false until set.
        /// </summary>
        public Region(double X, double Y, double Width, double Height)
        {
            this.Start_X = X;
            this.Start_Y = Y;
            this.WidthRatio = Width;
            this.HeightRatio = Height;
        }

        #endregion
        
        #region Comman Function
        /// <summary>
        /// Neither setter clamps the values to [0,1] or checks them against each other.
        /// </summary>
        public void SetSize(double width, double height)
        {
            WidthRatio = width;
            HeightRatio = height;
        }
        public void SetStart(double X, double Y)
        {
            Start_X = X;
            Start_Y = Y;
        }
        /// <summary>
        /// 判定是否相同Region
        /// </summary>
        public Boolean IsSame(Region r)
        {
            // A null partner never counts as the same region.
            if (r == null) return false;
            
            // Position and size may each differ by less than 0.05 of the screen: WidthRatio 0.50
            // against 0.54 matches, against 0.56 it does not. Text and Image flags are not
            // compared, so a text-only and an image-only region in the same place count as the
            // same.
            if (
                Math.Abs(this.WidthRatio - r.WidthRatio) < 0.05 &&
                Math.Abs(this.HeightRatio - r.HeightRatio) < 0.05 &&
                Math.Abs(this.Start_X - r.Start_X) < 0.05 &&
                Math.Abs(this.Start_Y - r.Start_Y) < 0.05 &&
                this.ContentSupported.Audio == r.ContentSupported.Audio &&
                this.ContentSupported.Video == r.ContentSupported.Video &&
                this.ContentSupported.Widget == r.ContentSupported.Widget
            )
            {
                return true;
            }

            return false;
        }

        #endregion

    }

    /// <summary>
    /// A region's list of media items for one start trigger; Auto is the trigger when the
    /// constructor is given none.
    /// </summary>
    public class UIPlaylist : List<MediaItem>
    {
        public Region Region;
        public ZennoLix.Panda.ChannelBeginType ChannelBeginType = ZennoLix.Panda.ChannelBeginType.Auto;

        public UIPlaylist(Region region)
        {
            this.Region = region;
        }

        public UIPlaylist(Region region, ZennoLix.Panda.ChannelBeginType index)
        {
            this.Region = region;
            this.ChannelBeginType = index;
        }

        #region public functions

        /// <summary>
        /// Empties this list first, then appends item.Clone() of each given item in the source
        /// order; MediaItem.Clone decides how deep each copy goes.
        /// </summary>
        public void SetPlaylist(UIPlaylist Itemlist)
        {
            this.Clear();
            foreach (MediaItem item in Itemlist)
                this.Add(item.Clone());
        }

        /// <summary>
        /// Playlists match only with equal triggers, and then either when the regions pass
        /// Region.IsSame or when both regions carry the same non-null Class, even if their areas
        /// differ.
        /// </summary>
        public bool IsSame(UIPlaylist pl)
        {
            return this.ChannelBeginType == pl.ChannelBeginType && (this.Region.IsSame(pl.Region) || (this.Region.Class != null && this.Region.Class == pl.Region.Class));
        }

        #endregion
    }

    public partial class PlaylistContainer
    {
        /// <summary>
        /// Dictionary key. Under default struct equality Region is compared by reference and Begin
        /// by value, so IsSame-equal but distinct Region objects make different keys; GetUIPlaylist
        /// therefore scans the map with IsSame instead of looking the key up.
        /// </summary>
        private struct RegionInfo
        {
            public Region Region;
            public ZennoLix.Panda.ChannelBeginType Begin;

            public RegionInfo(Region region, ZennoLix.Panda.ChannelBeginType begin)
            {
                this.Region = region;
                this.Begin = begin;
            }
        }

        /// <summary>
        /// Slice gives TrimToRegion and Fill gives FillRegion; Meet and any unlisted value share
        /// the default branch and give FitInRegion.
        /// </summary>
        private static MediaItem.FittingType GetUIDisplayMode(ZennoLix.Panda.Task.DisplayMode type)
        {
            switch (type)
            {
                case ZennoLix.Panda.Task.DisplayMode.Slice:
                    return MediaItem.FittingType.TrimToRegion;
                default:
                case ZennoLix.Panda.Task.DisplayMode.Meet:
                    return MediaItem.FittingType.FitInRegion;
                case ZennoLix.Panda.Task.DisplayMode.Fill:
                    return MediaItem.FittingType.FillRegion;
            }
        }

        /// <summary>
        /// Only the three named transitions carry over; any other engine transition becomes None.
        /// </summary>
        private static MediaItem.TransitionType GetUITransition(ZennoLix.Panda.Task.TransitionType type)
        {
            switch (type)
            {
                case ZennoLix.Panda.Task.TransitionType.FadeIn:
                    return MediaItem.TransitionType.FadeIn;
                case ZennoLix.Panda.Task.TransitionType.BarWipeLeftToRight:
                    return MediaItem.TransitionType.BarWipeLeftToRight;
                case ZennoLix.Panda.Task.TransitionType.BarWipeTopToButtom:
                    return MediaItem.TransitionType.BarWipeTopToBottom;
                default:
                    return MediaItem.TransitionType.None;
            }
        }

        /// <summary>
        /// The engine's Scroll is shown as ScrollUp; any effect other than Crawl and Scroll becomes
        /// NoneEffect.
        /// </summary>
        private static MediaItem.TextEffectType GetUITextEffect(ZennoLix.Panda.Task.TextEffect effect)
        {
            switch (effect)
            {
                case ZennoLix.Panda.Task.TextEffect.Crawl:
                    return MediaItem.TextEffectType.Crawl;
                case ZennoLix.Panda.Task.TextEffect.Scroll:
                    return MediaItem.TextEffectType.ScrollUp;
                default:
                    return MediaItem.TextEffectType.NoneEffect;
            }
        }

        /// <summary>
        /// Unlisted speeds fall back to Normal; GetEngineTextSpeed is the inverse with the same
        /// fallback, so Fast, Normal and Slow round-trip.
        /// </summary>
        private static MediaItem.TextSpeed GetUITextSpeed(ZennoLix.Panda.Task.TextSpeed speed)
        {
            switch (speed)
            {
                case ZennoLix.Panda.Task.TextSpeed.Fast:
                    return MediaItem.TextSpeed.Fast;
                default:
                case ZennoLix.Panda.Task.TextSpeed.Normal:
                    return MediaItem.TextSpeed.Normal;
                case ZennoLix.Panda.Task.TextSpeed.Slow:
                    return MediaItem.TextSpeed.Slow;
            }
        }

        private static ZennoLix.Panda.Task.TextSpeed GetEngineTextSpeed(MediaItem.TextSpeed speed)
        {
            switch (speed)
            {
                case MediaItem.TextSpeed.Fast:
                    return ZennoLix.Panda.Task.TextSpeed.Fast;
                default:
                case MediaItem.TextSpeed.Normal:
                    return ZennoLix.Panda.Task.TextSpeed.Normal;
                case MediaItem.TextSpeed.Slow:
                    return ZennoLix.Panda.Task.TextSpeed.Slow;
            }
        }

        /// <summary>
        /// Together with m_SelectChannelBeginType this is the selected pair that the parameterless
        /// GetUIPlaylist reads.
        /// </summary>
        private Region m_SelectRegion = null;
        private ZennoLix.Panda.ChannelBeginType m_SelectChannelBeginType = ZennoLix.Panda.ChannelBeginType.Auto;
        /// <summary>
        /// Holds one playlist per region and start trigger.
        /// </summary>
        private Dictionary<RegionInfo, UIPlaylist> m_PlaylistMap = new Dictionary<RegionInfo, UIPlaylist>();
        /// <summary>
        /// Set by LoadLayout and LoadTimeslot; _clear resets only this button mode, not the
        /// audience mode.
        /// </summary>
        private GpioMode m_SelectGpioMode = GpioMode.None;
        private GpioMode m_SelectAudienceMode = GpioMode.None;

        /// <summary>
        /// A new list on each call, in the dictionary's enumeration order; the UIPlaylist objects
        /// in it are the live ones.
        /// </summary>
        public List<UIPlaylist> MyPlaylist
        {
            get { return new List<UIPlaylist>(this.m_PlaylistMap.Values); }
        }

        public Region SelectRegion
        {
            get { return this.m_SelectRegion; }
            // The selection is cleared first and the trigger reset to Auto, so assigning a region,
            // even the current one, drops back to its Auto playlist. GetUIPlaylist returns null
            // only for null, so null leaves nothing selected; any other region is kept, and if no
            // key matches it an Auto playlist is created and added to the map as a side effect.
            set
            {
                m_SelectRegion = null;
                m_SelectChannelBeginType = ZennoLix.Panda.ChannelBeginType.Auto;

                UIPlaylist pl = GetUIPlaylist(value, ZennoLix.Panda.ChannelBeginType.Auto);
                if (pl == null)
                    return;

                m_SelectRegion = value;
            }
        }

        public ZennoLix.Panda.ChannelBeginType SelectedChannelBeginType
        {
            get { return this.m_SelectChannelBeginType; }
            // Ignored while no region is selected. Otherwise GetUIPlaylist makes sure the selected
            // region has an Auto playlist; the new trigger is not checked against the map, so a
            // later parameterless GetUIPlaylist creates its playlist if missing.
            set
            {
                UIPlaylist pl = GetUIPlaylist(m_SelectRegion, ZennoLix.Panda.ChannelBeginType.Auto);
                if (pl == null)
                    return;

                m_SelectChannelBeginType = value;
            }
        }

        public GpioMode SelectedGpioMode { get { return m_SelectGpioMode; } }
        public GpioMode SelectedAudienceMode { get { return m_SelectAudienceMode; } }

        /// <summary>
        /// A region appears in the keys once per trigger. The loops drop from l2 every entry after
        /// index i that IsSame matches l1[i], l1 keeping all keys while l2 shrinks, and return how
        /// many are left; k-- keeps the scan on the entry that moved into the removed slot.
        /// </summary>
        public int RegionCount
        {
            get
            {
                List<Region> l1 = new List<Region>();
                List<Region> l2 = new List<Region>();
                foreach (RegionInfo rinfo in m_PlaylistMap.Keys)
                {
                    l1.Add(rinfo.Region);
                    l2.Add(rinfo.Region);
                }
                for (int i = 0; i < l1.Count; i++)
                {
                    for (int k = i + 1; k < l2.Count; k++)
                    {
                        if (l1[i].IsSame(l2[k]))
                        {
                            l2.Remove(l2[k]);
                            k--;
                        }
                    }
                }

                return l2.Count;
            }
        }

        /// <summary>
        /// The audience mode and the selection are left as they are; LoadLayout returns before
        /// setting the audience mode when given null.
        /// </summary>
        private void _clear()
        {
            this.m_PlaylistMap.Clear();
            this.m_SelectGpioMode = GpioMode.None;
        }

        /// <summary>
        /// Rebuilds the map from a layout: one Auto playlist per region, then, for the four
        /// once-then-back modes only, one per region for each button 1 to button_count, then one
        /// Audience playlist per region if the audience mode is LoopAndBreak. Example: 3 regions,
        /// OnceThenBack, 2 buttons and audience LoopAndBreak give 3 + 6 + 3 = 12 empty playlists;
        /// LoopAndBreak as the button mode gets no button playlists here.
        /// </summary>
        public void LoadLayout(Layout layout, int button_count)
        {
            this._clear();

            if (layout == null)
                return;

            foreach (Region region in layout.RegionList)
                m_PlaylistMap.Add(new RegionInfo(region, ZennoLix.Panda.ChannelBeginType.Auto), new UIPlaylist(region));

            this.m_SelectGpioMode = layout.GpioMode;

            switch (layout.GpioMode)
            {
                case GpioMode.OnceThenBack:
                case GpioMode.OnceThenBackNonInterrupt:
                case GpioMode.OnceThenBackTriggerWhenAudience:
                case GpioMode.OnceThenBackNonInterruptTriggerWhenAudience:
                    // With button_count above 12, IndexToGpioBeginType returns Auto, whose key
                    // already exists, so Dictionary.Add throws ArgumentException; a count of 0 or
                    // less adds nothing.
                    for (int n = 1; n <= button_count; n++)
                    {
                        foreach (Region region in layout.RegionList)
                            m_PlaylistMap.Add(new RegionInfo(region, Layout.IndexToGpioBeginType(n)), new UIPlaylist(region, Layout.IndexToGpioBeginType(n)));
                    }
                    break;
            }

            // Read even when the button mode is None, so an audience-only layout still gets its
            // playlists.
            m_SelectAudienceMode = layout.Audience;
            if (m_SelectAudienceMode == GpioMode.LoopAndBreak)
            {
                foreach (Region region in layout.RegionList)
                    m_PlaylistMap.Add(new RegionInfo(region, ZennoLix.Panda.ChannelBeginType.Audience), new UIPlaylist(region, ZennoLix.Panda.ChannelBeginType.Audience));
            }
        }

        /// <summary>
        /// Rebuilds the map from a slot's children instead of a layout: each child's region and
        /// trigger pick a playlist through GetUIPlaylist, which creates it on first use, and the
        /// child's engine playlist is loaded into it. A null slot leaves the map empty.
        /// </summary>
        public void LoadTimeslot(ZennoLix.Panda.Task.TimeSlot timeslot)
        {
            this._clear();

            if (timeslot != null)
            {
                // ConvertFromTimeslot is used here only for its mode mapping.
                this.m_SelectGpioMode = Layout.ConvertFromTimeslot(timeslot).GpioMode;
                this.m_SelectAudienceMode = Layout.ConvertFromTimeslot(timeslot).Audience;


                foreach (ZennoLix.Panda.Task.TimeslotChild child in timeslot.ChildsCopy)
                {
                    // Null when the child has no region; GetUIPlaylist then returns null and the
                    // child is skipped.
                    Region region = Region.ConvertFromTaskRegion(child.Region);
                    ZennoLix.Panda.ChannelBeginType beginType = child.BeginGpio;
                    // Hgpio1 to Hgpio6 are shown as buttons 1 to 6, the reverse of
                    // GpioBeginTypeToTask; tests run from 1 to 6 and the first whose bits are all
                    // present wins. Any other trigger, such as Auto, Audience or ExternalGpio7, is
                    // kept as stored.
                    if ((child.BeginGpio & ZennoLix.Panda.ChannelBeginType.Hgpio1) ==
                        ZennoLix.Panda.ChannelBeginType.Hgpio1)
                    {
                        beginType = ZennoLix.Panda.ChannelBeginType.ExternalGpio1;
                    }
                    else if ((child.BeginGpio & ZennoLix.Panda.ChannelBeginType.Hgpio2) ==
                        ZennoLix.Panda.ChannelBeginType.Hgpio2)
                    {
                        beginType = ZennoLix.Panda.ChannelBeginType.ExternalGpio2;
                    }
                    else if ((child.BeginGpio & ZennoLix.Panda.ChannelBeginType.Hgpio3) ==
                        ZennoLix.Panda.ChannelBeginType.Hgpio3)
                    {
                        beginType = ZennoLix.Panda.ChannelBeginType.ExternalGpio3;
                    }
                    else if ((child.BeginGpio & ZennoLix.Panda.ChannelBeginType.Hgpio4) ==
                        ZennoLix.Panda.ChannelBeginType.Hgpio4)
                    {
                        beginType = ZennoLix.Panda.ChannelBeginType.ExternalGpio4;
                    }
                    else if ((child.BeginGpio & ZennoLix.Panda.ChannelBeginType.Hgpio5) ==
                        ZennoLix.Panda.ChannelBeginType.Hgpio5)
                    {
                        beginType = ZennoLix.Panda.ChannelBeginType.ExternalGpio5;
                    }
                    else if ((child.BeginGpio & ZennoLix.Panda.ChannelBeginType.Hgpio6) ==
                        ZennoLix.Panda.ChannelBeginType.Hgpio6)
                    {
                        beginType = ZennoLix.Panda.ChannelBeginType.ExternalGpio6;
                    }
                    // Children with IsSame regions and the same trigger share one playlist; the
                    // map is empty after _clear, so the first such child's Region object becomes
                    // the key.
                    UIPlaylist pl = GetUIPlaylist(region, beginType);

                    if(pl != null)
                        _load_playlist(ref pl, child.Playlist);
                }
            }
        }

        /// <summary>
        /// Returns null when no region is selected, otherwise never null.
        /// </summary>
        public UIPlaylist GetUIPlaylist()
        {
            return this.GetUIPlaylist(this.m_SelectRegion, this.m_SelectChannelBeginType);
        }

        /// <summary>
        /// Linear scan: the first key whose region IsSame r and whose trigger equals
        /// channelBeginType wins. With no match a new empty playlist for r is added and returned,
        /// so a lookup can grow the map.
        /// </summary>
        public UIPlaylist GetUIPlaylist(Region r, ZennoLix.Panda.ChannelBeginType channelBeginType)
        {
            if (r == null)
                return null;

            foreach (KeyValuePair<RegionInfo, UIPlaylist> kvp in m_PlaylistMap)
            {
                if (kvp.Key.Region.IsSame(r) && kvp.Key.Begin == channelBeginType)
                    return kvp.Value;
            }

            RegionInfo rinfo = new RegionInfo(r, channelBeginType);
            UIPlaylist uipl = new UIPlaylist(r, channelBeginType);
            

            m_PlaylistMap.Add(rinfo, uipl);

            return uipl;
            
        }

        /// <summary>
        /// Exact trigger match only, with no region test; gives an empty array when none match.
        /// </summary>
        public UIPlaylist[] GetButtonPlaylist(ZennoLix.Panda.ChannelBeginType index)
        {
            List<UIPlaylist> result = new List<UIPlaylist>();
            foreach (KeyValuePair<RegionInfo, UIPlaylist> kvp in m_PlaylistMap)
            {
                if (kvp.Key.Begin == index)
                    result.Add(kvp.Value);
            }

            return result.ToArray();
        }
    }

    /// <summary>
    /// Orders regions for Layout.Sort by descending area, then descending Start_X, then descending
    /// Start_Y. Example: a 0.5 by 0.5 region (area 0.25) comes before a 1.0 by 0.2 region (area
    /// 0.2); two 0.5 by 0.5 regions at x 0 and x 0.5 put the one at 0.5 first.
    /// </summary>
    public class RegionComparer : IComparer<Region>
    {
        public int Compare(Region a, Region b)
        {
            double viewA = a.HeightRatio * a.WidthRatio;
            double viewB = b.HeightRatio * b.WidthRatio;

            if (viewA > viewB)
            {
                return -1;
            }
            else if (viewA < viewB)
            {
                return 1;
            }

            if (a.Start_X < b.Start_X)
            {
                return 1;
            }
            else if (a.Start_X > b.Start_X)
            {
                return -1;
            }

            if (a.Start_Y < b.Start_Y)
            {
                return 1;
            }
            else if (a.Start_Y > b.Start_Y)
            {
                return -1;
            }


            // Only equal area and equal start position give 0; content flags and Z_index take no
            // part.
            return 0;
        }
    }
}
