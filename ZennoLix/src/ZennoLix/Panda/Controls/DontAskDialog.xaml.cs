using System.Windows;

namespace ZennoLix.Panda.Controls
{
    /// <summary>
    /// Interaction logic for DontAskDialog.xaml
    /// </summary>
    internal partial class DontAskDialog : Window
    {
        /// <summary>
        /// Captions come from application resources when present, else English.
        /// </summary>
        public DontAskDialog(string text)
        {
            InitializeComponent();

            string strOk = System.Windows.Application.Current.TryFindResource("Button.Ok") as string;
            string strDontAsk = System.Windows.Application.Current.TryFindResource("Text.DontAskAgain") as string;

            if (strOk == null) strOk = "OK";
            if (strDontAsk == null) strDontAsk = "Don't ask me again";

            txtMessage.Text = text;
            chkDontAsk.Content = strDontAsk;
            btnOk.Content = strOk;
        }

        /// <summary>
        /// Ok, or OkDontAsk when the box is ticked. Closing the window without OK gives Cancel.
        /// </summary>
        public MessageBoxResult Result = MessageBoxResult.Cancel;

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Result = chkDontAsk.IsChecked == true ? MessageBoxResult.OkDontAsk : MessageBoxResult.Ok;
            Close();
        }
    }
}
