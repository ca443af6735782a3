using System.Windows.Controls;

namespace ZennoLix.Panda.Controls
{
    /// <summary>
    /// Interaction logic for VolumeSlider.xaml
    /// </summary>
    public partial class VolumeSlider : UserControl
    {
        public VolumeSlider()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Volume in percent, 0 to 100. The slider clamps a value outside that range.
        /// </summary>
        public short Value
        {
            get { return (short)Slider.Value; }
            set { Slider.Value = value; }
        }
    }
}
