/*
 * A WPF user control that shows text in a bordered label and styles itself either as a static
 * header or as a hoverable button, chosen by the HeaderOrButton dependency property. Text changes
 * are pushed into the inner Label through a property-changed callback. Header styling is applied
 * once on Loaded. In button mode the mouse enter and leave handlers swap the border background
 * with the label foreground, so the colours invert while hovered.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZennoLix.Panda.Controls
{
    /// <summary>
    /// Interaction logic for GrayLabel.xaml
    /// </summary>
    public partial class GrayLabel : UserControl
    {
        #region TextProperty

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        //Using a DependencyProperty as the backing store for Text.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ZennoLix.Panda.Controls.GrayLabel), new PropertyMetadata("Text", TextChanged));

        /// <summary>
        /// Runs only when Text changes, not for the registered default value, and copies the new
        /// value into the label's Content.
        /// </summary>
        private static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GrayLabel).Label.Content = e.NewValue;
        }

        #endregion

        #region HeaderOrButtonProperty

        /// <summary>
        /// Defaults to Header, so a GrayLabel that never sets it gets header styling on load and
        /// ignores hover.
        /// </summary>
        public static readonly DependencyProperty HeaderOrButtonProperty =
            DependencyProperty.Register("HeaderOrButton", typeof(ZennoLix.Panda.Controls.HeaderOrButton), typeof(ZennoLix.Panda.Controls.GrayLabel), new PropertyMetadata(ZennoLix.Panda.Controls.HeaderOrButton.Header));

        public HeaderOrButton HeaderOrButton
        {
            get { return (HeaderOrButton)GetValue(HeaderOrButtonProperty); }
            set { SetValue(HeaderOrButtonProperty, value); }
        }

        #endregion

        public GrayLabel()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Checked only at load time, so switching to Header later does not restyle the label.
            if (HeaderOrButton == HeaderOrButton.Header)
            {
                Label.Foreground = Brushes.DimGray;
                Label.FontSize = 12;
            }
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            if (HeaderOrButton != HeaderOrButton.Button)
            {
                return;
            }

            // Swapping the two brushes, instead of setting fixed ones, lets the matching
            // MouseLeave swap restore the original colours, so the two handlers must stay paired.
            Brush brushTemp = Border.Background;
            Border.Background = Label.Foreground;
            Label.Foreground = brushTemp;
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            if (HeaderOrButton != HeaderOrButton.Button)
            {
                return;
            }

            Brush brushTemp = Border.Background;
            Border.Background = Label.Foreground;
            Label.Foreground = brushTemp;
        }
    }
}
