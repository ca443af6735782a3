using System.Globalization;
using System.Windows.Controls;

namespace ZennoLix.Panda.Controls
{
    /// <summary>
    /// Interaction logic for DurationBox.xaml
    /// </summary>
    public partial class DurationBox : UserControl
    {
        /// <summary>
        /// The unit word comes from application resources when present, else English.
        /// </summary>
        public DurationBox()
        {
            InitializeComponent();

            string strSeconds = System.Windows.Application.Current.TryFindResource("Text.Seconds") as string;

            if (strSeconds == null) strSeconds = "seconds";

            TextBlock.Text = strSeconds;
        }

        /// <summary>
        /// Seconds as the user typed them. Text that is not a whole number reads as 0, which the
        /// host's range check then rejects.
        /// </summary>
        public int Duration
        {
            get
            {
                int duration;
                if (int.TryParse(TextBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out duration))
                    return duration;
                return 0;
            }
            set { TextBox.Text = value.ToString(CultureInfo.InvariantCulture); }
        }
    }
}
