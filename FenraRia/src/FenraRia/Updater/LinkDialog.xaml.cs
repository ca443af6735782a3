/*
 * Shows a dialog with a hyperlink. Clicking the link passes its absolute URI to Process.Start, and
 * OK just closes the window.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace FenraRia.Updater
{
    /// <summary>
    /// Interaction logic for LinkDialog.xaml
    /// </summary>
    public partial class LinkDialog : Window
    {
        public LinkDialog()
        {
            InitializeComponent();
        }

        private void LinkLable_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            ProcessStartInfo info = new ProcessStartInfo(e.Uri.AbsoluteUri);
            Process.Start(info);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
