using System;
using System.IO;
using FenraRia.Updater;
using Stubs.Update;
using Xunit;
using ZennoLix.Panda;

namespace FenraRia.Tests
{
    /// <summary>
    /// Help / Check for update as Window1.mi_Update_Click starts it, against the stand-in update
    /// server (stubs/UpdateServer) on a free 127.0.0.1 port, which the variable setting
    /// updateServer names. FenraRia.Updater.Updater itself does not load under Mono (it holds a WPF
    /// Window), so its check is followed as far as Mono allows: what UpdateXml.LoadFrom reads with
    /// the program's settings.
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        private const string Ns = "http://schemas.britedex.org/ame-update-1-0";

        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "upd" + Guid.NewGuid().ToString("N"));
        private readonly string m_OldHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly string m_Site;
        private readonly UpdateServer m_Server;

        public UpdaterTests()
        {
            m_Site = Path.Combine(m_Dir, "site");
            Directory.CreateDirectory(m_Site);
            m_Server = new UpdateServer(m_Site, Stubs.Player.PlayerStub.FreeTcpPort());
            m_Server.Start();

            // The user's settings file in the data folder names the stand-in.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(m_Dir, "home"));
            ManagerService.Start();
            string settings = Path.Combine(ManagerService.Settings.DataDir, "settings");
            ManagerService.Stop();
            File.WriteAllText(settings, "<settings><updateServer>" + m_Server.FileUri("update.xml") + "</updateServer></settings>");
            ManagerService.Start();
            Assert.Equal(m_Server.FileUri("update.xml").ToString(), ManagerService.Settings.UpdateServer);
        }

        public void Dispose()
        {
            ManagerService.Stop();
            m_Server.Dispose();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_OldHome);
            Directory.Delete(m_Dir, true);
        }

        private void Site(string name, string text) { File.WriteAllText(Path.Combine(m_Site, name), text); }

        private static string Document(string productId, string version, string file)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><updates xmlns=\"" + Ns + "\">"
                + "<product id=\"{00000000-0000-0000-0000-000000000001}\"><update><module name=\"main\"><version>99.0.0.0</version><file>other.msi</file></module></update></product>"
                + "<product id=\"" + productId + "\"><update>"
                + "<module name=\"help\"><version>99.0.0.0</version><file>help.msi</file></module>"
                + "<module name=\"main\"><version>" + version + "</version><file>" + file + "</file></module>"
                + "</update></product></updates>";
        }

        /// <summary>The update document as the check reads it, with the program's settings.</summary>
        private static UpdateXml Load()
        {
            return UpdateXml.LoadFrom(new Uri(ManagerService.Settings.UpdateServer), new Guid(ManagerService.Settings.ProductId));
        }

        [Fact]
        public void ANewerVersionOnTheServerIsAnUpdate()
        {
            Site("update.xml", Document(ManagerService.Settings.ProductId, "2.5.0.0", "update.msi"));
            UpdateXml info = Load();
            Assert.Equal(new Version(2, 5, 0, 0), info.Version);
            Assert.Equal(new Guid(ManagerService.Settings.ProductId), info.ProductId);
            Assert.Equal("update.msi", info.File);

            // The product id may be written in any case and braces.
            Site("update.xml", Document("{" + ManagerService.Settings.ProductId.ToLowerInvariant() + "}", "3.0", "http://127.0.0.1:1/download.html"));
            info = Load();
            Assert.Equal(new Version(3, 0), info.Version);
            Assert.Equal("http://127.0.0.1:1/download.html", info.File);
        }

        [Fact]
        public void NoAnswerOrAWrongOneIsNoUpdate()
        {
            // No document on the server (404), not XML, another product only.
            Assert.Null(Load());
            Site("update.xml", "<html><body>Service unavailable");
            Assert.Null(Load());
            Site("update.xml", Document(Guid.NewGuid().ToString(), "9.0.0.0", "update.msi"));
            Assert.Null(Load());

            // A version that does not parse reads as 0.0.0.0, older than any.
            Site("update.xml", Document(ManagerService.Settings.ProductId, "next", "update.msi"));
            Assert.Equal(new Version(0, 0, 0, 0), Load().Version);

            // Nothing listens on the port.
            m_Server.Dispose();
            Site("update.xml", Document(ManagerService.Settings.ProductId, "9.0.0.0", "update.msi"));
            Assert.Null(Load());
        }
    }
}
