/*
 * Runs PlayerManager against PlayerStub players on ports from PlayerStub.FreeTcpPort, with one
 * subclass per API family and one for discovery. The abstract base loads the model list once for
 * all of them, keeps every stub it starts so Dispose can stop it, writes export sources into a
 * per-test temporary folder, and polls job and online states against deadlines. AddAndExport is
 * the common path: add by address, filter to the model, fail an export on the wrong password, log
 * in with the right one, then export and compare the stub's files. AddExportNoConfiguration adds
 * the refusals ADAPI models give.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Stubs.Player;
using Xunit;
using ZennoLix.Device;
using ZennoLix.Panda;
using ZennoLix.Panda.Configuration;
using ZennoLix.Panda.PlayerSupport;

namespace FenraRia.Tests
{
    /// <summary>
    /// PlayerManager as NetworkManager drives it, against stand-in players (stubs/PlayerStub) on
    /// free 127.0.0.1 ports. Nothing is sent anywhere else: discovery searches the stand-in's
    /// loopback SSDP port only.
    /// </summary>
    public abstract class PlayerManagerTests : IDisposable
    {
        // PlayerStatus's model tables are not made for two PlayerProfilePools loading at once, so
        // ours is loaded after the one ProfileTests loads in its type initializer.
        static readonly bool ProfilesLoaded = RunClassConstructor(typeof(ProfileTests));
        /// <summary>
        /// Static initializers run in textual order, so ProfilesLoaded, declared above, has run
        /// ProfileTests' type initializer before this pool is made; Pool and Models are shared by
        /// every test in every subclass.
        /// </summary>
        static readonly PlayerProfilePool Pool = new PlayerProfilePool();
        static readonly Player[] Models = new ProductProfile(Pool).GetPlayerList("mgrexp");

        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "PlayerManagerTests-" + Guid.NewGuid().ToString("N"));
        protected readonly List<PlayerStub> Players = new List<PlayerStub>();

        protected PlayerManagerTests()
        {
            Directory.CreateDirectory(Folder);
        }

        public void Dispose()
        {
            // Every stub started through StartPlayer is disposed here, including one a test
            // already disposed, as the discovery test does with its HMP, so that stub's Dispose
            // runs twice.
            foreach (var player in Players)
                player.Dispose();
            Directory.Delete(Folder, true);
        }

        static bool RunClassConstructor(Type type)
        {
            // RunClassConstructor runs a type's static constructor at most once, so this forces
            // ProfileTests' initialization or does nothing if it already ran; returning true lets
            // the call sit in a field initializer.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            return true;
        }

        protected static PlayerManager NewManager(params IPEndPoint[] discoveryTargets)
        {
            return new PlayerManager(Models, string.Empty, discoveryTargets.Length == 0 ? new IPEndPoint[0] : discoveryTargets);
        }

        protected PlayerStub StartPlayer(string model, string password)
        {
            // The stub joins Players before Start, so Dispose stops it even if Start throws.
            var player = new PlayerStub(model, PlayerStub.FreeTcpPort(), password) { RestartMilliseconds = 1500 };
            Players.Add(player);
            player.Start();
            return player;
        }

        protected string LocalFile(string name, string text)
        {
            var path = Path.Combine(Folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        protected static PlayerStatus StatusOf(PlayerManager manager, PlayerStub player)
        {
            // Single also asserts that the manager lists the stub's UUID exactly once; it throws
            // on none or several.
            return manager.PlayerStatus.Single(s => s.Uuid == player.Uuid);
        }

        protected static void WaitFor(Func<bool> condition, int seconds, Func<string> explain)
        {
            // The condition is tested before the deadline each round, so a condition that is
            // already true returns at once; otherwise the loop polls every 100 ms, about 600 times
            // for 60 seconds. explain runs every round too, because the message is built before
            // Assert.True checks the time.
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "Timed out: " + explain());
                Thread.Sleep(100);
            }
        }

        protected static JobState WaitForJob(PlayerStatus status, int seconds)
        {
            // A job counts as finished in any state but Pending and Executing; the status log
            // becomes the timeout message.
            WaitFor(() => status.JobState != JobState.Pending && status.JobState != JobState.Executing, seconds, () => status.Log);
            return status.JobState;
        }

        /// <summary>
        /// A player found with the factory password, which it does not take, then logged in with
        /// its own and sent an export.
        /// </summary>
        protected PlayerStatus AddAndExport(PlayerManager manager, string model, string script)
        {
            // The stub requires "secret", and the manager has not been given it, so its first
            // login is refused.
            var player = StartPlayer(model, "secret");
            var changes = 0;
            manager.StatusChanged += (s, e) => Interlocked.Increment(ref changes);

            Assert.True(manager.AddPlayer("127.0.0.1", player.Port));
            Assert.True(manager.SetModelFilter(DeviceTypeUtility.Parse(model)));
            var status = StatusOf(manager, player);
            Assert.Equal(DeviceTypeUtility.Parse(model), status.Type);
            Assert.True(status.OnlineState == OnlineState.InvalidPassword, status.OnlineState + ": " + status.Log);
            // An export sent with the wrong password is accepted as a job, then ends Failed and
            // leaves the player InvalidPassword.
            Assert.True(manager.NewJobExport(player.Uuid, new Dictionary<string, DeviceFile>()));
            Assert.Equal(JobState.Failed, WaitForJob(status, 60));
            Assert.Equal(OnlineState.InvalidPassword, status.OnlineState);

            // After the right password is set, the manager logs in again without another call;
            // WaitFor gives it 60 seconds.
            manager.SetPlayerPassword(player.Uuid, "secret");
            WaitFor(() => status.OnlineState == OnlineState.Online, 60, () => status.Log);

            // Export: the script to "/", content to "/media"; a file the schedule no longer
            // names goes.
            File.WriteAllText(Path.Combine(player.FilesFolder, "media", "old.jpg"), "old");
            // Keys are local sources and values are destinations; the clip is 20000 characters,
            // bigger than the rest.
            var files = new Dictionary<string, DeviceFile>
            {
                { LocalFile("script", "<smil/>"), new DeviceFile("/", script) },
                { LocalFile("photo.jpg", "jpeg bytes"), new DeviceFile("/media", "1a2b3c4d_photo.jpg") },
                { LocalFile("clip.mp4", new string('v', 20000)), new DeviceFile("/media", "5e6f7a8b_clip.mp4") },
            };
            Assert.True(manager.NewJobExport(player.Uuid, files));
            // While the first export is queued or running, a second one for the same player is
            // refused.
            Assert.False(manager.NewJobExport(player.Uuid, files));
            Assert.Equal(JobState.Completed, WaitForJob(status, 60));
            // The comparison keeps order, so ListFiles must return paths in ordinal order, where
            // "PLAYLIST.0" and "index.smil" both sort before "media/..."; old.jpg must be gone,
            // and names ending in .tmp are ignored.
            Assert.Equal(new[] { "media/1a2b3c4d_photo.jpg", "media/5e6f7a8b_clip.mp4", script }.OrderBy(f => f, StringComparer.Ordinal), player.ListFiles().Where(f => !f.EndsWith(".tmp")));
            foreach (var pair in files)
                Assert.Equal(File.ReadAllText(pair.Key), File.ReadAllText(Path.Combine(player.FilesFolder, pair.Value.RelativePath)));
            Assert.Equal(0, manager.PlayerPendingCount + manager.PlayerExecutingCount);
            Assert.Contains("Export completed", status.Log);
            Assert.True(changes > 0);
            return status;
        }

        /// <summary>
        /// An ADAPI player takes its settings and firmware from a USB folder: the network refuses
        /// configure, password and upgrade.
        /// </summary>
        protected void AddExportNoConfiguration(string model)
        {
            var manager = NewManager();
            var status = AddAndExport(manager, model, "index.smil");
            // The refusal happens at submission: each call returns false, the earlier export stays
            // Completed, and the stub keeps "secret".
            Assert.False(manager.NewJobConfigure(status.Uuid, new Dictionary<string, string> { { "nickname", "Lobby" } }));
            Assert.False(manager.NewJobConfigure(status.Uuid, new Dictionary<string, string> { { "admin_passwd", "newpass" } }));
            Assert.False(manager.NewJobUpgrade(status.Uuid, LocalFile("firmware.pkg", "firmware image")));
            Assert.Equal(JobState.Completed, status.JobState);
            Assert.Equal("secret", Players[0].Password);
        }
    }

    public class LanModePlayerTests : PlayerManagerTests
    {
        [Fact]
        public void HmpTakesExportConfigurationAndFirmware()
        {
            var manager = NewManager();
            var status = AddAndExport(manager, "HMP", "PLAYLIST.0");
            var player = Players[0];
            Assert.NotEmpty(status.Version);
            Assert.Equal("StubHMP", status.GetSettingValue("nickname"));

            // Configure as the dialog sends it (W_DeviceConfig): only the names the player lists,
            // with a new value; the new password is the manager's login from then on.
            var typed = new Dictionary<string, string>
            {
                { "nickname", "Lobby" }, { "timezone", "Europe/Berlin" }, { "tzcode", "CET-1CEST" }, { "aspect_ratio", "4 3" }, { "admin_passwd", "newpass" },
            };
            // Only the even indexes of Settigns are taken as setting names.
            var listed = status.Settigns.Where((name, i) => i % 2 == 0).ToList();
            // A typed pair passes if the player lists its name and holds a different value; the
            // next check needs all five to pass, so a value the stub already held would drop out
            // and fail it.
            var settings = typed.Where(p => listed.Contains(p.Key) && status.GetSettingValue(p.Key) != p.Value).ToDictionary(p => p.Key, p => p.Value);
            Assert.Equal(typed.Keys, settings.Keys);
            Assert.True(manager.NewJobConfigure(player.Uuid, settings));
            Assert.Equal(JobState.Completed, WaitForJob(status, 60));
            Assert.Equal("Lobby", player.Settings["nickname"]);
            Assert.Equal("Europe/Berlin", player.Settings["timezone"]);
            Assert.Equal("4 3", player.Settings["aspect_ratio"]);
            Assert.Equal("newpass", player.Password);
            Assert.Equal("Lobby", status.GetSettingValue("nickname"));
            // Configure does not restart the stub; the upgrade below restarts it once.
            Assert.Equal(0, player.RestartCount);

            // Upgrade: the package arrives, the player restarts and reports the new version.
            var firmware = LocalFile("HMP-STUB-UPGRADE-2.3.0.r1.pkg", "firmware image");
            // The stub takes its new version from the package name: HMP-STUB-UPGRADE-2.3.0.r1.pkg
            // gives 2.3.0.r1, which the status then reports too.
            Assert.True(manager.NewJobUpgrade(player.Uuid, firmware));
            Assert.Equal(JobState.Completed, WaitForJob(status, 90));
            Assert.Equal("firmware image", File.ReadAllText(Path.Combine(player.FirmwareFolder, "HMP-STUB-UPGRADE-2.3.0.r1.pkg")));
            Assert.Equal(1, player.RestartCount);
            Assert.Equal("2.3.0.r1", player.FirmwareVersion);
            Assert.Equal("2.3.0.r1", status.Version);
            Assert.Equal(OnlineState.Online, status.OnlineState);
        }

        [Fact]
        public void CancelledExportEndsCancelled()
        {
            // An NMP with an empty password logs in at once; the one-second upload delay keeps the
            // export sending long enough to cancel it midway.
            var player = StartPlayer("NMP", string.Empty);
            player.UploadDelayMilliseconds = 1000;
            var manager = NewManager();
            Assert.True(manager.AddPlayer("127.0.0.1", player.Port));
            var status = StatusOf(manager, player);
            Assert.Equal(OnlineState.Online, status.OnlineState);
            Assert.Equal("1.5.6.r6", status.Version);

            // Four files, c0 to c3, each go to /media as c0.dsa to c3.dsa.
            var files = Enumerable.Range(0, 4).ToDictionary(i => LocalFile("c" + i, "content " + i), i => new DeviceFile("/media", "c" + i + ".dsa"));
            Assert.True(manager.NewJobExport(player.Uuid, files));
            // The cancel is sent only once the job message starts with "Sending", so it lands
            // during transfer and fewer than four files arrive.
            WaitFor(() => status.JobStateMessage.StartsWith("Sending"), 30, () => status.Log);
            manager.CancalJob(player.Uuid);
            Assert.Equal(JobState.Canceled, WaitForJob(status, 30));
            Assert.True(player.ListFiles().Count(f => f.StartsWith("media/c")) < 4);

            // A pending job is cancelled at once, and the player takes the next job.
            Assert.False(manager.NewJobExport(Guid.NewGuid(), files));
            // The player accepts a configure job right after the cancelled export and completes
            // it.
            Assert.True(manager.NewJobConfigure(player.Uuid, new Dictionary<string, string> { { "nickname", "Again" } }));
            Assert.Equal(JobState.Completed, WaitForJob(status, 30));
            Assert.Equal("Again", player.Settings["nickname"]);

            // Storage without a media folder is formatted, and the export goes on.
            Directory.Delete(Path.Combine(player.FilesFolder, "media"), true);
            Assert.True(manager.NewJobExport(player.Uuid, new Dictionary<string, DeviceFile> { { LocalFile("a.jpg", "jpeg"), new DeviceFile("/media", "a.jpg") } }));
            Assert.Equal(JobState.Completed, WaitForJob(status, 60));
            Assert.Contains("media/a.jpg", player.ListFiles());
        }
    }

    public class Adapi10PlayerTests : PlayerManagerTests
    {
        [Fact]
        public void XmpTakesExportButNoConfigurationOverTheNetwork()
        {
            AddExportNoConfiguration("XMP");
            // XMP's play address is a file URI under user-data, while XMP2200 below gets an HTTP
            // one.
            Assert.Equal("file:///user-data/index.smil", Players[0].PlayUri);
        }
    }

    public class Adapi20PlayerTests : PlayerManagerTests
    {
        [Fact]
        public void Xmp2200TakesExportButNoConfigurationOverTheNetwork()
        {
            AddExportNoConfiguration("XMP2200");
            Assert.Equal("http://localhost:8080/v2/user-data/index.smil", Players[0].PlayUri);
        }
    }

    public class PlayerDiscoveryTests : PlayerManagerTests
    {
        [Fact]
        public void AutoDetectFindsTheStandInOnTheLoopbackTarget()
        {
            var hmp = StartPlayer("HMP", string.Empty);
            var xmp = StartPlayer("XMP2200", string.Empty);
            // StartSsdp(0) returns the port the stub's SSDP side took, and each port becomes a
            // loopback discovery target.
            var targets = new[] { hmp, xmp }.Select(p => new IPEndPoint(IPAddress.Loopback, p.StartSsdp(0))).ToArray();
            var manager = NewManager(targets);

            // The checks follow at once, so AutoDetect finishes its search before it returns.
            manager.AutoDetect();
            Assert.Equal(new[] { hmp.Uuid, xmp.Uuid }.OrderBy(u => u), manager.PlayerStatus.Select(s => s.Uuid).OrderBy(u => u));
            var status = StatusOf(manager, hmp);
            Assert.Equal("localhost", status.Host);
            Assert.Equal(DeviceType.HMP, status.Type);
            Assert.Equal(OnlineState.Online, status.OnlineState);
            Assert.Equal(DeviceType.XMP2200, StatusOf(manager, xmp).Type);

            // A player that stopped reads Off line after the next search.
            hmp.Dispose();
            manager.AutoDetect();
            // Only the disposed stub turns Missing; the other stays Online.
            Assert.Equal(OnlineState.Missing, status.OnlineState);
            Assert.Equal(OnlineState.Online, StatusOf(manager, xmp).OnlineState);

            // The model filter lists one model; a model the product does not offer is refused.
            Assert.True(manager.SetModelFilter(DeviceType.XMP2200));
            Assert.Equal(new[] { xmp.Uuid }, manager.PlayerStatus.Select(s => s.Uuid));
            Assert.False(manager.SetModelFilter(DeviceType.Cosmos));
            // A refused filter leaves the previous one in place, with its one player.
            Assert.Single(manager.PlayerStatus);

            manager.SetPlayerMetadata(xmp.Uuid, "checked", "true");
            Assert.Equal("true", manager.GetPlayerMetadata(xmp.Uuid, "checked"));
            // A key never set reads as an empty string, even for a player the filter hides.
            Assert.Equal(string.Empty, manager.GetPlayerMetadata(hmp.Uuid, "checked"));
            manager.RemovePlayer(xmp.Uuid);
            Assert.Empty(manager.PlayerStatus);
        }
    }
}
