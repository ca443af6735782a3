using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace ZennoLix.Panda.Configuration
{
    /// <summary>
    /// The default preferences of a built-in widget, copied into a new item of it.
    /// </summary>
    public class WidgetParameters
    {
        private Dictionary<string, string> m_Values = new Dictionary<string, string>();

        internal WidgetParameters(XmlElement element)
        {
            foreach (XmlElement parameter in element.SelectNodes("parameter"))
            {
                m_Values.Add(parameter.GetAttribute("name"), parameter.InnerText);
            }
        }

        public string[] Names
        {
            get { return new List<string>(m_Values.Keys).ToArray(); }
        }

        /// <summary>
        /// string.Empty for a name the widget does not have.
        /// </summary>
        public string this[string name]
        {
            get
            {
                string value;
                if (m_Values.TryGetValue(name, out value))
                {
                    return value;
                }
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// A built-in widget. Id is what schedules store; Icon is a base64 PNG for the add menu;
    /// Source is the widget package that is sent to the player with the content.
    /// </summary>
    public class Widget
    {
        private Guid m_Id;
        private string m_Name;
        private string m_Icon;
        private bool m_HideForUser;
        private bool m_Disabled;
        private bool m_SetupWhenAdd;
        private bool m_BidiText;
        private bool m_TimeFormat;
        private WidgetParameters m_Parameters;
        private string m_Source;

        internal Widget(XmlElement element, string contentDir)
        {
            m_Id = new Guid(element.GetAttribute("id"));
            m_Name = element.GetAttribute("name");
            m_Icon = element["icon"].InnerText.Trim();
            m_HideForUser = ProfileData.GetBool(element, "hideForUser");
            m_Disabled = ProfileData.GetBool(element, "disabled");
            m_SetupWhenAdd = ProfileData.GetBool(element, "setupWhenAdd");
            m_BidiText = ProfileData.GetBool(element, "bidiText");
            m_TimeFormat = ProfileData.GetBool(element, "timeFormat");
            m_Parameters = new WidgetParameters(element);
            m_Source = Path.Combine(contentDir, element.GetAttribute("source"));
        }

        public Guid Id
        {
            get { return m_Id; }
        }

        public string Name
        {
            get { return m_Name; }
        }

        public string Icon
        {
            get { return m_Icon; }
        }

        /// <summary>
        /// Not offered in the add menu (the ticker is made from text items).
        /// </summary>
        public bool HideForUser
        {
            get { return m_HideForUser; }
        }

        public bool Disabled
        {
            get { return m_Disabled; }
        }

        /// <summary>
        /// The options dialog opens when the widget is added.
        /// </summary>
        public bool SetupWhenAdd
        {
            get { return m_SetupWhenAdd; }
        }

        /// <summary>
        /// The widget shows text whose direction the user may choose.
        /// </summary>
        public bool BidiText
        {
            get { return m_BidiText; }
        }

        /// <summary>
        /// The widget shows a time whose format the user may choose.
        /// </summary>
        public bool TimeFormat
        {
            get { return m_TimeFormat; }
        }

        public WidgetParameters Parameters
        {
            get { return m_Parameters; }
        }

        public string Source
        {
            get { return m_Source; }
        }
    }

    /// <summary>
    /// The built-in widgets, read from WidgetProfile.xml.
    /// </summary>
    public class WidgetProfile
    {
        private List<Widget> m_Widgets = new List<Widget>();
        private Dictionary<string, Widget> m_Builtin = new Dictionary<string, Widget>();

        /// <summary>
        /// contentDir is the folder that holds the widget packages (AMSettings.InternalContentDir);
        /// each Source is the package's file name in it.
        /// </summary>
        public WidgetProfile(string contentDir)
        {
            XmlDocument doc = ProfileData.Load("WidgetProfile.xml");
            foreach (XmlElement element in doc.SelectNodes("/widgetProfile/widget"))
            {
                Widget widget = new Widget(element, contentDir);
                m_Widgets.Add(widget);
                m_Builtin.Add(element.GetAttribute("builtin"), widget);
            }
        }

        public Widget Clock
        {
            get { return m_Builtin["Clock"]; }
        }

        public Widget Calendar
        {
            get { return m_Builtin["Calendar"]; }
        }

        public Widget Weather
        {
            get { return m_Builtin["Weather"]; }
        }

        public Widget Twitter
        {
            get { return m_Builtin["Twitter"]; }
        }

        public Widget YahooNews
        {
            get { return m_Builtin["YahooNews"]; }
        }

        public Widget Rss
        {
            get { return m_Builtin["Rss"]; }
        }

        public Widget Webpage
        {
            get { return m_Builtin["Webpage"]; }
        }

        /// <summary>
        /// The widget that text items become when text is played as a ticker.
        /// </summary>
        public Widget Ticker
        {
            get { return m_Builtin["Ticker"]; }
        }

        /// <summary>
        /// All widgets in file order, hidden and disabled ones included.
        /// </summary>
        public Widget[] Widghts
        {
            get { return m_Widgets.ToArray(); }
        }

        /// <summary>
        /// Null for an id that is not here.
        /// </summary>
        public Widget this[Guid id]
        {
            get
            {
                foreach (Widget widget in m_Widgets)
                {
                    if (widget.Id == id)
                    {
                        return widget;
                    }
                }
                return null;
            }
        }
    }
}
