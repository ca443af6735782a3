/*
 * Code-behind for a playlist editor user control that loads its XAML layout on construction. It
 * provides click handlers for add, delete, edit, preview, special content, the video input menu
 * item and a header, and each of these has an empty body.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

namespace FenraRia.UI.ProgramSchedule._Looping
{
    /// <summary>
    /// PlaylistEditor.xaml 的互動邏輯
    /// </summary>
    public partial class PlaylistEditor : UserControl
    {
        public PlaylistEditor()
        {
            // Builds the controls declared in the XAML, and must run before any named element of
            // the control is used.
            InitializeComponent();
            
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            
        }
    
        private void btnSpecialContent_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void mnuVideoInput_Click(object sender, RoutedEventArgs e)
        {
           
        }
      
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Header_Click(object sender, RoutedEventArgs e)
        {
           
        }
    }
}
