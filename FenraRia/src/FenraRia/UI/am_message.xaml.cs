/*
 * Shows a window whose text block displays the message passed to the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace FenraRia.UI
{
    /// <summary>
    /// Am_Message.xaml 的交互逻辑
    /// </summary>
    public partial class AM_Message : Window
    {
        public AM_Message(string msg)
        {
            InitializeComponent();
            this.msg.Text = msg;
        }
    }
}
