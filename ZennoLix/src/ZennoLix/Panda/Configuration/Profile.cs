using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Xml;

namespace ZennoLix.Panda.Configuration
{
    /// <summary>
    /// A file dialog filter: a description such as "Video" and ';'-terminated patterns such as
    /// "*.mp4;*.mpg;". Both are empty when the profile names none.
    /// </summary>
    public class FileFilter
    {
        private string m_Description;
        private string m_Filter;

        internal FileFilter(string description, string filter)
        {
            m_Description = description;
            m_Filter = filter;
        }

        public string Description
        {
            get { return m_Description; }
        }

        public string Filter
        {
            get { return m_Filter; }
        }
    }

    /// <summary>
    /// What a model does with one kind of content. A kind the profile does not list is not
    /// supported, has an empty filter and no options.
    /// </summary>
    public class ContentProfile
    {
        private bool m_Supported;
        private FileFilter m_Filter;
        private List<ContentOption> m_Options = new List<ContentOption>();

        /// <summary>
        /// Reads e.g. &lt;video supported="true" description="Video" filter="*.mp4;" options="Duration Fit" /&gt;;
        /// a null element gives an unsupported kind.
        /// </summary>
        internal ContentProfile(XmlElement element)
        {
            if (element == null)
            {
                m_Filter = new FileFilter(string.Empty, string.Empty);
                return;
            }
            m_Supported = ProfileData.GetBool(element, "supported");
            m_Filter = new FileFilter(element.GetAttribute("description"), element.GetAttribute("filter"));
            foreach (string option in element.GetAttribute("options").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                m_Options.Add((ContentOption)Enum.Parse(typeof(ContentOption), option));
            }
        }

        public bool Supported
        {
            get { return m_Supported; }
        }

        public FileFilter Filter
        {
            get { return m_Filter; }
        }

        public bool GetOption(ContentOption option)
        {
            return m_Options.Contains(option);
        }
    }

    public class ProfileContent
    {
        private ContentProfile m_Audio;
        private ContentProfile m_Video;
        private ContentProfile m_Image;
        private ContentProfile m_Text;
        private ContentProfile m_Widget;
        private ContentProfile m_VideoInput;

        internal ProfileContent(XmlElement element)
        {
            m_Audio = new ContentProfile(element == null ? null : element["audio"]);
            m_Video = new ContentProfile(element == null ? null : element["video"]);
            m_Image = new ContentProfile(element == null ? null : element["image"]);
            m_Text = new ContentProfile(element == null ? null : element["text"]);
            m_Widget = new ContentProfile(element == null ? null : element["widget"]);
            m_VideoInput = new ContentProfile(element == null ? null : element["videoInput"]);
        }

        public ContentProfile Audio
        {
            get { return m_Audio; }
        }

        public ContentProfile Video
        {
            get { return m_Video; }
        }

        public ContentProfile Image
        {
            get { return m_Image; }
        }

        public ContentProfile Text
        {
            get { return m_Text; }
        }

        public ContentProfile Widget
        {
            get { return m_Widget; }
        }

        public ContentProfile VideoInput
        {
            get { return m_VideoInput; }
        }
    }

    /// <summary>
    /// The model's inputs. A new instance has no buttons, cannot break a playing video and has
    /// no neon light.
    /// </summary>
    public class Interactive
    {
        private bool m_BreakVideo;
        private int m_GpioButtonCount;
        private bool m_NeonLightAlwaysOnEnable;

        public Interactive()
        {
        }

        internal Interactive(XmlElement element)
        {
            if (element == null) return;
            m_BreakVideo = ProfileData.GetBool(element, "breakVideo");
            Int32.TryParse(element.GetAttribute("gpioButtonCount"), NumberStyles.Integer, CultureInfo.InvariantCulture, out m_GpioButtonCount);
            m_NeonLightAlwaysOnEnable = ProfileData.GetBool(element, "neonLightAlwaysOn");
        }

        /// <summary>
        /// Whether a button may cut into a playing video or audio clip.
        /// </summary>
        public bool BreakVideo
        {
            get { return m_BreakVideo; }
        }

        public int GpioButtonCount
        {
            get { return m_GpioButtonCount; }
        }

        public bool NeonLightAlwaysOnEnable
        {
            get { return m_NeonLightAlwaysOnEnable; }
        }
    }

    /// <summary>
    /// A screen size the model plays, as the author sees it, the degrees the player turns it, and
    /// the UUIDs of the layout templates offered for it (the program's AMConfig.xml holds the
    /// templates).
    /// </summary>
    public class LayoutSize
    {
        private Size m_Size;
        private int m_ScreenRotation;
        private string m_Description;
        private Guid[] m_TemplateUuids;

        internal LayoutSize(Size size, int screenRotation, string description, Guid[] templateUuids)
        {
            m_Size = size;
            m_ScreenRotation = screenRotation;
            m_Description = description;
            m_TemplateUuids = templateUuids;
        }

