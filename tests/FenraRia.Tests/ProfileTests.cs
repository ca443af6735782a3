using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml;
using Xunit;
using ZennoLix.Panda;
using ZennoLix.Panda.Configuration;
using ZennoLix.Panda.Preference;

namespace FenraRia.Tests
{
    public class ProfileTests
    {
        static readonly PlayerProfilePool Pool = new PlayerProfilePool();
        static readonly ProductProfile Product = new ProductProfile(Pool);
        static readonly Assembly MgrExp = Assembly.Load("MgrExp");

        // Read as LayoutTemplates, ProfileAdapter and CommonAPI read the program's resources.
        static XmlDocument ProgramXml(string resource, out XmlNamespaceManager ns)
        {
            var doc = new XmlDocument();
            using (var stream = MgrExp.GetManifestResourceStream(resource))
                doc.Load(stream);
            ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("ad", "urn:schemas-britedex-org:fenraria-conf-1-0");
            return doc;
        }

        [Fact]
        public void EachOfferedModelGivesTheEditorItsFiltersLayoutsAndTemplates()
        {
            XmlNamespaceManager ns;
            var templates = ProgramXml("FenraRia.AMConfig.xml", out ns).SelectNodes("//ad:layoutTemplateList/ad:layoutTemplate", ns)
                .Cast<XmlElement>().ToDictionary(t => new Guid(t.GetAttribute("uuid")));
            var wpfResources = new List<string>();
            using (var reader = new ResourceReader(MgrExp.GetManifestResourceStream("MgrExp.g.resources")))
                for (var e = reader.GetEnumerator(); e.MoveNext(); )
                    wpfResources.Add((string)e.Key);
            var icons = MgrExp.GetManifestResourceNames();

            foreach (var player in Product.GetPlayerList("mgrexp"))
            {
                // A saved task names its model by DeviceType name; the editor maps it back.
                var profile = Pool.GetProfile(Pool.GetType(player.Type.ToString()));
                Assert.Same(player.Profile, profile);
                Assert.Equal(player.Type, profile.InternalType);
                Assert.Contains(icons, n => n.EndsWith("player." + player.Type + ".png", StringComparison.OrdinalIgnoreCase));

                var kinds = new[] { profile.Content.Audio, profile.Content.Video, profile.Content.Image, profile.Content.Text, profile.Content.Widget };
                foreach (var kind in kinds.Where(k => k.Supported))
                    Assert.True(kind.Filter.Description.Length > 0 && kind.Filter.Filter.EndsWith(";"), player.Name);
                Assert.True(ZennoLix.Utility.File.IsExtensionInclude(profile.Content.Image.Filter.Filter, "photo.JPG"));

                var sizes = profile.Layout.Sizes;
                Assert.NotEmpty(sizes);
                Assert.Equal(sizes.Length, sizes.Select(s => s.Size + "/" + s.ScreenRotation).Distinct().Count());
                var offered = sizes.SelectMany(s => s.TemplateUuids).ToList();
                foreach (var size in sizes)
                    Assert.True(size.TemplateUuids.Length > 0 && size.TemplateUuids.All(templates.ContainsKey), player.Name + " " + size.Description);
                foreach (var path in offered.SelectMany(u => templates[u].SelectNodes(".|ad:region", ns).Cast<XmlElement>()).Select(e => e.GetAttribute("imagePath")))
                    Assert.Contains(path.TrimStart('/').ToLowerInvariant(), wpfResources);
                // Models with buttons get a button template and, on each size, an audience one; the others none.
                Assert.Equal(profile.Interactive.GpioButtonCount > 0, offered.Any(u => templates[u].HasAttribute("gpio")));
                foreach (var size in sizes)
                    Assert.Equal(profile.Interactive.GpioButtonCount > 0, FenraRia.UI.ProgramSchedule.Utilities.LayoutTemplates.GetTemplateLayouts(
                        new FenraRia.UI.LayoutSizeInfo { LayoutList = size.TemplateUuids.ToList() }).Any(l => l.Audience == FenraRia.UI.ProgramSchedule.GpioMode.LoopAndBreak));
                // The ES6425 export (NMP, CMP) drops text and writes one region: no text file is
                // offered, and no template of more than one region.
                if (player.Type.FamilyOfType() == DeviceHardwareFamily.ES6425)
                    Assert.True(profile.Content.Text.Filter.Filter.Length == 0 && offered.All(u => templates[u].SelectNodes("ad:region", ns).Count == 1), player.Name);
            }
        }

        [Fact]
        public void ModelsTheProductDoesNotOfferAreRefused()
        {
            foreach (var name in new[] { "XDS245", "Cabby", "no such model", "", null })
                Assert.Equal(DeviceType.Unknown, Pool.GetType(name));
            Assert.Null(Pool.GetProfile(DeviceType.XDS245));
            Assert.Equal(DeviceType.XMP2200, Pool.GetType("xmp2200"));
            Assert.Empty(Product.GetPlayerList("no such product"));
        }

