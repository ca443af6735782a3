using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using FenraRia.UI.PlayerAccessor.Control_Utility;
using FenraRia.UI.ProgramSchedule;
using Stubs.Player;
using Xunit;
using ZennoLix.Device;
using ZennoLix.Panda;
using ZennoLix.Panda.Configuration;
using ZennoLix.Panda.Task;
using ZennoLix.Panda.Translator;
using Dir = ZennoLix.Panda.Preference.AMSettings.TextDirectionType;
using Clock = ZennoLix.Panda.Preference.AMSettings.TimeFormatType;

namespace FenraRia.Tests
{
    /// <summary>
    /// The export as Window1 runs it (DataPreProcessing.Transcoding, then GenerateExportList and
    /// Gen_NMP/HMP/XMP_Playlist), called here without the WPF parts.
    /// </summary>
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID in the name keeps each instance's folder apart; xUnit creates a new
        /// instance for every test, so tests share no files.
        /// </summary>
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "exp" + Guid.NewGuid().ToString("N"));
        private readonly WidgetProfile m_Widgets;

        /// <summary>
        /// The folder must exist before WidgetProfile is built on it.
        /// </summary>
        public ExportTests() { Directory.CreateDirectory(m_Dir); m_Widgets = new WidgetProfile(m_Dir); }
        /// <summary>
        /// Deletes recursively, taking the exported playlists, the copied USB folders and the
        /// generated media with it.
        /// </summary>
        public void Dispose() { Directory.Delete(m_Dir, true); }

        /// <summary>
        /// Overwrites a file of the same name, so calling AddText twice rewrites news.txt with the
        /// same text and both items point at one path.
        /// </summary>
        private string Write(string name, string text) { string p = Path.Combine(m_Dir, name); File.WriteAllText(p, text); return p; }

        /// <summary>
        /// The first test's expected lines show the 2560x1500 image from FillMain shrunk to its
        /// zone, e.g. big.1280x600.F.jpg.
        /// </summary>
        private string Png(string name, int width, int height)
        {
            string p = Path.Combine(m_Dir, name);
            using (Bitmap bmp = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bmp)) g.Clear(Color.SteelBlue);
                bmp.Save(p, ImageFormat.Png);
            }
            return p;
        }

        /// <summary>Slide 1 advances after 5 s, slide 2 on click, slide 3 is hidden.</summary>
        private string Pptx(string name)
        {
            // The zip holds only presentation.xml and three slides. advTm is in milliseconds, so
            // 5000 gives L(5); slide 2 has no advTm and takes SlideClickDuration 8; slide 3 has
            // show="0", so only S00001 and S00002 appear.
            string p = Path.Combine(m_Dir, name);
            const string ns = "xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"";
            string[] slides = {
                "<p:sld " + ns + "><p:cSld><p:spTree><p:sp><p:txBody><a:p><a:r><a:t>One</a:t></a:r></a:p></p:txBody></p:sp></p:spTree></p:cSld><p:transition advTm=\"5000\"/></p:sld>",
                "<p:sld " + ns + "><p:cSld><p:spTree><p:sp><p:txBody><a:p><a:r><a:t>Two</a:t></a:r></a:p></p:txBody></p:sp></p:spTree></p:cSld></p:sld>",
                "<p:sld " + ns + " show=\"0\"><p:cSld/></p:sld>" };
            using (ZipArchive zip = ZipFile.Open(p, ZipArchiveMode.Create))
            {
                // Disposing each writer closes the entry; in Create mode a ZipArchive allows only
                // one open entry at a time, so the next CreateEntry would fail otherwise.
                using (StreamWriter w = new StreamWriter(zip.CreateEntry("ppt/presentation.xml").Open()))
                    w.Write("<p:presentation " + ns + "><p:sldSz cx=\"9144000\" cy=\"6858000\"/></p:presentation>");
                for (int i = 0; i < slides.Length; i++)
                    using (StreamWriter w = new StreamWriter(zip.CreateEntry("ppt/slides/slide" + (i + 1) + ".xml").Open()))
                        w.Write(slides[i]);
            }
            return p;
        }

        /// <summary>The main zone: a large image, a video and a presentation.</summary>
        private void FillMain(TimeslotChild main)
        {
            // The casts assume AddPlayitem returns the item type that matches the file's
            // extension; a different type throws InvalidCastException here.
            ImagePlayitem img = (ImagePlayitem)main.Playlist.AddPlayitem(Png("big.png", 2560, 1500));
            img.Duration = 10;
            // The .mp4 holds only a few bytes of text. Its 30 s length comes from the Duration set
            // here, as the expected L(30) and "30s" show.
            VideoPlayitem clip = (VideoPlayitem)main.Playlist.AddPlayitem(Write("clip.mp4", "video"));
            clip.Duration = 30;
            ((PPTPlayitem)main.Playlist.AddPlayitem(Pptx("deck.pptx"))).SlideClickDuration = 8;
        }

        /// <summary>
        /// Every text item uses the same news.txt path, so output page names all start with
        /// news.txt.
        /// </summary>
        private TextPlayitem AddText(TimeslotChild zone, TextEffect effect)
        {
            TextPlayitem text = (TextPlayitem)zone.Playlist.AddPlayitem(Write("news.txt", "Breaking news\nsecond line"));
            text.Effect = effect;
            return text;
        }

        /// <summary>The content list of DataPreProcessing.GenerateContentlist (UUID of each content).</summary>
        private Dictionary<string, DeviceFile> ContentList(Schedule s, bool nmp)
        {
            // Keys are the contents' FilePath. For SMIL, a name becomes the first 8 UUID
            // characters, an underscore, the base name stripped of all but letters, digits and
            // dots, then the extension: big.1920x1000.F.png stays big.1920x1000.F after stripping.
            Dictionary<string, DeviceFile> list = new Dictionary<string, DeviceFile>();
            foreach (Content c in s.ContentInfo.GetAllContents().Values)
                list.Add(c.FilePath, new DeviceFile("/media", nmp ? c.ShortFileName
                    : c.UUID.Substring(0, 8) + "_" + Regex.Replace(Path.GetFileNameWithoutExtension(c.FileName), "[^0-9a-zA-Z.]", "") + Path.GetExtension(c.FileName)));
            foreach (Playlist pl in s.PlaylistPool.PlaylistsCopy)
                foreach (InternalPlayitem ipi in pl.PlayitemsCopy.OfType<InternalPlayitem>())
                {
                    // An internal playitem with no matching widget gives null and is skipped; the
                    // ContainsKey check keeps Dictionary.Add from throwing when two items use one
                    // widget source.
                    Widget w = m_Widgets[ipi.TypeId];
                    if (w != null && !list.ContainsKey(w.Source))
                        list.Add(w.Source, new DeviceFile("/media", w.Id + Path.GetExtension(w.Source)));
                }
            return list;
        }

        /// <summary>
        /// RemoveEmptyEntries drops the empty string after a trailing newline, so the expected
        /// arrays never end in "".
        /// </summary>
        private string[] Lines(string file) { return File.ReadAllText(file).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries); }

        /// <summary>
        /// Each export gets a new GUID file name, so several exports in one test do not overwrite
        /// each other.
        /// </summary>
        private string[] ExportPlaylist(ScheduleTranslator st, int zone)
        {
            string file = Path.Combine(m_Dir, Guid.NewGuid().ToString());
            st.ExportPlaylist(zone, file);
            return Lines(file);
        }

        [Fact]
        public void LoopingScheduleGivesHmpPlaylistsWithTextAsImages()
        {
            Schedule s = new Schedule();
            // Looping mode gives the PL0 entry at 00:00:00 and the PL682 entry at 23:59:00
            // expected below.
            s.SetMetaValue("_shceduleMode", "looping");
            TimeSlot loop = s.TimeslotPool.NewTimeslot();
            loop.Layout.Size = new Size(1280, 720);
            AddText(loop.NewChild(0, 600, 1280, 120), TextEffect.Crawl);
            FillMain(loop.NewChild(0, 0, 1280, 600));

            // Only .jpg and .jpeg are listed as allowed images, and TextConvent.Image turns text
            // into images; the expected lines show PNG input arriving as JPEG.
            Schedule trans = new TranslatorManager().Translate(s, DeviceHardwareFamily.SMP862X, "*.jpg;*.jpeg", m_Widgets, TextConvent.Image, Dir.LeftToRight, Clock.Hour24);
            ScheduleTranslator st = new ScheduleTranslator(trans);
            st.initilize_translator();
            st.GeneratePlaylist("HMP");

            // The video zone comes first; the image is shrunk to its region and turned into JPEG,
            // the presentation into its two shown slides (5 s, then the click duration).
            Assert.Equal(new[] {
                "[PL0:*/*/*-*-00:00:00]", "<<VIDEO:ON>>", "<<REGION:0:0,0,1280,600>>", "<<DRAW:FillRect:0,0,1280,600:0x00000000>>", "^[PL341]", "[PL341]",
                "<big.1280x600.F.jpg>,R(0),L(10),E(Stretch)", "<clip.mp4>,R(0),L(30),E(LetterBox)",
                "<deck.pptx.S00001.jpg>,R(0),L(5),E(Stretch)", "<deck.pptx.S00002.jpg>,R(0),L(8),E(Stretch)",
                "^[PL341]", "[PL682:*/*/*-*-23:59:00]", "^[PL682]" }, ExportPlaylist(st, 0));

            // HMP crawls text as region-sized PNG pages pushed left.
            string[] ticker = ExportPlaylist(st, 1);
            // The first five lines are the header: region, a fill of the ticker's rectangle, and
            // the jump into PL341.
            Assert.Equal(new[] { "[PL0:*/*/*-*-00:00:00]", "<<REGION:0:0,600,1280,120>>", "<<DRAW:FillRect:0,600,1280,120:0xFF004C82>>", "^[PL341]", "[PL341]" }, ticker.Take(5));
            // Pages are the item lines after the header, up to the line starting with ^[PL341].
            string[] pages = ticker.Skip(5).TakeWhile(l => l.StartsWith("<")).ToArray();
            Assert.True(pages.Length >= 2);
            // Each page is a numbered PNG the region's size, 1280x120, crawling left at 70.
            Assert.All(pages, l => Assert.Matches(@"^<news\.txt\.1280x120\.C\.\d{5}\.png>,R\(0\),E\(CrawlLeft,70\)$", l));
            // The schedule has two zones, indices 0 and 1, so exporting zone 2 writes an empty
            // file.
            Assert.Empty(ExportPlaylist(st, 2));
        }

        [Fact]
        public void TextInOtherColoursKeepsItsOwnPages()
        {
            Schedule s = new Schedule();
            s.SetMetaValue("_shceduleMode", "looping");
            TimeSlot loop = s.TimeslotPool.NewTimeslot();
            loop.Layout.Size = new Size(1280, 720);
            TimeslotChild ticker = loop.NewChild(0, 600, 1280, 120);
            AddText(ticker, TextEffect.Crawl);
            // Two texts from the same file, the second red. Each must give at least two pages,
            // hence at least 4, and Distinct proves the red pages were not given the black pages'
            // names.
            AddText(ticker, TextEffect.Crawl).Foreground = Color.Red;

            Schedule trans = new TranslatorManager().Translate(s, DeviceHardwareFamily.SMP862X, "*.jpg;*.jpeg", m_Widgets, TextConvent.Image, Dir.LeftToRight, Clock.Hour24);
            ScheduleTranslator st = new ScheduleTranslator(trans);
            st.initilize_translator();
            st.GeneratePlaylist("HMP");
            string[] pages = ExportPlaylist(st, 0).Where(l => l.StartsWith("<news")).ToArray();
            Assert.True(pages.Length >= 4);
            Assert.Equal(pages.Length, pages.Distinct().Count());
        }

        [Fact]
        public void TextInAPlaylistThatNoZonePlaysDoesNotFailTheTranslation()
        {
            Schedule s = new Schedule();
            s.SetMetaValue("_shceduleMode", "looping");
            TimeSlot loop = s.TimeslotPool.NewTimeslot();
            loop.Layout.Size = new Size(1280, 720);
            AddText(loop.NewChild(0, 600, 1280, 120), TextEffect.None);
            // A playlist in the pool that no zone refers to; the check below requires that no Text
            // playitem is left in any translated playlist, this one included.
            s.PlaylistPool.NewPlaylist().AddPlayitem(Write("old.txt", "kept in the task file"));

            Schedule trans = new TranslatorManager().Translate(s, DeviceHardwareFamily.SMP862X, "*.jpg;*.jpeg", m_Widgets, TextConvent.Image, Dir.LeftToRight, Clock.Hour24);
            Assert.NotNull(trans);
            Assert.All(trans.PlaylistPool.PlaylistsCopy.SelectMany(pl => pl.PlayitemsCopy), pi => Assert.NotEqual(PlayitemType.Text, pi.Type));
        }

        [Fact]
        public void WeeklyScheduleGivesNmpFeatureCheckAndPlaylist()
        {
            Schedule s = new Schedule();
            s.SetMetaValue("_shceduleMode", "timeslot");
            // Monday to Friday 08:00-18:00, with lunch 12:00-13:00 overlapping it; the expected
            // lines start PL0 at 08:00 and at 13:00 each day, PL1 at 12:00 and PL127 at 18:00.
            TimeSlot day = s.TimeslotPool.NewTimeslot("08:00", "18:00", "MON-FRI");
            FillMain(day.NewChild());
            TimeSlot lunch = s.TimeslotPool.NewTimeslot("12:00", "13:00", "MON-FRI");
            ((InternalPlayitem)lunch.NewChild().Playlist.AddPlayitem(PlayitemType.Internal)).InternalPlayitemType = InternalPlayitemType.VideOff;

            Schedule trans = new TranslatorManager().Translate(s, DeviceHardwareFamily.ES6425, "*.jpg;*.jpeg", m_Widgets, TextConvent.Image, Dir.LeftToRight, Clock.Hour24);
            ScheduleTranslator st = new ScheduleTranslator(trans);
            st.initilize_translator();
            st.GeneratePlaylist("NMP");
            string check = Path.Combine(m_Dir, "check");
            // The check playlist loads PLAYLIST.0 when the player reports the weekly feature, and
            // otherwise shows fw_error.jpg for 3600.
            st.ExportFeatureCheckPlaylist(check, "PLAYLIST.0", "fw_error.jpg");
            Assert.Equal("[PL0:start]\n<<IF:FEATURE(weekly):PL1>>\n<fw_error.jpg>,L(3600)\n^[PL0]\n[PL1]\n<<LOAD:PLAYLIST.0>>\n^[PL1]\n", File.ReadAllText(check));

            // NMP names files by their short names; lunch cuts the day in two and turns video off.
            Func<string, string> dsa = name => trans.ContentInfo.GetAllContents().Values.Single(c => c.FileName == name).ShortFileName;
            string[] days = { "MON", "TUE", "WED", "THU", "FRI" };
            List<string> expected = new List<string>();
            foreach (string d in days) expected.AddRange(new[] { "[PL0:*/*/*-" + d + "-08:00:00]", "[PL0:*/*/*-" + d + "-13:00:00]" });
            expected.AddRange(new[] { "<<VIDEO:ON>>", "<" + dsa("big.1280x720.F.jpg") + ">,L(10)", "<" + dsa("clip.mp4") + ">,L(30)",
                "<" + dsa("deck.pptx.S00001.jpg") + ">,L(5)", "<" + dsa("deck.pptx.S00002.jpg") + ">,L(8)", "^[PL0]" });
            expected.AddRange(days.Select(d => "[PL127:*/*/*-" + d + "-18:00:00]"));
            expected.Add("^[PL127]");
            expected.AddRange(days.Select(d => "[PL1:*/*/*-" + d + "-12:00:00]"));
            expected.AddRange(new[] { "<<VIDEO:OFF>>", "^[PL1]" });
            Assert.Equal(expected, ExportPlaylist(st, 0));

            // Sent as the program sends a weekly export, NMP's and HMP's feature checks find
            // fw_error.jpg in the media folder of the USB drive and of the stand-in player.
            string home = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_Dir);
            ManagerService.Start();
            try
            {
                foreach (string model in new[] { "NMP", "HMP" })
                {
                    // The playerProfile meta value selects the model for Transcoding, and the same
                    // schedule object is reused for both models.
                    s.SetMetaValue("playerProfile", model);
                    DataPreProcessing export = new DataPreProcessing();
                    ScheduleTranslator translator = new ScheduleTranslator(export.Transcoding(s));
                    translator.initilize_translator();
                    // GenerateExportList does not load under Mono (CommonAPI and its content list
                    // hold WPF types): the model's Gen_*_Playlist is called as it calls it.
                    typeof(DataPreProcessing).GetMethod("Gen_" + model + "_Playlist", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(export, new object[] { m_Dir, translator, ProgramType.Schedule });
                    // Merges content and scripts into one map; ToDictionary throws if both lists
                    // hold the same source key.
                    Dictionary<string, DeviceFile> sent = export.GetExportData().ContentList.Concat(export.GetExportData().ScriptList).ToDictionary(p => p.Key, p => p.Value);
                    string usb = Path.Combine(m_Dir, model);
                    // Each pair maps a source file to its destination under the model's folder;
                    // destination folders are created first because File.Copy does not create
                    // them.
                    foreach (KeyValuePair<string, string> copy in LocalAdapter.GetExportCopyList(DeviceTypeUtility.Parse(model), false, sent, usb, "", "16 9"))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(copy.Value));
                        File.Copy(copy.Key, copy.Value);
                    }
                    using (PlayerStub player = new PlayerStub(model, PlayerStub.FreeTcpPort()))
                    {
                        player.Start();
                        Assert.True(ManagerService.PlayerManager.AddPlayer(player.Host, player.Port));
                        // The export must return an empty collection for the one player sent to.
                        Assert.Empty(PlayerAdapter.Export(new[] { player.Uuid }, sent));
                        PlayerStatus status = ManagerService.PlayerManager.PlayerStatus.Single(p => p.Uuid == player.Uuid);
                        // Polls every 100 ms while the job is pending or executing, giving up
                        // after 600 rounds, about 60 s, with the job log as the failure message.
                        for (int wait = 0; status.JobState == JobState.Pending || status.JobState == JobState.Executing; wait++)
                        {
                            Assert.True(wait < 600, status.Log);
                            Thread.Sleep(100);
                        }
                        Assert.True(status.JobState == JobState.Completed, status.Log);
                        foreach (string folder in new[] { Path.Combine(usb, "Sync"), player.FilesFolder })
                        {
                            // NMP's playlist file is PLAYLIST, HMP's PLAYLIST.0; both the USB Sync
                            // folder and the player's files must hold it and fw_error.jpg in
                            // media.
                            Assert.Contains("<fw_error.jpg>", File.ReadAllText(Path.Combine(folder, model == "NMP" ? "PLAYLIST" : "PLAYLIST.0")));
                            Assert.True(File.Exists(Path.Combine(folder, "media", "fw_error.jpg")), folder);
                        }
                    }
                }
            }
            finally
            {
                // Runs even when an assertion fails, so the service is stopped and XDG_DATA_HOME
                // restored for later tests.
                ManagerService.Stop();
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            }
        }

        private XmlDocument ExportSmil(Schedule trans, ScheduleTranslatorSettings sts, Dictionary<string, DeviceFile> contents, out XmlNamespaceManager ns)
        {
            ScheduleTranslator st = new ScheduleTranslator(trans);
            st.initilize_translator();
            string file = Path.Combine(m_Dir, Guid.NewGuid().ToString());
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German culture writes a decimal comma, so any number formatted with the current
            // culture would break checks such as the 666.666 prefix or the dur values; the old
            // culture comes back in finally.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try { st.ExportSMIL(0, file, sts, m_Widgets, contents); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
            XmlDocument smil = new XmlDocument();
            smil.Load(file);
            ns = new XmlNamespaceManager(smil.NameTable);
            // SMIL elements are in this namespace, so every XPath below uses the s prefix.
            ns.AddNamespace("s", "http://www.w3.org/ns/SMIL");
            return smil;
        }

        [Fact]
        public void WeeklyScheduleGivesSmilWithDeviceNamesAndTicker()
        {
            Schedule s = new Schedule();
            TimeSlot day = s.TimeslotPool.NewTimeslot("08:00", "18:00", "MON-FRI");
            day.Layout.Size = new Size(1920, 1080);
            FillMain(day.NewChild(0, 0, 1920, 1000));
            TimeslotChild side = day.NewChild(0, 1000, 1920, 80);
            AddText(side, TextEffect.None).Duration = 20;
            InternalPlayitem page = (InternalPlayitem)side.Playlist.AddPlayitem(PlayitemType.Internal);
            page.InternalPlayitemType = InternalPlayitemType.Widget;
            page.TypeId = m_Widgets.Webpage.Id;
            page.SetMetaValue("url", "http://127.0.0.1/news.html");
            TimeSlot saturday = s.TimeslotPool.NewTimeslot("00:00", "24:00", "SAT", day.Layout);
            saturday.NewChild(0, 0, 1920, 1000).Playlist.AddPlayitem(Png("sat.png", 64, 36));

            // SMP863X with .jpg and .png allowed, text as a widget, right-to-left text and a
            // 24-hour clock.
            Schedule trans = new TranslatorManager().Translate(s, DeviceHardwareFamily.SMP863X, "*.jpg;*.png", m_Widgets, TextConvent.Widget, Dir.RightToLeft, Clock.Hour24);
            Dictionary<string, DeviceFile> contents = ContentList(trans, false);
            ScheduleTranslatorSettings sts = new ScheduleTranslatorSettings();
            sts.ApplicationMetadata = "1.2.3.4(test)";
            // The chained assignment sets all four flags to true; NoCacheContent shows as the
            // no-cache parameter on the video.
            sts.NoCacheContent = sts.WebpageUseRef = sts.PlayerRestartRegular = sts.DriverV2Qt = true;
            XmlNamespaceManager ns;
            XmlDocument smil = ExportSmil(trans, sts, contents, out ns);

            Assert.Equal("1.2.3.4(test)", smil.SelectSingleNode("//s:head/s:meta[@name='application']/@content", ns).Value);
            Assert.StartsWith("666.666", smil.SelectSingleNode("//s:region[@top!='0']/@top", ns).Value);

            // One seq per weekday interval: Monday to Friday 08:00-18:00, Saturday the whole day.
            string[] slots = smil.SelectNodes("//s:priorityClass/s:seq", ns).Cast<XmlElement>().Select(e => e.GetAttribute("begin") + " " + e.GetAttribute("dur")).ToArray();
            // One seq per weekday: w1 to w5 start at 08:00 and last 36000 s, 10 hours; Saturday,
            // w6, starts at 00:00 and lasts 86400 s, the whole day.
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }.Select(d => "wallclock(R/2009-01-31+w" + d + "T08:00:00/P1W) 36000s")
                .Concat(new[] { "wallclock(R/2009-01-31+w6T00:00:00/P1W) 86400s" }), slots);

            // The video zone plays once per pass of the slot, named as the content list names it.
            XmlElement monday = (XmlElement)smil.SelectSingleNode("//s:priorityClass/s:seq/s:par", ns);
            // The par ends with its first child; the video zone has no repeatCount, so it plays
            // once per pass.
            Assert.Equal("first", monday.GetAttribute("endsync"));
            XmlElement[] zones = monday.SelectNodes("s:seq", ns).Cast<XmlElement>().ToArray();
            Assert.Equal("", zones[0].GetAttribute("repeatCount"));
            Func<string, string> device = name => contents[trans.ContentInfo.GetAllContents().Values.Single(c => c.FileName == name).FilePath].RelativePath;
            // Image and slide durations are written bare ("10", "5", "8"), while the video's is
            // "30s".
            Assert.Equal(new[] { device("big.1920x1000.F.png") + " 10", device("clip.mp4") + " 30s", device("deck.pptx.S00001.jpg") + " 5", device("deck.pptx.S00002.jpg") + " 8" },
                zones[0].ChildNodes.Cast<XmlElement>().Select(e => e.GetAttribute("src") + " " + e.GetAttribute("dur")));
            Assert.StartsWith("media/", device("clip.mp4"));
            Assert.Equal("no-cache", zones[0].SelectSingleNode("s:video/s:param[@name='cacheControl']/@value", ns).Value);

            // Text becomes the ticker widget, sent as its package; the webpage is a plain ref.
            XmlElement[] side_items = zones[1].ChildNodes.Cast<XmlElement>().ToArray();
            // The ticker's source is the widget's file named by its Id, as ContentList adds it for
            // widgets.
            Assert.Equal("media/" + m_Widgets.Ticker.Id + Path.GetExtension(m_Widgets.Ticker.Source), side_items[0].GetAttribute("src"));
            Assert.Equal("application/widget", side_items[0].GetAttribute("type"));
            Assert.Equal("20s", side_items[0].GetAttribute("dur"));
            Assert.Equal("Breaking news\nsecond line", side_items[0].SelectSingleNode("s:param[@name='lines']/@value", ns).Value);
            Assert.Equal("caption", side_items[0].SelectSingleNode("s:param[@name='direction']/@value", ns).Value);
            Assert.Equal("rtl", side_items[0].SelectSingleNode("s:param[@name='textDirection']/@value", ns).Value);
            Assert.Equal("http://127.0.0.1/news.html text/html", side_items[1].GetAttribute("src") + " " + side_items[1].GetAttribute("type"));
        }

        [Fact]
        public void LoopingScheduleGivesSmilWithTextAsMovingImages()
        {
            Schedule s = new Schedule();
            TimeSlot loop = s.TimeslotPool.NewTimeslot();
            AddText(loop.NewChild(0, 600, 1280, 120), TextEffect.Crawl);

            Schedule trans = new TranslatorManager().Translate(s, DeviceHardwareFamily.SMP863X, "*.jpg;*.png", m_Widgets, TextConvent.Image, Dir.LeftToRight, Clock.Hour12);
            XmlNamespaceManager ns;
            XmlDocument smil = ExportSmil(trans, new ScheduleTranslatorSettings(), ContentList(trans, false), out ns);

            // Looping mode gives a single weekly seq on w7 lasting the whole day, 86400 s.
            Assert.Equal("wallclock(R/2009-01-31+w7T00:00:00/P1W) 86400s",
                string.Join(" ", new[] { "begin", "dur" }.Select(a => ((XmlElement)smil.SelectSingleNode("//s:priorityClass/s:seq", ns)).GetAttribute(a))));
            XmlElement[] pages = smil.SelectNodes("//s:img", ns).Cast<XmlElement>().ToArray();
            Assert.NotEmpty(pages);
            foreach (XmlElement img in pages)
            {
                XmlElement move = (XmlElement)img.SelectSingleNode("s:animate", ns);
                // Each page is clipped (fit hidden) and animated on its left edge starting at 0.
                Assert.Equal("hidden left 0", img.GetAttribute("fit") + " " + move.GetAttribute("attributeName") + " " + move.GetAttribute("from"));
                // It moves at least the full 1280-pixel region width to the left.
                Assert.True(int.Parse(move.GetAttribute("to")) <= -1280);
                // The movement lasts exactly as long as the image is shown, with an s appended.
                Assert.Equal(img.GetAttribute("dur") + "s", move.GetAttribute("dur"));
            }
        }
    }
}
