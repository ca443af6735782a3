/*
 * Shows a progress window that callers must obtain through Create, because the constructor is
 * private. Callers push a percentage through Progress, append lines to a scrolling log with
 * UpdateLog, and call Done to fill the bar. Showing or hiding the log expander also expands or
 * collapses it, and the expander handlers switch its height between a fixed 200 and automatic
 * sizing.
 */
using System.Windows;
using System.Windows.Controls;

namespace FenraRia
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : Window
    {
        /// <summary>
        /// The getter truncates the bar's double Value to an int. The setter also writes the label,
        /// so 42 shows as "42%".
        /// </summary>
        public int Progress
        {
            get { return (int)this.progressBar.Value; }
            set
            {
                this.progressBar.Value = value;
                lblProgress.Content = value + "%";
            }
        }

        public bool IsProgressBarIndeterminate { set { this.progressBar.IsIndeterminate = value; } }

        public bool CancalButtonVisibility { set { this.btnCancel.Visibility = value ? Visibility.Visible : Visibility.Collapsed; } }

        public bool LogExpenderVisibility
        {
            set
            {
                this.ex_progressLog.Visibility = value? Visibility.Visible:Visibility.Collapsed;
                ex_progressLog.IsExpanded = value;
            }
        }

        /// <summary>
        /// A null title leaves whatever title the XAML sets.
        /// </summary>
        public static ProgressDialog Create(Window owner, string title)
        {
            var progressDiaglog = new ProgressDialog();
            progressDiaglog.Owner = owner;
            if (title != null) progressDiaglog.Title = title;
            return progressDiaglog;
        }

        private ProgressDialog()
        {
            InitializeComponent();
            lblProgress.Content = string.Empty;
            tb_progressLog.Text = string.Empty;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void UpdateLog(string log)
        {
            // Each entry gets a newline before it, so the first entry after the empty initial text
            // starts on a second line.
            tb_progressLog.Text += "\n" + log;
            sv_Log.ScrollToBottom();
        }

        /// <summary>
        /// Done sets Value to 100 directly instead of going through Progress, so the percentage
        /// label keeps its last text.
        /// </summary>
        public void Done()
        {
            progressBar.IsIndeterminate = false;
            progressBar.Value = 100;
        }

        private void ex_progressLog_Expanded(object sender, RoutedEventArgs e)
        {
            ex_progressLog.Height = 200;
        }

        private void ex_progressLog_Collapsed(object sender, RoutedEventArgs e)
        {
            // NaN hands the height back to layout, so the collapsed expander shrinks to its
            // header.
            ex_progressLog.Height = double.NaN;
        }
    }
}
