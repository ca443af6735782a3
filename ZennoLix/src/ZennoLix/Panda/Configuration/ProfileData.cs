using System;
using System.IO;
using System.Xml;

namespace ZennoLix.Panda.Configuration
{
    /// <summary>
    /// Reads the profile data files built into this assembly. Each is named
    /// "ZennoLix.Panda.Configuration." plus its file name, e.g. "ZennoLix.Panda.Configuration.PlayerProfile.xml".
    /// </summary>
    internal static class ProfileData
    {
        internal static XmlDocument Load(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            // No DTDs or external entities are fetched while loading.
            doc.XmlResolver = null;
            using (Stream stream = typeof(ProfileData).Assembly.GetManifestResourceStream("ZennoLix.Panda.Configuration." + fileName))
            {
                doc.Load(stream);
            }
            return doc;
        }

        /// <summary>
        /// "true" in any case is true; anything else, including a missing attribute, is false.
        /// </summary>
        internal static bool GetBool(XmlElement element, string name)
        {
            return element.GetAttribute(name).Equals("true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
