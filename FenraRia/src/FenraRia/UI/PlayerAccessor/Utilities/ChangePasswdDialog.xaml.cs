/*
 * Asks for an old and a new password. Apply copies both boxes into public fields and sets
 * DialogResult to true; Cancel closes and leaves the fields empty, so callers should read them
 * only after a true result.
 */
using System.Windows;
using System.Windows.Controls;

namespace FenraRia.UI.PlayerAccessor.Utilities
{
    /// <summary>
    /// ChangePasswdDialog.xaml 的互動邏輯
    /// </summary>
    public partial class ChangePasswdDialog : Window
    {
        public string OldPassword = string.Empty;
        public string NewPassword = string.Empty;

        public ChangePasswdDialog()
        {
            InitializeComponent();
        }

        private void btn_Apply_Click(object sender, RoutedEventArgs e)
        {
            this.OldPassword = pwb_OldPasswd.Password;
            this.NewPassword = pwb_NewPasswd.Password;
            this.DialogResult = true;
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }

}
