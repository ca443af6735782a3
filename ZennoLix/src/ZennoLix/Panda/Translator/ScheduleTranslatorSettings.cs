namespace ZennoLix.Panda.Translator
{
    /// <summary>
    /// What ScheduleTranslator.ExportSMIL writes besides the schedule itself. A new instance writes
    /// the SMIL as the two-argument ExportSMIL does, apart from the device file names.
    /// </summary>
    public class ScheduleTranslatorSettings
    {
        /// <summary>
        /// Written as &lt;meta name="application" content="..."/&gt; in the SMIL head, naming the
        /// program that made the file. Empty writes no meta.
        /// </summary>
        public string ApplicationMetadata { get; set; }

        /// <summary>
        /// Each media file, and each widget, gets &lt;param name="cacheControl" value="no-cache"/&gt;,
        /// so the player fetches it again instead of playing a copy it holds.
        /// </summary>
        public bool NoCacheContent { get; set; }

        /// <summary>
        /// The webpage widget is written as a ref to its url instead of a ref to the widget file.
        /// </summary>
        public bool WebpageUseRef { get; set; }

        /// <summary>
        /// The zone that holds video plays its list once instead of repeating, and the whole
        /// timeslot starts over each time it ends, so every zone restarts at the end of the video
        /// zone.
        /// </summary>
        public bool PlayerRestartRegular { get; set; }

        /// <summary>
        /// The player's second Qt media driver clears a video by itself, so no 0.01 s blank image
        /// is written after each video.
        /// </summary>
        public bool DriverV2Qt { get; set; }

        public ScheduleTranslatorSettings()
        {
            ApplicationMetadata = string.Empty;
        }
    }
}
