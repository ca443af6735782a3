using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZennoLix.Panda.Controls
{
    /// <summary>
    /// Interaction logic for ColorBox.xaml
    /// </summary>
    public partial class ColorBox : UserControl
    {
        #region SolidColorBrushProperty

        /// <summary>
        /// Null until set, and then the box shows no colour. PickColor10 skips a box whose brush is
        /// null when it looks for a preset.
        /// </summary>
        public SolidColorBrush SolidColorBrush
        {
            get { return (SolidColorBrush)GetValue(SolidColorBrushProperty); }
            set { SetValue(SolidColorBrushProperty, value); }
        }

        public static readonly DependencyProperty SolidColorBrushProperty =
            DependencyProperty.Register("SolidColorBrush", typeof(SolidColorBrush), typeof(ZennoLix.Panda.Controls.ColorBox), new PropertyMetadata(null, SolidColorBrushChanged));

        /// <summary>
        /// Mirrors SolidColorBrush into the inner Border.
        /// </summary>
        private static void SolidColorBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ColorBox).Border.Background = e.NewValue as SolidColorBrush;
        }

        #endregion

        public ColorBox()
        {
            InitializeComponent();
        }
    }
}
