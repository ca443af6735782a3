/*
 * Saves a schedule with one time slot of three children to a temporary compressed task file and
 * loads it into a fresh Schedule. It checks that times, days, regions and GPIO start types
 * survive, then that Layout.ConvertFromTimeslot rebuilds the editor's layout from the loaded slot.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using ZennoLix.Panda;
using ZennoLix.Panda.Task;
using FenraRia.UI.ProgramSchedule;

namespace FenraRia.Tests
{
    public class EditorTests
    {
        /// <summary>
        /// A slot with button playlists, as the looping editor saves it, read back through the
        /// editor's own conversion after a save and load of the task file.
        /// </summary>
        [Fact]
        public void ButtonSlotComesBackAsTheEditorSavedIt()
        {
            Schedule s = new Schedule();
            // After loading, the GetDays check expects flags 2 to 4 of seven set for "TUE-THU", so
            // index 0 is Sunday.
            TimeSlot ts = s.TimeslotPool.NewTimeslot("06:30:00", "22:15:00", "TUE-THU");
            ts.Layout.Size = new System.Drawing.Size(1280, 720);
            ts.Mode = TimeSlotMode.GpioOnceInterruptibleTriggerWhenAudience;
            TimeslotChild main = ts.NewChild(0, 0, 960, 720);
            main.Region.SetMetaValue("_videoSupport", "yes");
            main.Region.SetMetaValue("_imageSupport", "yes");
            // This child has main's rectangle and starts on Hgpio2, and the converted layout is
            // expected to count two regions for the three children.
            TimeslotChild button = ts.NewChild(0, 0, 960, 720);
            button.BeginGpio = ChannelBeginType.Hgpio2;
            TimeslotChild side = ts.NewChild(960, 0, 320, 720);
            side.Region.SetMetaValue("_widgetSupport", "yes");

            // The random name keeps a run from meeting an older file, and the finally block
            // deletes it even when an assertion fails.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".tsk");
            try
            {
                Assert.True(s.SaveFile(file, Schedule.FormatType.Compressed));
                Schedule loaded = new Schedule();
                Assert.True(loaded.LoadFile(file));
                TimeSlot back = loaded.TimeslotPool.TimeslotList.Single();

                Assert.Equal(new TimeSpan(6, 30, 0), back.StartTime);
                Assert.Equal(new TimeSpan(22, 15, 0), back.EndTime);
                Assert.Equal(new[] { false, false, true, true, true, false, false }, back.GetDays());

                UI.ProgramSchedule.Layout layout = UI.ProgramSchedule.Layout.ConvertFromTimeslot(back);
                Assert.Equal(GpioMode.OnceThenBackTriggerWhenAudience, layout.GpioMode);
                Assert.Equal(GpioMode.LoopAndBreak, layout.Audience);
                Assert.Equal(2, layout.RegionCount);
                UI.ProgramSchedule.Region right = layout.RegionList.Single(r => r.Start_X > 0.5);
                // The side child is 320 of the slot's 1280 wide, so its WidthRatio is 0.25,
                // compared to three decimals; its X of 960 is what the Start_X > 0.5 filter picks
                // out.
                Assert.Equal(0.25, right.WidthRatio, 3);
                Assert.True(right.ContentSupported.Widget);
                UI.ProgramSchedule.Region left = layout.RegionList.Single(r => r.Start_X == 0);
                Assert.True(left.ContentSupported.Video && left.ContentSupported.Image && !left.ContentSupported.Text);

                // Sorting makes the check ignore child order; the two Auto values belong to main
                // and side, which set no begin type.
                Assert.Equal(new[] { ChannelBeginType.Auto, ChannelBeginType.Auto, ChannelBeginType.Hgpio2 },
                    back.ChildsCopy.Select(c => c.BeginGpio).OrderBy(b => b).ToArray());
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
