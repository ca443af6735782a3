using System;
using System.Xml.Serialization;

namespace ZennoLix.Adapi
{
    /// <summary>
    /// config.xml that an ADAPI player reads from the root of a USB drive: the password it then
    /// takes for its console.
    /// </summary>
    [XmlRoot("config")]
    public class ConfigXml
    {
        public class SecuritySettings
        {
            [XmlElement("password")]
            public string Password = string.Empty;
        }

        [XmlElement("security")]
        public SecuritySettings Security = new SecuritySettings();
    }
}
