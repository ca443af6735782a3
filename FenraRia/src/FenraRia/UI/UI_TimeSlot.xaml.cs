/*
 * Shows one schedule time slot as a tile. The tile holds the weekday range, the start and end
 * times, the layout's icon and name, and a count of distinct files per kind across the slot's
 * playlists; the same text is repeated as the tooltip. A video-off slot shows only its times, in
 * white. EnBorder and DisBorder mark the tile with a red border or remove it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace FenraRia.UI
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using ZennoLix.Panda;
	using Engine = ZennoLix.Panda.Task;

	/// <summary>
	/// UI_TimeSlot.xaml 的互動邏輯
	/// </summary>
	public partial class UI_TimeSlot : UserControl
	{
		public Engine.TimeSlot slot;
		private Label InfoLabel = new Label();
		private StackPanel LayoutStatus = new StackPanel();
		private Image LayoutIcon = new Image();
		private TextBlock LayoutName = new TextBlock();
		private TextBlock ContentInfo = new TextBlock();

		/// <summary>
		/// The children go in as label, layout row and content counts, and ShowInfo then fills
		/// them.
		/// </summary>
		public UI_TimeSlot(Engine.TimeSlot ts)
		{
			InitializeComponent();
			this.VerticalAlignment = System.Windows.VerticalAlignment.Top;
			slot = ts;
			border.BorderThickness = new Thickness(1.0);
			panel.Orientation = Orientation.Vertical;
			panel.Children.Add(InfoLabel);
			panel.Children.Add(LayoutStatus);
			LayoutStatus.Orientation = Orientation.Horizontal;
			LayoutStatus.Children.Add(LayoutIcon);
			LayoutStatus.Children.Add(LayoutName);
			panel.Children.Add(ContentInfo);
			
			ShowInfo();
		}

		public void ShowInfo()
		{
			InfoLabel.Padding = new Thickness(2, 0, 0, 0);
			InfoLabel.VerticalAlignment = System.Windows.VerticalAlignment.Top;
			string weekday = CommonAPI.GetWeekday(slot.BeginWeekday) + '-' + CommonAPI.GetWeekday(slot.EndWeekday);
			string at_start = string.Empty;
			string at_end = string.Empty;
			string time;
			// A time span below one day prints as hh:mm:ss, so keeping the first two fields turns
			// 08:30:00 into 08:30.
			at_start = slot.StartTime.ToString().Split(':')[0] + ':' + slot.StartTime.ToString().Split(':')[1];

            // An end with one whole day, such as 1.00:00:00, would split into a wrong text, so it
            // is written as 24:00.
            if (slot.EndTime.Days == 1)
                at_end = "24:00";
            else
                at_end = slot.EndTime.ToString().Split(':')[0] + ':' + slot.EndTime.ToString().Split(':')[1];

			time = at_start + " to " + at_end;
			InfoLabel.Content = weekday + '\n' + time + '\n';
			// A video-off slot stops here, with no layout row and no file counts.
			if (CommonAPI.IsVideoOffTimeSlot(slot))
			{
				InfoLabel.Foreground = new SolidColorBrush(System.Windows.Media.Colors.White);
				LayoutStatus.Visibility = System.Windows.Visibility.Collapsed;
				this.ToolTip = InfoLabel.Content;
				return;
			}
            ProgramSchedule.Layout newloayout = new ProgramSchedule.Layout();
            newloayout = CommonAPI.LoadLayout(slot);
            // The layout loaded from the slot is matched against the known templates. No match
            // means a user-defined layout with the unknown icon.
            ProgramSchedule.Layout  layout = CommonAPI.GetLayout(newloayout);
			if (layout != null)
			{
				LayoutIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(layout.ImagePATH, UriKind.Relative));
				string name = CommonAPI.GetTemplateLayoutNamingDictionary()[layout.uuid.ToString()];
				LayoutName.Text = name;
			}
			else
			{
				LayoutIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"\AppData\images\unknown.png", UriKind.Relative));
				LayoutIcon.Height = 20;
				LayoutName.Text = "User defined layout";
			}

			List<string> images = new List<string>();
			List<string> videos = new List<string>();
			List<string> PPTs = new List<string>();
			List<string> texts = new List<string>();
			
			// Paths are collected without repeats across all child playlists, so a file used in
			// two children counts once.
			foreach (Engine.TimeslotChild child in slot.ChildsCopy)
			{
				foreach (Engine.Playitem playitem in child.Playlist.PlayitemsCopy)
				{
					switch (playitem.Type)
					{
						case PlayitemType.Image:
							if (!images.Contains(((Engine.ImagePlayitem)playitem).Content.FilePath))
								images.Add(((Engine.ImagePlayitem)playitem).Content.FilePath);
							break;

						case PlayitemType.Video:
							if (!videos.Contains(((Engine.VideoPlayitem)playitem).Content.FilePath))
								videos.Add(((Engine.VideoPlayitem)playitem).Content.FilePath);
							break;

						case PlayitemType.PPT:
							if (!PPTs.Contains(((Engine.PPTPlayitem)playitem).Content.FilePath))
								PPTs.Add(((Engine.PPTPlayitem)playitem).Content.FilePath);
							break;

						case PlayitemType.Text:
							if (!texts.Contains(((Engine.TextPlayitem)playitem).Content.FilePath))
								texts.Add(((Engine.TextPlayitem)playitem).Content.FilePath);
							break;
					}
				}
			}
			// With two distinct images and one video this reads "Total:2 Images ,1 Videos,0 PPTs,0
			// Texts".
			ContentInfo.Text = "Total:" + images.Count + " Images ,"
							 + videos.Count + " Videos,"
							 + PPTs.Count + " PPTs,"
							 + texts.Count + " Texts";
			this.ToolTip = InfoLabel.Content + ContentInfo.Text;
		}

		public void EnBorder()
		{
			// This sets the control's own BorderBrush, not the brush of the inner border element.
			this.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Red);
		}

		public void DisBorder()
		{
			this.BorderBrush = null;
		}
	}
}
