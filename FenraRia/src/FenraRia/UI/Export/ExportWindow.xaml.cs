/*
 * Sets the export window's title, report label, Done button and the header of the first column in
 * both device lists from code. Done closes the window, and closing, by any route, tells each
 * upload control in the panel to cancel.
 */
namespace FenraRia.UI.Export
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    public partial class ExportWindow : Window
    {
        public ExportWindow()
        {
            // Must come first: it creates the named elements set below, which are null before it
            // runs.
            this.InitializeComponent();
            this.Title = "Export files";
            this.exportReport.Text = "Report";
            this.btnDone.Content = "Done";
            ((GridView) this.completedDevices.View).Columns[0].Header = "Complete.";
            ((GridView) this.abortedDevices.View).Columns[0].Header = "Abort";
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }
        
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Each child of the panel is cast to UploadControl by the foreach, so the panel must
            // hold only upload controls.
            foreach (UploadControl control in this.panel.Children)
            {
                control.cancel();
            }
        }
    }
}
