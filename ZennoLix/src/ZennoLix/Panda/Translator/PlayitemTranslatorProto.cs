using System.Management;
using System.Windows;
using System.IO.Packaging;
using W3C.Smil;
using System.Xml.Serialization;
using System.Web.Services;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ZennoLix.Panda.Translator
{
    /// <summary>
    /// Members take the numbers 0 and 1 from their order, so Cache is the default.
    /// </summary>
    public enum CacheControl { Cache, NoCache }

    /// <summary>
    /// What a translator is given besides the schedule: its own Arguments, the folder it writes
    /// new content into, and the hardware family the result is for.
    /// </summary>
    public class TranslationArgu : System.EventArgs
    {
        public object[] Arguments { get; set; }
        public System.IO.DirectoryInfo OutputDirectory { get; set; }
        public DeviceHardwareFamily Family { get; set; }
    }

    public interface ITranslator
    {
        /// <summary>
        /// The translated schedule is returned through the out parameter and orig is passed in;
        /// every implementation must assign trans before it returns.
        /// </summary>
        void Transtate(ZennoLix.Panda.Task.Schedule orig, out ZennoLix.Panda.Task.Schedule trans, TranslationArgu e);
    }
}
