/*
 * Builds a draggable tile for one schedule template from a thumbnail Uri, a template file Uri and
 * the schedule's "mode", "note" and "name" metadata. Hovering sets a pink background and leaving
 * sets a light gray one. A left-button press arms IsDragging, and the next preview mouse move with
 * the button still down starts a Copy drag whose data is the tile itself. The flag is cleared only
 * once that drag finishes.
 */
using System;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Diagnostics.CodeAnalysis;
using ZennoLix.Panda;
using ZennoLix.Panda.Task;

namespace FenraRia.UI
{
    /// <summary>
    /// C_ScheduleTemplateItem.xaml 的互動邏輯
    /// </summary>
    public partial class C_ScheduleTemplateItem : UserControl
    {
        private string RepeatMode;
        private string NoteInfo ;
        private Uri templateFileSrc;
        private static Color mouseMoveColor = Colors.Yellow;
        /// <summary>
        /// Set by a left-button press and cleared only after DoDragDrop returns, so each press
        /// starts at most one drag.
        /// </summary>
        private bool IsDragging;

        public C_ScheduleTemplateItem(Uri imgSrc, Uri xmlSrc, Schedule schedule_temp)
              
        {
            RepeatMode = schedule_temp.GetMetaValue("mode");
            NoteInfo = schedule_temp.GetMetaValue("note");

            templateFileSrc = xmlSrc;

            InitializeComponent();
            template_image_item.Source = new BitmapImage(imgSrc);
            title.Content = schedule_temp.GetMetaValue("name");
            // Turns literal backslash-r-backslash-n text in the stored note into real line breaks,
            // so a note saved as "a\r\nb" shows as two lines.
            note_content.Content = NoteInfo.Replace(@"\r\n", "\r\n");
        }

        public Uri Src
        {
            get { return templateFileSrc; }
        }

        private void template_grid_item_MouseEnter(object sender, MouseEventArgs e)
        {
            outer_border.Background = new SolidColorBrush(Colors.Pink);
        }

        private void template_grid_item_MouseLeave(object sender, EventArgs e)
        {
            outer_border.Background = new SolidColorBrush(Colors.LightGray);
        }

        private void template_grid_item_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && IsDragging)
            {
                template_grid_item_StartDrag(sender, e);
            }
        }

        private void template_grid_item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IsDragging = true;
        }

        private void template_grid_item_StartDrag(object sender, MouseEventArgs e)
        {
            // DoDragDrop blocks until the drop completes or is cancelled, so the flag is cleared
            // afterwards and mouse moves during the drag cannot start a second one.
            DragDrop.DoDragDrop(this, this, DragDropEffects.Copy);
            IsDragging = false;
        }
    }
}
