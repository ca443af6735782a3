using System;
using System.IO;
using System.Linq;
using Xunit;
using ZennoLix.Panda;
using ZennoLix.Panda.Task;

namespace FenraRia.Tests
{
    public class ScheduleTests : IDisposable
    {
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "sch" + Guid.NewGuid().ToString("N"));

        public ScheduleTests() { Directory.CreateDirectory(m_Dir); }
        public void Dispose() { Directory.Delete(m_Dir, true); }

        private string Media(string name) { string p = Path.Combine(m_Dir, name); File.WriteAllText(p, "x"); return p; }

        /// <summary>Two weekly slots on two layouts, as the weekly editor builds them.</summary>
        private Schedule Build()
        {
            Schedule s = new Schedule();
            s.SetMetaValue("playerProfile", "XMP");
            TimeSlot morning = s.TimeslotPool.NewTimeslot("08:00:00", "12:30:00", "MON-FRI");
            morning.Layout.Size = new System.Drawing.Size(1920, 1080);
            morning.Layout.ScreenRotation = 90;
            morning.Mode = TimeSlotMode.GpioLoop;
            morning.SetMetaValue("_BgColor", "#FF112233");
            TimeslotChild main = morning.NewChild(0, 0, 1440, 1080);
            main.Region.ZIndex = 1;
            main.Region.SoundLevel = 0.25;
            ImagePlayitem img = (ImagePlayitem)main.Playlist.AddPlayitem(Media("a.jpg"));
            img.Duration = 12;
            img.DisplayMode = DisplayMode.Slice;
            img.Transition.Type = TransitionType.FadeIn;
            main.Playlist.AddPlayitem(Media("b.mp4"));
            PPTPlayitem ppt = (PPTPlayitem)main.Playlist.AddPlayitem(Media("c.pptx"));
            ppt.DisplayMode = DisplayMode.Meet;
            main.Playlist.AddPlayitem(Media("d.mp3"));
            TimeslotChild side = morning.NewChild(1440, 0, 480, 1080);
            side.BeginGpio = ChannelBeginType.Hgpio2;
            TextPlayitem text = (TextPlayitem)side.Playlist.AddPlayitem(PlayitemType.Text);
            text.Text = "hello";
            text.Effect = TextEffect.Crawl;
            side.Playlist.AddPlayitem(Media("w.wgt")).SetMetaValue("url", "http://a.example/");

            TimeSlot night = s.TimeslotPool.NewTimeslot("22:00", "24:00", "SAT");
            night.NeonLightingMode = NeonLightingMode.AlwaysOn;
            TimeslotChild off = night.NewChild();
            ((InternalPlayitem)off.Playlist.AddPlayitem(PlayitemType.Internal)).InternalPlayitemType = InternalPlayitemType.VideOff;
            return s;
        }

        private static string Describe(Schedule s)
        {
            return string.Join("\n", s.TimeslotPool.TimeslotList.Select(ts =>
                ts.UUID + " " + ts.StartTime + "-" + ts.EndTime + " " + ts.BeginWeekday + "-" + ts.EndWeekday + " " + ts.Mode + " " + ts.NeonLightingMode
                + " " + ts.IsScreenOff + " " + ts.GetMetaValue("_BgColor") + " " + ts.Layout.Size + " r" + ts.Layout.ScreenRotation + " | "
                + string.Join(" | ", ts.ChildsCopy.OrderBy(c => c.Region.Location.X).Select(c =>
                    c.Region.Location + " " + c.Region.Size + " z" + c.Region.ZIndex + " v" + c.Region.SoundLevel + " " + c.BeginGpio + ": "
                    + string.Join(", ", c.Playlist.PlayitemsCopy.Select(p => p.Type + "/" + p.Duration + "/"
                        + (p is FilePlayitem && ((FilePlayitem)p).Content != null ? ((FilePlayitem)p).Content.FileName : "")
                        + (p is ImagePlayitem ? ((ImagePlayitem)p).DisplayMode + "/" + ((ImagePlayitem)p).Transition.Type : "")
                        + (p is PPTPlayitem ? ((PPTPlayitem)p).DisplayMode.ToString() : "")
                        + (p is TextPlayitem ? ((TextPlayitem)p).Text + "/" + ((TextPlayitem)p).Effect : "")
                        + (p is InternalPlayitem ? ((InternalPlayitem)p).InternalPlayitemType.ToString() : "")
                        + p.GetMetaValue("url")))))));
        }

