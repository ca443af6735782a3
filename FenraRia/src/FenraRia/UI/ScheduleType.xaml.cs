/*
 * Displays one program schedule entry as an icon, a localized type label and the given
 * description. The icon and label depend on whether the program loops or follows a weekly
 * schedule.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace FenraRia.UI
{
    /// <summary>
    /// ScheduleType.xaml 的互動邏輯
    /// </summary>
    public partial class ScheduleType : UserControl
    {
        public ScheduleType(ProgramSchedule.ProgramType type, string description)
        {
            InitializeComponent();
            this.description.Text = description;
            String loopingImg = @"\AppData\images\sch_looping.png";
            String scheduleImg = @"\AppData\images\Calendar.png";
            // Any other type leaves the icon and the type label as InitializeComponent set them;
            // the images load from relative paths.
            switch (type)
            {
                case ProgramSchedule.ProgramType.Looping:
                    {
                        Icon.Source = new BitmapImage(new Uri(loopingImg, UriKind.Relative));
                        this.type.Text = App.Current.FindResource("Menu.Edit.Looping") as string;
                        break;
                    }
                case ProgramSchedule.ProgramType.Schedule:
                    {
                        Icon.Source = new BitmapImage(new Uri(scheduleImg, UriKind.Relative));
                        this.type.Text = App.Current.FindResource("Menu.Edit.Weekly") as string;
                        break;
                    }
            }
        }
    }
}
