using System;
using System.Collections.Generic;
using System.Xml;

namespace ZennoLix.Panda.Configuration
{
    /// <summary>
    /// A model a product offers, in the product's words: the name and description the model menu
    /// shows, and per content kind the model cannot play a note for the user.
    /// </summary>
    public class Player
    {
        private DeviceType m_Type;
        private string m_Name;
        private string m_Description;
        private Profile m_Profile;
        private Dictionary<PlayitemType, string> m_Unsupported = new Dictionary<PlayitemType, string>();

        internal Player(XmlElement element, PlayerProfilePool pool)
        {
            m_Type = (DeviceType)Enum.Parse(typeof(DeviceType), element.GetAttribute("type"));
            m_Name = element.GetAttribute("name");
            m_Description = element.GetAttribute("description");
            m_Profile = pool.GetProfile(m_Type);
            foreach (XmlElement unsupported in element.SelectNodes("unsupported"))
            {
                m_Unsupported.Add((PlayitemType)Enum.Parse(typeof(PlayitemType), unsupported.GetAttribute("content")), unsupported.InnerText);
            }
        }

        public DeviceType Type
        {
            get { return m_Type; }
        }

        public string Name
        {
            get { return m_Name; }
        }

        public string Description
        {
            get { return m_Description; }
        }

        public Profile Profile
        {
            get { return m_Profile; }
        }

        public Dictionary<PlayitemType, string> Unsupported
        {
            get { return m_Unsupported; }
        }
    }

    /// <summary>
    /// The products, read from ProductProfile.xml: per product code its settings (manufacturer,
    /// name, productId, nickname, updateServer, licenseServer, defaultPlayerServicePortNumber,
    /// defaultPassword) and the models it offers, in menu order.
    /// </summary>
    public class ProductProfile
    {
        private Dictionary<string, Dictionary<string, string>> m_Values = new Dictionary<string, Dictionary<string, string>>();
        private Dictionary<string, List<Player>> m_Players = new Dictionary<string, List<Player>>();

        /// <summary>
        /// Each player takes its profile from the pool.
        /// </summary>
        public ProductProfile(PlayerProfilePool pool)
        {
            XmlDocument doc = ProfileData.Load("ProductProfile.xml");
            foreach (XmlElement product in doc.SelectNodes("/productProfile/product"))
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                foreach (XmlElement value in product.SelectNodes("value"))
                {
                    values.Add(value.GetAttribute("key"), value.InnerText);
                }

                List<Player> players = new List<Player>();
                foreach (XmlElement player in product.SelectNodes("player"))
                {
                    players.Add(new Player(player, pool));
                }

                m_Values.Add(product.GetAttribute("code"), values);
                m_Players.Add(product.GetAttribute("code"), players);
            }
        }

        /// <summary>
        /// string.Empty for an unknown product or key.
        /// </summary>
        public string GetValue(string productCode, string key)
        {
            Dictionary<string, string> values;
            string value;
            if (m_Values.TryGetValue(productCode, out values) && values.TryGetValue(key, out value))
            {
                return value;
            }
            return string.Empty;
        }

        /// <summary>
        /// An empty array for an unknown product.
        /// </summary>
        public Player[] GetPlayerList(string productCode)
        {
            List<Player> players;
            if (m_Players.TryGetValue(productCode, out players))
            {
                return players.ToArray();
            }
            return new Player[0];
        }
    }
}
