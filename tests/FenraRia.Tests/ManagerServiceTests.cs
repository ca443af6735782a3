/*
 * Checks that ManagerService writes its recent lists and settings on Stop and reads them back on
 * the next Start, under a data folder taken from XDG_DATA_HOME. It also checks that settings which
 * cannot be written do not stop the recent lists from being saved.
 */
using System;
using System.IO;
using Xunit;
using ZennoLix.Panda;
using ZennoLix.Panda.Preference;

// The services are static, as in the program, so tests that start them must not run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenraRia.Tests
{
    public class ManagerServiceTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own home folder; Dispose restores the old variable and
        /// deletes the folder if it exists.
        /// </summary>
        private readonly string m_Home = Path.Combine(Path.GetTempPath(), "home" + Guid.NewGuid().ToString("N"));
        private readonly string m_OldHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public ManagerServiceTests() { Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_Home); }
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_OldHome);
            if (Directory.Exists(m_Home)) Directory.Delete(m_Home, true);
        }

        [Fact]
        public void WhatTheUserChangedIsThereOnTheNextStart()
        {
            ManagerService.Start();
            Assert.StartsWith(m_Home, ManagerService.Settings.DataDir);
            ManagerService.Recent.AddTaskFile("/shows/lobby.tsk");
            ManagerService.Recent.AddTaskFile("/shows/window.tsk");
            ManagerService.Recent.AddModelSelection(DeviceType.HMP);
            ManagerService.Recent.AddDeviceFile("/media/a.jpg", "1234");
            ManagerService.Settings.LastUserLanguage = "fr-FR";
            ManagerService.Settings.LastUserTaskFrom = AMSettings.LastUserTaskFromType.Recent;
            ManagerService.Stop();

            ManagerService.Start();
            // The newest comes first, because window.tsk was added after lobby.tsk.
            Assert.Equal(new[] { "/shows/window.tsk", "/shows/lobby.tsk" }, ManagerService.Recent.GetTaskFiles());
            // The selection time is checked against a five-minute window, not for equality, so
            // storage rounding and test run time do not matter.
            Assert.True(DateTime.UtcNow - ManagerService.Recent.GetModelSelectionLruUtc(DeviceType.HMP) < TimeSpan.FromMinutes(5));
            // A model that was never selected reports DateTime.MaxValue instead of a time.
            Assert.Equal(DateTime.MaxValue, ManagerService.Recent.GetModelSelectionLruUtc(DeviceType.NMP));
            Assert.Equal("1234", ManagerService.Recent.GetDeviceFileUUID("/media/a.jpg"));
            Assert.Equal("fr-FR", ManagerService.Settings.LastUserLanguage);
            Assert.Equal(AMSettings.LastUserTaskFromType.Recent, ManagerService.Settings.LastUserTaskFrom);

            // Settings that cannot be written do not keep the recent files from being saved.
            string file = Path.Combine(ManagerService.Settings.DataDir, "settings");
            // With a folder where the settings file was, writing settings on the next Stop fails,
            // yet hall.tsk, added afterwards, comes back first.
            File.Delete(file);
            Directory.CreateDirectory(file);
            ManagerService.Recent.AddTaskFile("/shows/hall.tsk");
            ManagerService.Stop();
            ManagerService.Start();
            Assert.Equal("/shows/hall.tsk", ManagerService.Recent.GetTaskFiles()[0]);
        }
    }
}
