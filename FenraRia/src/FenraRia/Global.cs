using System.Xml.Serialization;
using ZennoLix.Panda.Preference;

namespace FenraRia
{
    /// <summary>
    /// Process-wide holder of one AMSettings instance, the one ManagerService starts with; cannot
    /// be instantiated.
    /// </summary>
    public sealed class Global
    {
        private static AMSettings m_Settings = ManagerService.Settings;

        private Global()
        {
        }

        public static AMSettings Settings
        {
            get { return m_Settings; }
        }
    }
}