        [Fact]
        public void DiscoveredPlayerGetsItsModelFromUuidPrefixAndModelName()
        {
            // PlayerStatus has only an internal constructor and Model setter (the player manager
            // creates it), so the test reaches them by reflection.
            Func<string, string, DeviceType> discovered = (uuid, model) =>
            {
                var status = (PlayerStatus)Activator.CreateInstance(typeof(PlayerStatus), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { new Guid(uuid) }, null);
                typeof(PlayerStatus).GetProperty("Model").SetValue(status, model);
                return status.Type;
            };
            Assert.Equal(DeviceType.NMP, discovered("EF8BDBCD-5FD2-457B-0123-001122334455", "NMP"));
            Assert.Equal(DeviceType.HMP, discovered("EF8BDBCD-5FD2-457B-0245-001122334455", "HMP-X"));
            Assert.Equal(DeviceType.XDS101, discovered("F1835D9F-BE8F-4054-9E6C-001122334455", "XDS-101"));
            Assert.Equal(DeviceType.XMP2200, discovered("F1835D9F-BE8F-4054-9E6C-643B4E484310", "XMP-2200"));
            Assert.Equal(DeviceType.XMP, discovered("F1835D9F-BE8F-4054-9E6C-001122334455", "XMP-generic"));
            Assert.Equal(DeviceType.Unknown, discovered("EF8BDBCD-5FD2-457B-0345-001122334455", "NMP"));
        }

        [Fact]
        public void ProductKeepsItsLicenceCheckAndOffersAModelForEachDriver()
        {
            var settings = new AMSettings("mgrexp", Product);
            Assert.True(settings.LicenseServer != null && settings.LicenseServer.IsAbsoluteUri, "LicenseService.Verify passes without a server");
            Assert.True(new Uri(settings.UpdateServer).IsAbsoluteUri);
            Assert.NotEqual(Guid.Empty, new Guid(settings.ProductId));
            Assert.Equal(80, settings.PlayerDefaultServicePortNumber);

            // Each network driver has a model to export to over the network; only the LAN mode
            // ones are configured and upgraded there, the ADAPI ones from a USB folder.
            foreach (var api in new[] { DeviceApi.LanModeApi, DeviceApi.Adapi10, DeviceApi.Adapi20 })
            {
                var groups = settings.ProductModels.Where(p => p.Type.ApiOfType() == api)
                    .SelectMany(p => p.Profile.ModuleGroups).Where(g => g.Name == "NETWORK" || g.Name == "USB").ToList();
                Assert.Contains(groups, g => g.Name == "NETWORK");
                foreach (var group in groups)
                {
                    var offered = group.Modules.Where(m => m.Enabled).Select(m => m.Name).ToList();
                    if (group.Name == "NETWORK")
                        Assert.Equal(api == DeviceApi.LanModeApi ? new[] { "EXPORT", "CONFIGURE", "UPGRADE", "PASSWORD" } : new[] { "EXPORT" }, offered);
                    else if (api != DeviceApi.LanModeApi)
                        Assert.Equal(new[] { "EXPORT", "UPGRADE" }, offered.Take(2));
                }
            }
            foreach (var upgrade in settings.ProductModels.SelectMany(p => p.Profile.ModuleGroups).SelectMany(g => g.Modules).Where(m => m.Name == "UPGRADE"))
                Assert.EndsWith(";", upgrade.Firmware.Filter);
        }

        [Fact]
        public void PlayerSettingsListsLoadForEachConfigurableModel()
        {
            XmlNamespaceManager ns;
            var us = ProgramXml("FenraRia.UI.Utilities.Timezone.TimezoneUS.xml", out ns).SelectSingleNode("//ad:SELECT", ns).ChildNodes.Cast<XmlNode>();
            var cn = ProgramXml("FenraRia.UI.Utilities.Timezone.TimezoneZhCN.xml", out ns).SelectSingleNode("//ad:SELECT", ns).ChildNodes.Cast<XmlNode>();
            Assert.Equal(us.Select(n => n.Attributes["id"].Value + n.Attributes["value"].Value), cn.Select(n => n.Attributes["id"].Value + n.Attributes["value"].Value));

            var devices = ProgramXml("FenraRia.AMConfig.xml", out ns).SelectSingleNode("//ad:deviceList", ns);
            foreach (var player in Product.GetPlayerList("mgrexp").Where(p => p.Profile.ModuleGroups.Any(g => g.Name == "NETWORK" && g.MutableModules.ContainsKey("CONFIGURE"))))
            {
                var device = devices.ChildNodes.Cast<XmlNode>().Single(d => d.Attributes["id"].Value.ToLower() == player.Type.ToString().ToLower());
                Assert.NotEmpty(device.SelectSingleNode(".//ad:configuration/*[@id='video_format']", ns).ChildNodes);
            }
        }
    }
}
