using System.Windows;
using System.Windows.Controls;

namespace ZennoLix.Panda.Controls
{
    /// <summary>
    /// Interaction logic for OkCancel.xaml
    /// </summary>
    public partial class OkCancel : UserControl
    {
        #region Events

        /// <summary>
        /// Raised with the inner OK button as sender. OK is the window's default button, so Enter
        /// raises it too once the key reaches the window unhandled.
        /// </summary>
        public event RoutedEventHandler OkClick;

        /// <summary>
        /// Raised with the inner Cancel button as sender. The control closes nothing itself.
        /// </summary>
        public event RoutedEventHandler CancelClick;

        #endregion

        #region CancelButtonVisibilityProperty

        /// <summary>
        /// Defaults to true. False collapses the Cancel button, so OK stands alone.
        /// </summary>
        public bool CancelButtonVisibility
        {
            get { return (bool)GetValue(CancelButtonVisibilityProperty); }
            set { SetValue(CancelButtonVisibilityProperty, value); }
        }

        public static readonly DependencyProperty CancelButtonVisibilityProperty =
            DependencyProperty.Register("CancelButtonVisibility", typeof(bool), typeof(ZennoLix.Panda.Controls.OkCancel), new PropertyMetadata(true, CancelButtonVisibilityChanged));

        private static void CancelButtonVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as OkCancel).btnCancel.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        /// <summary>
        /// Captions come from application resources when present, else English.
        /// </summary>
        public OkCancel()
        {
            InitializeComponent();

            string strOk = System.Windows.Application.Current.TryFindResource("Button.Ok") as string;
            string strCancel = System.Windows.Application.Current.TryFindResource("Button.Cancel") as string;

            if (strOk == null) strOk = "OK";
            if (strCancel == null) strCancel = "Cancel";

            btnOk.Content = strOk;
            btnCancel.Content = strCancel;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (OkClick != null)
                OkClick(sender, e);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (CancelClick != null)
                CancelClick(sender, e);
        }
    }
}
