/*
 * Shows a searching-progress window whose Stop button fills the bar to 100 and closes the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace FenraRia.UI.UPnP
{
    /// <summary>
    /// WDetectProgressBar.xaml 的互動邏輯
    /// </summary>
    public partial class WDetectProgressBar : Window
    {
        public WDetectProgressBar()
        {
            InitializeComponent();
            this.strSearch.Text = "Searching ...";
            this.btn_cancel.Content = "Stop";
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.progress.Value = 100;
            this.Close();
        }
    }
}
