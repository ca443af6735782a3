using System;
using System.IO;
using ZennoLix.Panda.Configuration;
using ZennoLix.Panda.PlayerSupport;
using ZennoLix.Panda.Preference;
using ZennoLix.Panda.Translator;
using ZennoLix.Utility;

namespace FenraRia
{
    /// <summary>
    /// The services the whole program shares: settings, the product and player profiles, the
    /// recent files, the players and the translators. Start builds them once, before the main
    /// window; every screen then reads them from here.
    /// </summary>
    public static class ManagerService
    {
        /// <summary>
        /// The product this program runs as; its facts are in the product profile.
        /// </summary>
        public const string ProductCode = "mgrexp";

        public static AMSettings Settings { get; private set; }
        public static ProductProfile ProductProfile { get; private set; }
        public static PlayerProfilePool PlayerProfilePool { get; private set; }
        public static WidgetProfile WidgetProfile { get; private set; }
        public static Recent Recent { get; private set; }
        public static RecycleBin RecycleBin { get; private set; }
        public static TranslatorManager TranslatorManager { get; private set; }
        public static PlayerManager PlayerManager { get; private set; }

        public static void Start()
        {
            PlayerProfilePool = new PlayerProfilePool();
            ProductProfile = new ProductProfile(PlayerProfilePool);
            Settings = new AMSettings(ProductCode, ProductProfile);
            Directory.CreateDirectory(Settings.DataDir);
            WidgetProfile = new WidgetProfile(Settings.InternalContentDir);
            Recent = new Recent(Path.Combine(Settings.DataDir, "recent"), Settings.MaxRecentTask, Settings.MaxRecentMediaInXml);
            RecycleBin = new RecycleBin(Path.Combine(Settings.TempDir, "recycle"));
            TranslatorManager = new TranslatorManager();
            PlayerManager = new PlayerManager(Settings.ProductModels, Settings.PlayerDefaultPassword, Settings.DiscoveryTargets);
        }

        /// <summary>
        /// Keeps what the user changed for the next run and removes the temporary files.
        /// </summary>
        public static void Stop()
        {
            Settings.Save();
            Recent.Save();
            RecycleBin.Dispose();
        }
    }
}
