/*
 * Holds one access medium's firmware filter and its medium and password support flags, all empty
 * or false by default.
 */
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using ZennoLix.Panda;
using ZennoLix.Panda.Configuration;

namespace FenraRia.UI
{
    public class AccessInfo
    {
        public FilterInfo Filter = new FilterInfo(string.Empty, string.Empty);
        public bool IsSupported = false;
        public bool IsPasswordSupported = false;
    }
}
