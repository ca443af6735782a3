/*
 * Runs LocalAdapter's copy lists into temporary folders that act as a USB or CF drive: the export
 * layout of each model family, detection and listing of older exports to delete, and where
 * firmware packages land. Each test gets a fresh folder and XDG_DATA_HOME with ManagerService
 * running; Dispose stops the service, restores the variable and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using ZennoLix.Device;
using ZennoLix.Panda;
using FenraRia.UI.PlayerAccessor;
using FenraRia.UI.PlayerAccessor.Control_Utility;

namespace FenraRia.Tests
{
    /// <summary>USB/CF export and firmware to a folder, as PlayerAccessor drives LocalAdapter.</summary>
    public class LocalAdapterTests : IDisposable
    {
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "usb" + Guid.NewGuid().ToString("N"));
        private readonly string m_OldHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public LocalAdapterTests()
        {
            Directory.CreateDirectory(Path.Combine(m_Dir, "src"));
            // Setting XDG_DATA_HOME before ManagerService.Start points the service's data folder
            // into the test folder, as ManagerServiceTests checks for DataDir.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(m_Dir, "home"));
            ManagerService.Start();
        }

        public void Dispose()
        {
            ManagerService.Stop();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_OldHome);
            Directory.Delete(m_Dir, true);
        }

        /// <summary>
        /// Each source file holds its own name as text, so any copy can be traced back to its
        /// source.
        /// </summary>
        private string Source(string name) { string p = Path.Combine(m_Dir, "src", name); File.WriteAllText(p, name); return p; }

        /// <summary>Copies as bgw_CopyFiles_DoWork does and lists what the drive then holds.</summary>
        private string[] ExportTo(DeviceType model, bool cf, string drive)
        {
            Directory.CreateDirectory(drive);
            var list = new Dictionary<string, DeviceFile>
            {
                { Source("PLAYLIST.0"), new DeviceFile("/", "PLAYLIST.0") },
                { Source("index.smil"), new DeviceFile("/", "index.smil") },
                { Source("clip.mp4"), new DeviceFile("/media", "1a2b3c4d_clip.mp4") },
            };
            // Each pair maps a source path to its destination under the drive; creating each
            // destination's folder and copying every pair is the whole copy step.
            foreach (var copy in LocalAdapter.GetExportCopyList(model, cf, list, drive, "pw12", "16 9"))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(copy.Value));
                File.Copy(copy.Key, copy.Value, true);
            }
            // Paths become drive-relative with forward slashes and ordinal order, so expected
            // arrays match on any OS; ordinal order puts upper case first, so "SMIL/..." precedes
            // "config.xml".
            return Directory.GetFiles(drive, "*", SearchOption.AllDirectories).Select(f => f.Substring(drive.Length + 1).Replace('\\', '/')).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void ExportLeavesTheLayoutEachFamilyReads()
        {
            string hmp = Path.Combine(m_Dir, "hmp");
            // HMP puts the content under Sync with HMP.conf at the root; XMP2200 uses SMIL with
            // config.xml; an NMP CF card takes the files at the root and nothing more.
            Assert.Equal(new[] { "HMP.conf", "Sync/PLAYLIST.0", "Sync/index.smil", "Sync/media/1a2b3c4d_clip.mp4" }, ExportTo(DeviceType.HMP, false, hmp));
            Assert.Equal(new[] { "admin_password='pw12'", "aspect_ratio='16 9'" }, File.ReadAllLines(Path.Combine(hmp, "HMP.conf")));

            string adapi = Path.Combine(m_Dir, "xmp2200");
            Assert.Equal(new[] { "SMIL/PLAYLIST.0", "SMIL/index.smil", "SMIL/media/1a2b3c4d_clip.mp4", "config.xml" }, ExportTo(DeviceType.XMP2200, false, adapi));
            Assert.Contains("<password>pw12</password>", File.ReadAllText(Path.Combine(adapi, "config.xml")));

            Assert.Equal(new[] { "PLAYLIST.0", "index.smil", "media/1a2b3c4d_clip.mp4" }, ExportTo(DeviceType.NMP, true, Path.Combine(m_Dir, "cf")));
        }

        [Fact]
        public void OlderExportsAreFoundForCleaningFirst()
        {
            string drive = Path.Combine(m_Dir, "old");
            // An empty folder counts as clean; an HMP export plus an old upgrade package makes it
            // unclean.
            Assert.True(LocalAdapter.IsFolderClean(DeviceType.HMP, Directory.CreateDirectory(drive).FullName));
            ExportTo(DeviceType.HMP, false, drive);
            File.WriteAllText(Path.Combine(drive, "HMP-1-UPGRADE-2.pkg"), "old firmware");
            Assert.False(LocalAdapter.IsFolderClean(DeviceType.HMP, drive));
            // For LanModeApi the delete list holds the media file, HMP.conf, PLAYLIST.0 and the
            // package but leaves the exported index.smil; for Adapi10 it holds only index.smil and
            // the media file.
            string[] delete = LocalAdapter.GetDeleteFiles(DeviceApi.LanModeApi, drive).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal).ToArray();
            Assert.Equal(new[] { "1a2b3c4d_clip.mp4", "HMP-1-UPGRADE-2.pkg", "HMP.conf", "PLAYLIST.0" }, delete);

            string smil = Path.Combine(m_Dir, "smil");
            ExportTo(DeviceType.XMP, false, smil);
            Assert.False(LocalAdapter.IsFolderClean(DeviceType.XMP, smil));
            Assert.Equal(new[] { "1a2b3c4d_clip.mp4", "index.smil" }, LocalAdapter.GetDeleteFiles(DeviceApi.Adapi10, smil).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal).ToArray());
        }

        [Fact]
        public void FirmwareGoesWhereTheModelsUpgradeReadsIt()
        {
            string drive = Directory.CreateDirectory(Path.Combine(m_Dir, "fw")).FullName;
            string pkg = Source("HMP-2.2.3-UPGRADE-r11.pkg");
            // The array gives password, drive and package in that order; the HMP package is copied
            // to the drive root under its own name, and the generated HMP.conf names it in
            // firmware_upgrade.
            var hmp = LocalAdapter.GetUpgradeCopyList(DeviceType.HMP, AccessMode.USB, new[] { "pw12", drive, pkg });
            Assert.Equal(Path.Combine(drive, "HMP-2.2.3-UPGRADE-r11.pkg"), hmp[pkg]);
            string conf = hmp.Single(c => c.Value.EndsWith("HMP.conf")).Key;
            Assert.Equal(new[] { "admin_password='pw12'", "firmware_upgrade='HMP-2.2.3-UPGRADE-r11.pkg'" }, File.ReadAllLines(conf));

            string xmp = Source("SMP863X-ADAPI-UPGRADE-1.2.pkg");
            // An XMP with an empty password also gets its package at the drive root.
            Assert.Equal(Path.Combine(drive, "SMP863X-ADAPI-UPGRADE-1.2.pkg"), LocalAdapter.GetUpgradeCopyList(DeviceType.XMP, AccessMode.USB, new[] { "", drive, xmp }).Single(c => c.Key == xmp).Value);

            string zip = Path.Combine(m_Dir, "src", "nmp.generic.eng.maintenance.zip");
            using (var z = new ZipOutputStream(File.Create(zip)))
                foreach (string name in new[] { "bank30.rom.generic.eng", "checksum.s", "maintenance.sh", "updater.sign", "rootfs.jffs2.pad" })
                {
                    z.PutNextEntry(new ZipEntry(name));
                    z.Write(new byte[] { 1 }, 0, 1);
                }
            // For an NMP CF card, each of the zip's five entries becomes a copy straight into the
            // drive root, with no subfolders and no other files.
            var cf = LocalAdapter.GetUpgradeCopyList(DeviceType.NMP, AccessMode.CF, new[] { "", drive, zip });
            Assert.Equal(new[] { "bank30.rom.generic.eng", "checksum.s", "maintenance.sh", "rootfs.jffs2.pad", "updater.sign" }, cf.Values.Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal).ToArray());
            Assert.All(cf.Values, v => Assert.Equal(drive, Path.GetDirectoryName(v)));
        }
    }
}
