/*
 * Builds the tile shown for one schedule time slot: a weekday and clock range, a layout thumbnail,
 * and a summary of the slot's media files counted by type, repeated in the tooltip. The
 * constructor stores the slot before calling ShowInfo, which reads everything from that field.
 * Screen-off slots take an early exit and skip the layout and content steps. EnBorder and
 * DisBorder switch a red border on and off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZennoLix.Panda;
using ZennoLix.Panda.UI;
using ZennoLix.Panda.Task;
using FenraRia.UI.ProgramSchedule.Utilities;

namespace FenraRia.UI.ProgramSchedule
{
    public partial class UI_TimeSlot : UserControl
    {
        /// <summary>
        /// ShowInfo reads this field; after replacing it, ShowInfo must be called again for the
        /// tile to match.
        /// </summary>
        public TimeSlot slot;
        public UI_TimeSlot(TimeSlot ts, LayoutSizeInfo info)
        {
            InitializeComponent();

            this.slot = ts;
            ShowInfo(info);
        }

        public void ShowInfo(LayoutSizeInfo info)
        {
            String time = CommonAPI.GetWeekday(slot.BeginWeekday);
            // The weekday names are compared as display strings, so the arrow appears only when
            // the two names differ.
            if (!CommonAPI.GetWeekday(slot.EndWeekday).Equals(time))
            {
                time += " → " + CommonAPI.GetWeekday(slot.EndWeekday);
            }

            // TimeSpan.ToString yields "hh:mm:ss", so keeping the first two parts drops the
            // seconds; for example, 08:30:00 becomes "08:30".
            string clock = slot.StartTime.ToString().Split(':')[0] + ":" + slot.StartTime.ToString().Split(':')[1];
            // An end of exactly one day prints as "1.00:00:00", and splitting that would give
            // "1.00:00", so it is shown as 24:00 instead.
            if (slot.EndTime.Days == 1)
            {
                clock += " → 24:00";
            }
            else
            {
                clock += " → " + slot.EndTime.ToString().Split(':')[0] + ":" + slot.EndTime.ToString().Split(':')[1];
            }

            this.txtDateTime.Text = time + Environment.NewLine + clock;
            #region Set Background
            // This branch returns before the content counts are made, so txtContent keeps whatever
            // text it already had, and the tooltip holds only the date and time.
            if (slot.IsScreenOff == true)
            {
                this.txtDateTime.Foreground = new SolidColorBrush(Colors.White);
                this.imgLayout.Source = ImageResource.ScreenOff;
                this.ToolTip = this.txtDateTime.Text;

                return;
            }

            Layout l = Layout.ConvertFromTimeslot(this.slot);
            // When no template matches the slot's layout, the generic Unknown image is shown.
            Layout temp = Utilities.LayoutTemplates.GetTemplateLayout(l, info);
            if (temp != null)
            {
                imgLayout.Source = new BitmapImage(new Uri(temp.ImagePATH, UriKind.Relative));
            }
            else
            {
                imgLayout.Source = ImageResource.Unknown;
            }
            #endregion

            #region Set Contents
            int num_img = 0;
            int num_video = 0;
            int num_audio = 0;
            int num_pp = 0;
            int num_ticker = 0;
            int num_widget = 0;

            // Paths are shared across all children, so a file used in several playlists is counted
            // once, under the type of its first occurrence; playitems that are not FilePlayitem
            // are not counted.
            List<String> filepaths = new List<string>();
            foreach (TimeslotChild child in slot.ChildsCopy)
            {
                foreach (Playitem pi in child.Playlist.PlayitemsCopy)
                {
                    FilePlayitem fpi = pi as FilePlayitem;
                    if (fpi != null)
                    {
                        if (filepaths.Contains(fpi.Content.FilePath))
                        {
                            continue;
                        }
                        else
                        {
                            filepaths.Add(fpi.Content.FilePath);
                            switch (pi.Type)
                            {
                                case PlayitemType.Audio: num_audio++; break;
                                case PlayitemType.Image: num_img++; break;
                                case PlayitemType.Video: num_video++; break;
                                case PlayitemType.PPT: num_pp++; break;
                                case PlayitemType.Text: num_ticker++; break;
                                case PlayitemType.Widget: num_widget++; break;
                                default: break;
                            }
                        }
                    }
                }
            }

            // Each non-zero count adds "n label, " and the widget part has no trailing comma. With
            // 2 images and 1 video, this gives "2 label, 1 label, ".
            this.txtContent.Text =
                (num_audio > 0 ? num_audio.ToString() + " " + Application.Current.FindResource("Header.Content.Audio") + ", " : string.Empty) +
                (num_img > 0 ? num_img.ToString() + " " + Application.Current.FindResource("Header.Content.Image") + ", " : string.Empty) +
                (num_video > 0 ? num_video.ToString() + " " + Application.Current.FindResource("Header.Content.Video") + ", " : string.Empty) +
                (num_pp > 0 ? num_pp.ToString() + " " + Application.Current.FindResource("Header.Content.PowerPoint") + ", " : string.Empty) +
                (num_ticker > 0 ? num_ticker.ToString() + " " + Application.Current.FindResource("Header.Content.Ticker") + ", " : string.Empty) +
                (num_widget > 0 ? num_widget.ToString() + " " + Application.Current.FindResource("Header.Content.Widget") : string.Empty);

            // Trimming removes the dangling ", " when the last non-zero part is not widgets; if
            // every count is zero, the text is empty.
            this.txtContent.Text = this.txtContent.Text.Trim(',', ' ');
            this.ToolTip = this.txtDateTime.Text + Environment.NewLine + this.txtContent.Text;
            #endregion
        }



        public void EnBorder()
        {
            this.BorderBrush = new SolidColorBrush(Colors.Red);
        }

        public void DisBorder()
        {
            // A null brush removes the border colour set by EnBorder.
            this.BorderBrush = null;
        }
    }
}
