using System;
using System.Collections.Generic;
using System.IO;
using ZennoLix.Panda.Task;
using ZennoLix.Panda.Preference;

namespace ZennoLix.Panda.Translator
{
    /// <summary>
    /// Runs the library's translators over a schedule so that a player family gets content it can
    /// play: PowerPoint items become slide images, images are fitted to their regions, and text
    /// becomes ticker widgets or image pages.
    /// </summary>
    public class TranslatorManager
    {
        /// <summary>
        /// The translators in the order they run. TextToImage comes last: ImageShrink rebuilds every
        /// image item from its file and would drop the animations of the text pages and squeeze
        /// their double-width frames; PowerpointTranscoder comes first, so its slide images are
        /// fitted by ImageShrink.
        /// </summary>
        private readonly ITranslator[] m_Translators = new ITranslator[]
        {
            new PowerpointTranscoder(),
            new ImageShrink(),
            new TextToImage(),
        };

        /// <summary>
        /// A fixed folder in the user's temporary folder, kept between exports: PowerpointTranscoder
        /// reuses the slide images of an unchanged presentation, and the exported files are read
        /// from here after Translate returns. The translators write into its "ppt", "s" and "txt"
        /// subfolders.
        /// </summary>
        private readonly string m_OutputDirectory = Path.Combine(Path.GetTempPath(), "TranslatorManager");

        public TranslatorManager()
        {
        }

        /// <summary>
        /// Returns a new schedule, or null when a translator fails (the caller's schedule is not
        /// changed either way). imageFilter is the family's image extension filter, e.g.
        /// "*.jpg;*.png", and textConvent chooses ticker widgets or image pages for text. The text
        /// direction is given to widgets that show text of either direction and the time format to
        /// widgets that show a time, as the item metas "textDirection" ("ltr" or "rtl") and
        /// "timeFormat" ("12" or "24"); Unknown gives none.
        /// </summary>
        public Schedule Translate(Schedule schedule, DeviceHardwareFamily family, string imageFilter,
            Configuration.WidgetProfile widgetProfile, TextConvent textConvent,
            AMSettings.TextDirectionType textDirection, AMSettings.TimeFormatType timeFormat)
        {
            // ImageShrink takes its filter from the first argument; TextToImage looks for the
            // TextConvent and the WidgetProfile among all of them and cannot take a null one.
            List<object> arguments = new List<object>();
            if (imageFilter != null)
                arguments.Add(imageFilter);
            arguments.Add(textConvent);
            if (widgetProfile != null)
                arguments.Add(widgetProfile);

            TranslationArgu e = new TranslationArgu();
            e.Arguments = arguments.ToArray();
            e.OutputDirectory = new DirectoryInfo(m_OutputDirectory);
            e.Family = family;

            Schedule trans = schedule;
            try
            {
                if (!e.OutputDirectory.Exists)
                    e.OutputDirectory.Create();
                // Each translator returns a new schedule and leaves its input as it was.
                foreach (ITranslator translator in m_Translators)
                {
                    Schedule orig = trans;
                    translator.Transtate(orig, out trans, e);
                    if (trans == null)
                        return null;
                }
            }
            catch
            {
                return null;
            }

            if (widgetProfile != null)
            {
                foreach (Playlist playlist in trans.PlaylistPool.PlaylistsCopy)
                {
                    foreach (Playitem item in playlist.PlayitemsCopy)
                    {
                        InternalPlayitem widget_item = item as InternalPlayitem;
                        if (widget_item == null || widget_item.InternalPlayitemType != InternalPlayitemType.Widget)
                            continue;
                        Configuration.Widget widget = widgetProfile[widget_item.TypeId];
                        if (widget == null)
                            continue;
                        if (widget.BidiText && textDirection != AMSettings.TextDirectionType.Unknown)
                            item.SetMetaValue("textDirection", textDirection == AMSettings.TextDirectionType.RightToLeft ? "rtl" : "ltr");
                        if (widget.TimeFormat && timeFormat != AMSettings.TimeFormatType.Unknown)
                            item.SetMetaValue("timeFormat", timeFormat == AMSettings.TimeFormatType.Hour24 ? "24" : "12");
                    }
                }
            }

            return trans;
        }
    }
}
