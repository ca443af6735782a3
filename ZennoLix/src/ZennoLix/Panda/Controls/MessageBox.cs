using System.Windows;

namespace ZennoLix.Panda.Controls
{
    /// <summary>
    /// Show hands the message to the WPF MessageBox, which owns it to the active window and
    /// returns the WPF MessageBoxResult. ShowDontAsk shows its own box and returns this
    /// namespace's MessageBoxResult.
    /// </summary>
    public static class MessageBox
    {
        public static System.Windows.MessageBoxResult Show(string text)
        {
            return System.Windows.MessageBox.Show(text);
        }

        public static System.Windows.MessageBoxResult Show(string text, MessageBoxButton button, MessageBoxImage icon)
        {
            return System.Windows.MessageBox.Show(text, string.Empty, button, icon);
        }

        public static System.Windows.MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return System.Windows.MessageBox.Show(text, caption, button, icon);
        }

        public static System.Windows.MessageBoxResult Show(string text, MessageBoxButton button, MessageBoxImage icon, System.Windows.MessageBoxResult defaultResult)
        {
            return System.Windows.MessageBox.Show(text, string.Empty, button, icon, defaultResult);
        }

        /// <summary>
        /// A box with the text, an OK button and a "don't ask again" check box. Returns Ok,
        /// OkDontAsk when the box was ticked, or Cancel when the window was closed without OK. The
        /// caller stores the choice; this class remembers nothing.
        /// </summary>
        public static MessageBoxResult ShowDontAsk(string text)
        {
            DontAskDialog dialog = new DontAskDialog(text);

            // Owned by the active window, as the WPF MessageBox is, so it stays on top and centred.
            foreach (Window window in Application.Current.Windows)
            {
                if (window.IsActive)
                {
                    dialog.Owner = window;
                    break;
                }
            }

            dialog.ShowDialog();
            return dialog.Result;
        }
    }
}
