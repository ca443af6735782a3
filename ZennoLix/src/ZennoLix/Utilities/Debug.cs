using System.Threading;

namespace ZennoLix.Utilities
{
    /// \brief Debug class provides the method to output debug message
    public class Debug
    {
        /// \brief mutex object
        private static Mutex mutex = new Mutex();
        /// \brief Private constructor is not required
        private Debug() { }
        /// \brief output the debug message
        /// \param[in] message : debug message
        public static void Output(string Message)
        {
        }
    }
}
