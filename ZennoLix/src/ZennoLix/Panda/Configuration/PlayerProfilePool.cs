using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using ZennoLix.Device;

namespace ZennoLix.Panda.Configuration
{
    /// <summary>
    /// The profiles of the player models, read from PlayerProfile.xml. Loading also tells
    /// PlayerStatus which UUID prefix and model name mean which model, so that a discovered
    /// player gets its DeviceType.
    /// </summary>
    public class PlayerProfilePool
    {
        private Dictionary<DeviceType, Profile> m_Profiles = new Dictionary<DeviceType, Profile>();

        public PlayerProfilePool()
        {
            XmlDocument doc = ProfileData.Load("PlayerProfile.xml");

            Dictionary<string, Guid[]> templateGroups = new Dictionary<string, Guid[]>();
            foreach (XmlElement group in doc.SelectNodes("/playerProfiles/templateGroup"))
            {
                List<Guid> uuids = new List<Guid>();
                foreach (XmlElement template in group.SelectNodes("template"))
                {
                    uuids.Add(new Guid(template.InnerText));
                }
                templateGroups.Add(group.GetAttribute("id"), uuids.ToArray());
            }

            foreach (XmlElement element in doc.SelectNodes("/playerProfiles/profile"))
            {
                Profile profile = new Profile(element, templateGroups);
                m_Profiles.Add(profile.InternalType, profile);

                // A model without a <discovery> (e.g. one that is only written to a card) is
                // never found on the network.
                foreach (XmlElement discovery in element.SelectNodes("discovery"))
                {
                    List<string> models = new List<string>();
                    foreach (XmlElement model in discovery.SelectNodes("model"))
                    {
                        models.Add(model.InnerText);
                    }
                    PlayerStatus.AddPlayerProfile(profile.InternalType,
                        new Guid(discovery.GetAttribute("uuid")),
                        Int32.Parse(discovery.GetAttribute("prefixBytes"), CultureInfo.InvariantCulture),
                        models,
                        _version(discovery.GetAttribute("minExportVersion")),
                        _version(discovery.GetAttribute("minConfigureVersion")));
                }
            }
        }

        /// <summary>
        /// The model whose DeviceType name is given, ignoring case, e.g. "xmp2200" gives XMP2200.
        /// A name with no profile here, null included, gives Unknown.
        /// </summary>
        public DeviceType GetType(string name)
        {
            if (name != null)
            {
                foreach (DeviceType type in m_Profiles.Keys)
                {
                    if (type.ToString().Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        return type;
                    }
                }
            }
            return DeviceType.Unknown;
        }

        /// <summary>
        /// Null when the model has no profile.
        /// </summary>
        public Profile GetProfile(DeviceType type)
        {
            Profile profile;
            if (m_Profiles.TryGetValue(type, out profile))
            {
                return profile;
            }
            return null;
        }

        private static DeviceVersion _version(string str)
        {
            DeviceVersion version = DeviceVersion.Parse(str);
            return version == null ? DeviceVersion.Empty : version;
        }
    }
}