        public Size Size
        {
            get { return m_Size; }
        }

        public int ScreenRotation
        {
            get { return m_ScreenRotation; }
        }

        public string Description
        {
            get { return m_Description; }
        }

        public Guid[] TemplateUuids
        {
            get { return m_TemplateUuids; }
        }
    }

    public class LayoutProfile
    {
        private List<LayoutSize> m_Sizes = new List<LayoutSize>();

        /// <summary>
        /// Each &lt;size&gt; names its templates by the id of a &lt;templateGroup&gt;.
        /// </summary>
        internal LayoutProfile(XmlElement element, Dictionary<string, Guid[]> templateGroups)
        {
            if (element == null) return;
            foreach (XmlElement size in element.SelectNodes("size"))
            {
                m_Sizes.Add(new LayoutSize(
                    new Size(Int32.Parse(size.GetAttribute("width"), CultureInfo.InvariantCulture), Int32.Parse(size.GetAttribute("height"), CultureInfo.InvariantCulture)),
                    Int32.Parse(size.GetAttribute("rotation"), CultureInfo.InvariantCulture),
                    size.GetAttribute("description"),
                    templateGroups[size.GetAttribute("templates")]));
            }
        }

        public LayoutSize[] Sizes
        {
            get { return m_Sizes.ToArray(); }
        }
    }

    /// <summary>
    /// A job or feature of a model, e.g. EXPORT, CONFIGURE, UPGRADE or PASSWORD in the group of
    /// its route. Firmware is the file filter of an UPGRADE module; it is empty for the others.
    /// </summary>
    public class Module
    {
        private string m_Name;
        private bool m_Enabled;
        private FileFilter m_Firmware;

        internal Module(XmlElement element)
        {
            m_Name = element.GetAttribute("name");
            m_Enabled = ProfileData.GetBool(element, "enabled");
            m_Firmware = new FileFilter(element.GetAttribute("firmwareDescription"), element.GetAttribute("firmwareFilter"));
        }

        public string Name
        {
            get { return m_Name; }
        }

        public bool Enabled
        {
            get { return m_Enabled; }
        }

        public FileFilter Firmware
        {
            get { return m_Firmware; }
        }
    }

    /// <summary>
    /// Modules by route (NETWORK, USB, CF) or by subject ("smil": switches of the SMIL export).
    /// </summary>
    public class ModuleGroup
    {
        private string m_Name;
        private Dictionary<string, Module> m_Modules = new Dictionary<string, Module>();

        internal ModuleGroup(XmlElement element)
        {
            m_Name = element.GetAttribute("name");
            foreach (XmlElement module in element.SelectNodes("module"))
            {
                Module m = new Module(module);
                m_Modules.Add(m.Name, m);
            }
        }

        public string Name
        {
            get { return m_Name; }
        }

        public Module[] Modules
        {
            get { return new List<Module>(m_Modules.Values).ToArray(); }
        }

        /// <summary>
        /// The live dictionary, keyed by module name.
        /// </summary>
        public Dictionary<string, Module> MutableModules
        {
            get { return m_Modules; }
        }
    }

    /// <summary>
    /// What one player model plays and offers: content kinds, inputs, screen sizes with their
    /// layout templates, and module groups.
    /// </summary>
    public class Profile
    {
        private DeviceType m_InternalType;
        private bool m_IsPhaseOut;
        private ProfileContent m_Content;
        private Interactive m_Interactive;
        private LayoutProfile m_Layout;
        private List<ModuleGroup> m_ModuleGroups = new List<ModuleGroup>();

        internal Profile(XmlElement element, Dictionary<string, Guid[]> templateGroups)
        {
            m_InternalType = (DeviceType)Enum.Parse(typeof(DeviceType), element.GetAttribute("type"));
            m_IsPhaseOut = ProfileData.GetBool(element, "phaseOut");
            m_Content = new ProfileContent(element["content"]);
            m_Interactive = new Interactive(element["interactive"]);
            m_Layout = new LayoutProfile(element["layout"], templateGroups);
            foreach (XmlElement group in element.SelectNodes("moduleGroup"))
            {
                m_ModuleGroups.Add(new ModuleGroup(group));
            }
        }

        public DeviceType InternalType
        {
            get { return m_InternalType; }
        }

        /// <summary>
        /// A model no longer sold; the model menu shows it only among the recently used.
        /// </summary>
        public bool IsPhaseOut
        {
            get { return m_IsPhaseOut; }
        }

        public ProfileContent Content
        {
            get { return m_Content; }
        }

        public Interactive Interactive
        {
            get { return m_Interactive; }
        }

        public LayoutProfile Layout
        {
            get { return m_Layout; }
        }

        public ModuleGroup[] ModuleGroups
        {
            get { return m_ModuleGroups.ToArray(); }
        }
    }
}