        [Fact]
        public void TaskFileSavedCompressedLoadsBackTheSame()
        {
            Schedule s = Build();
            string file = Path.Combine(m_Dir, "task.tsk");
            Assert.True(s.SaveFile(file, Schedule.FormatType.Compressed));
            byte[] head = File.ReadAllBytes(file).Take(2).ToArray();
            Assert.Equal(new byte[] { 0x1F, 0x8B }, head);

            Schedule loaded = new Schedule();
            Assert.True(loaded.LoadFile(file));
            Assert.Equal("XMP", loaded.GetMetaValue("playerProfile"));
            Assert.Equal(Describe(s), Describe(loaded));
            Assert.Equal(2, loaded.LayoutPool.Layouts.Count);
            Assert.True(loaded.TimeslotPool.TimeslotList[1].IsScreenOff);
        }

        [Fact]
        public void PlainTemplateOpensWithTheSameCall()
        {
            string file = Path.Combine(m_Dir, "template.xml");
            File.WriteAllText(file,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><root xmlns=\"urn:schemas-britedex-org:fenraria-1-0\"><document><meta name=\"name\" value=\"Shop\"/></document>"
                + "<layoutInfo><layout id=\"11111111-1111-1111-1111-111111111111\" width=\"1280\" height=\"720\"><region id=\"22222222-2222-2222-2222-222222222222\" left=\"0\" top=\"0\" width=\"1280\" height=\"720\"/></layout></layoutInfo>"
                + "<contentInfo/><playlistInfo><playlist id=\"33333333-3333-3333-3333-333333333333\"/></playlistInfo>"
                + "<schedule><timeslot beginTime=\"09:00:00\" endTime=\"17:00:00\" days=\"MON-FRI\" layout=\"11111111-1111-1111-1111-111111111111\">"
                + "<play playlist=\"33333333-3333-3333-3333-333333333333\" defaultRegion=\"22222222-2222-2222-2222-222222222222\"/></timeslot></schedule></root>");
            Schedule s = new Schedule();
            Assert.True(s.LoadFile(file));
            Assert.Equal("Shop", s.GetMetaValue("name"));
            TimeSlot ts = s.TimeslotPool.TimeslotList.Single();
            Assert.Equal(new TimeSpan(9, 0, 0), ts.StartTime);
            Assert.Equal("FRI", ts.EndWeekday);
            Assert.Equal(0, ts.ChildsCopy.Single().Region.ZIndex);

            // The shipped template's slots cover the week its note names: weekdays and weekend.
            Schedule shipped = new Schedule();
            Assert.True(shipped.LoadFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppData", "template", "files", "opening_hours.xml")));
            Assert.True(Enumerable.Range(0, 7).All(d => shipped.TimeslotPool.TimeslotList.Any(t => t.GetDays()[d])));
        }

        [Fact]
        public void EditingACloneLeavesTheOriginalAlone()
        {
            Schedule s = Build();
            string before = Describe(s);
            Schedule clone = s.Clone();
            Assert.Equal(before, Describe(clone));

            TimeSlot first = clone.TimeslotPool.TimeslotList[0];
            clone.TimeslotPool.RemoveTimeslot(clone.TimeslotPool.TimeslotList[1].UUID);
            first.ChildsCopy[0].Playlist.RemoveAllPlayitem();
            first.EndTime = new TimeSpan(13, 0, 0);

            Assert.Equal(before, Describe(s));
            Assert.Equal(2, s.TimeslotPool.TimeslotList.Count);
        }

        [Fact]
        public void DamagedFileGivesFalse()
        {
            Schedule s = Build();
            string file = Path.Combine(m_Dir, "task.tsk");
            Assert.True(s.SaveFile(file, Schedule.FormatType.Compressed));
            byte[] data = File.ReadAllBytes(file);
            File.WriteAllBytes(file, data.Take(data.Length / 2).ToArray());
            Assert.False(new Schedule().LoadFile(file));
            File.WriteAllText(file, "<root><document>");
            Assert.False(new Schedule().LoadFile(file));
        }
    }
}
