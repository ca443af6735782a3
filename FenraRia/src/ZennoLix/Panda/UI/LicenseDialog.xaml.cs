/*
 * Modal dialog that asks for a Coa code, optionally with one of three error notices, or shows a
 * progress panel while validating. Each Show method first calls _reset to collapse all panels and
 * clear the OK flag, then makes its own panels visible and blocks in ShowDialog. The entry
 * variants return whether the window closed through the OK button. Texts are loaded from
 * application resources at construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;

namespace ZennoLix.Panda.UI
{
    public partial class LicenseDialog : Window, ILicenseDialog
    {
        /// <summary>
        /// Set only by btnOk_Click and cleared by _reset, so each Show call reports only a click
        /// made during that call.
        /// </summary>
        private bool m_btnOKClicked;

        #region ILicenseDialog

        void ILicenseDialog.Close()
        {
            this.Close();
        }

        string ILicenseDialog.Coa
        {
            get { return this.txbCoa.Text; }
            set { this.txbCoa.Text = value; }
        }

        bool ILicenseDialog.ShowEnterCoaWithServerError()
        {
            _reset();
            this.pnlErrServer.Visibility = System.Windows.Visibility.Visible;
            _show_enter_coa();
            this.ShowDialog();

            return m_btnOKClicked;
        }

        bool ILicenseDialog.ShowEnterCoaWithCoaInvalidError()
        {
            _reset();
            this.pnlErrCoaInvalid.Visibility = System.Windows.Visibility.Visible;
            _show_enter_coa();
            this.ShowDialog();

            return m_btnOKClicked;
        }

        bool ILicenseDialog.ShowEnterCoaWithCoaRegisteredError()
        {
            _reset();
            this.pnlErrCoaRegistered.Visibility = System.Windows.Visibility.Visible;
            _show_enter_coa();
            this.ShowDialog();

            return m_btnOKClicked;
        }

        bool ILicenseDialog.ShowEnterCoa()
        {
            _reset();
            this.pnlHelp.Visibility = System.Windows.Visibility.Visible;
            _show_enter_coa();
            this.ShowDialog();

            return m_btnOKClicked;
        }

        /// <summary>
        /// Shows only the progress panel; ShowDialog blocks the caller until the window is closed,
        /// for example through ILicenseDialog.Close.
        /// </summary>
        void ILicenseDialog.ShowConnecting()
        {
            _reset();
            this.pnlProgress.Visibility = System.Windows.Visibility.Visible;
            this.ShowDialog();
        }

        #endregion

        public LicenseDialog()
        {
            this.InitializeComponent();

            // FindResource throws when a key is missing, so each resource key used here must exist
            // in the application's resources.
            this.Title = Application.Current.FindResource("Header.Activation") as string;

            this.txtEnterCoa.Text = Application.Current.FindResource("Header.EnterCOA") + ":";
            this.txtInvalidCoa.Text = Application.Current.FindResource("Header.EnterCOA") as string;

            // The registered-code notice is built as plain inline text followed by a clickable
            // mail link, so the Text is cleared before the inlines are appended.
            var link = new System.Windows.Documents.Hyperlink(new Run("support@vendor.example"));
            link.NavigateUri = new Uri("mailto:support@vendor.example");
            link.Click += new RoutedEventHandler(this.Hyperlink_Click);
            var content_pre = new Run(Application.Current.FindResource("Text.Coa.Registed") as string);
            this.txtCoaRegistered.Text = string.Empty;
            this.txtCoaRegistered.Inlines.Add(content_pre.Text + " ");
            this.txtCoaRegistered.Inlines.Add(link);
            this.txtAskVendor.Text = Application.Current.FindResource("Text.Coa.Missed") as string;

            this.btnOk.Content = Application.Current.FindResource("Button.Ok");
            this.btnExit.Content = Application.Current.FindResource("Menu.File.Exit");
            this.lblProgress.Content = (Application.Current.FindResource("Header.Validating") as string);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            m_btnOKClicked = true;
            // Setting DialogResult on a window shown with ShowDialog closes it and makes
            // ShowDialog return.
            this.DialogResult = true;
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog without setting the OK flag, so the calling Show method returns
            // false.
            this.DialogResult = false;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start((e.Source as Hyperlink).NavigateUri.ToString());
        }

        private void _reset()
        {
            m_btnOKClicked = false;

            this.pnlCoa.Visibility = System.Windows.Visibility.Collapsed;
            this.pnlHelp.Visibility = System.Windows.Visibility.Collapsed;
            this.pnlProgress.Visibility = System.Windows.Visibility.Collapsed;

            this.pnlErrServer.Visibility = System.Windows.Visibility.Collapsed;
            this.pnlErrCoaInvalid.Visibility = System.Windows.Visibility.Collapsed;
            this.pnlErrCoaRegistered.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Focuses the Coa box and selects its content so the user can type over any previous value
        /// right away.
        /// </summary>
        private void _show_enter_coa()
        {
            this.pnlCoa.Visibility = System.Windows.Visibility.Visible;
            this.txbCoa.Focus();
            this.txbCoa.SelectAll();
        }
    }
}
