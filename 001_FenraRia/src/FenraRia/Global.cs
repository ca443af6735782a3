using System.Xml.Serialization;

namespace FenraRia
{
    /// <summary>
    /// Process-wide holder of one AMSettings instance; cannot be instantiated.
    /// </summary>
    public sealed class Global
    {
        private static AMSettings m_Settings = new AMSettings();

        private Global()
        {
        }

        public static AMSettings Settings
        {
            get { return m_Settings; }
        }
    }
}
