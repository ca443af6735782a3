using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;

#region FenraRia.Engine

namespace FenraRia.Engine
{
	public enum PlayitemType
	{
		Text,
		Video,
		Image,
		PPT,
		Internal,
		Unknown = 5
	}

	public enum InternalPlayitemType
	{
		VideOff	// pos 0
	}

	public enum DisplayMode
	{
		Meet,	// pos 0
		Slice,	// pos 1
		Fill	// pos 2
	}
}

namespace FenraRia
{
	public enum DeviceType
	{
		CMP,
		NMP,
		HMP,
		XMP,
		Unknown
	}

	internal struct region
	{
		public double Width;
		public double Height;
	}
}

#endregion

#region FenraRia.Translator

namespace FenraRia.Translator
{
	using System.Drawing;

	public class TextToImage
	{
		public static Engine.Schedule ScheduleTranslator(Engine.Schedule source, DirectoryInfo temp)
		{
			if (!temp.Exists)
				temp.Create();
			if (!ZennoLix.Utility.File.IsWritableDir(temp))
				return null;				

			string tmp = System.IO.Path.GetTempFileName();
			source.SaveFile(tmp, -1);
			Engine.Schedule schedule = new Engine.Schedule();
			schedule.LoadFile(tmp);
			File.Delete(tmp);

			try
			{
                foreach (Engine.TimeSlot timeslot in schedule.TimeslotPool.TimeslotList)
                    foreach (Engine.TimeslotChild child in timeslot.ChildsCopy)
                        if (child.Playlist.PlayitemsCopy.Count > 0 && child.Playlist.PlayitemsCopy[0].Type == Engine.PlayitemType.Text)
                        {
                            Color color = ((Engine.TextPlayitem)child.Playlist.PlayitemsCopy[0]).Background;
                            schedule.TimeslotPool.SelectTimeslot(timeslot.UUID).SelectChild(child.UUID).Region.SetMetaValue("backcolor", "#" + color.A.ToString("X2") + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2"));
                        }

				foreach (Engine.Playlist playlist in source.PlaylistPool.PlaylistsCopy)
				{
					Engine.Playlist newplaylist = schedule.PlaylistPool.NewPlaylist();
					foreach (Engine.Playitem playitem in playlist.PlayitemsCopy)
						newplaylist.AddPlayitem(playitem);
					Engine.Playlist current = schedule.PlaylistPool.SelectPlaylist(playlist.UUID);
					current.RemoveAllPlayitem();

					foreach (Engine.Playitem playitem in playlist.PlayitemsCopy)
					{
						if (playitem.Type == Engine.PlayitemType.Text)
						{
							// search for a proper region by height for text
							Engine.Region text_height_region = null;
							foreach (Engine.TimeSlot ts in source.TimeslotPool.TimeslotList)
								foreach (Engine.TimeslotChild tc in ts.ChildsCopy)
									if (playlist.UUID == tc.Playlist.UUID)
									{
										if (text_height_region == null)
											text_height_region = tc.Region;
										else
											if (text_height_region.Size.Height < tc.Region.Size.Height)
											text_height_region = tc.Region;
									}

							Engine.TextPlayitem textplayitem = (Engine.TextPlayitem)playitem;
							if (textplayitem.Content == null)
								continue;
							List<List<string>> image_pathes = new List<List<string>>();
							string[] input = _text_pre_proess(textplayitem.Content.FilePath, textplayitem.Effect == Engine.TextEffect.Crawl);
							int seq = 1;
							foreach (string i in input)
							{
								List<string> s_pathes = new List<string>();
								Bitmap[] bitmaps = _string_to_image(i, textplayitem.FontFamily,
									textplayitem.Foreground, textplayitem.Background, new System.Drawing.Rectangle(Point.Empty, text_height_region.Size), textplayitem.Effect == Engine.TextEffect.Crawl);
								foreach (Bitmap bitmap in bitmaps)
								{
									string path = System.IO.Path.Combine(temp.FullName, textplayitem.Content.FileName + "." + textplayitem.UUID.ToString().Substring(0, 4) + 
                                        (bitmaps.Length > 0 ? "P" + seq.ToString("00000") : string.Empty) + ".png");
									bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
									bitmap.Dispose();
									s_pathes.Add(path);
									seq++;
								}
								image_pathes.Add(s_pathes);
							}

							switch (textplayitem.Effect)
							{
								case FenraRia.Engine.TextEffect.Crawl:
									foreach (List<string> pathes in image_pathes)
									{
										foreach (string path in pathes)
										{
											Engine.ImagePlayitem image = (Engine.ImagePlayitem)current.AddPlayitem(path);
											image.Transition.Type = Engine.TransitionType.PushLeft;
											switch (textplayitem.Speed)
											{
												case FenraRia.Engine.TextSpeed.Fast:
													image.Transition.ParamInt = 100;
													break;
												case FenraRia.Engine.TextSpeed.Slow:
													image.Transition.ParamInt = 40;
													break;
												case FenraRia.Engine.TextSpeed.Normal:
												default:
													image.Transition.ParamInt = 70;
													break;
											}
                                            if (textplayitem.Duration != Engine.TextPlayitem.NullDuration)
                                                image.Duration = textplayitem.Duration;
										}
									}
									break;
								case FenraRia.Engine.TextEffect.Scroll:
									foreach (List<string> pathes in image_pathes)
									{
										foreach (string path in pathes)
										{
											Engine.ImagePlayitem image = (Engine.ImagePlayitem)current.AddPlayitem(path);
											image.Transition.Type = Engine.TransitionType.PushTop;
											switch (textplayitem.Speed)
											{
												case FenraRia.Engine.TextSpeed.Fast:
													image.Transition.ParamInt = 100;
													break;
												case FenraRia.Engine.TextSpeed.Slow:
													image.Transition.ParamInt = 40;
													break;
												case FenraRia.Engine.TextSpeed.Normal:
												default:
													image.Transition.ParamInt = 70;
													break;
											}
                                            if (textplayitem.Duration != Engine.TextPlayitem.NullDuration)
                                                image.Duration = textplayitem.Duration;
										}
									}
									break;
								case FenraRia.Engine.TextEffect.None:
								default:
									foreach (List<string> pathes in image_pathes)
									{
										foreach (string path in pathes)
										{
											Engine.ImagePlayitem image = (Engine.ImagePlayitem)current.AddPlayitem(path);
                                            if (textplayitem.Duration != Engine.TextPlayitem.NullDuration)
                                                image.Duration = textplayitem.Duration;
										}
									}
									break;
							}
						}
						else
							current.AddPlayitem(playitem);
					}
					schedule.PlaylistPool.RemovePlaylist(newplaylist);
				}
				
				return schedule;
			}
			catch
			{
				return null;
			}
		}

		private static string[] _text_pre_proess(string path, bool single_line)
		{
			List<string> result = new List<string>();
			using (StreamReader sr = new StreamReader(path))
			{
				String line;
				// Read lines from the file until the end of 
				// the file is reached.
				while ((line = sr.ReadLine()) != null)
				{
                    line = line.TrimEnd();
					int i = 0;
					for ( ; i < line.Length && line[i] == ' '; ++i);
					line = line.Substring(0, i) + Regex.Replace(line.Substring(i), " +", " ");
					if (single_line)
					{
                        line = line.TrimStart();
						if (result.Count == 0)
							result.Add(line);
						else
							result[0] = result[0] + " " + line;
					}
					else
						result.Add(line);
				}
			}
			return result.ToArray();
		}

		private static Bitmap[] _string_to_image(string input, FontFamily fontFamily, Color foreColor, Color backColor, Rectangle rec, bool trim_rec)
		{
			List<Bitmap> bm = new List<Bitmap>();
			try
			{
				while (input.Length > 0)
				{
					int _charactersFitted, _linesFilled;
					Font font = new Font(fontFamily, (float)(rec.Size.Height / 1.5));
					StringFormat format = new StringFormat();
					format.LineAlignment = StringAlignment.Center;
					string output = input;

					Size size = Size.Empty;
					using (Bitmap btmp = new Bitmap(rec.Width, rec.Height))
					using (Graphics gpc = Graphics.FromImage(btmp))
					{
						size = Size.Ceiling(gpc.MeasureString(output, font, rec.Size, format, out _charactersFitted, out _linesFilled));
						if (_charactersFitted == 0)
							throw new Exception();	// give up
						if (_charactersFitted < output.Length && output[_charactersFitted] != ' ')
						{
							// break one word
							output = output.Substring(0, _charactersFitted);
							if (output.LastIndexOf(' ') > 0 && Regex.IsMatch(output, @"^.*[a-zA-Z]$"))
								output = output.Substring(0, output.LastIndexOf(' '));
							size = Size.Ceiling(gpc.MeasureString(output, font));
						}
					}

					Bitmap bmp = new Bitmap(trim_rec ? size.Width : rec.Size.Width, trim_rec ? size.Height : rec.Size.Height);
					using (Graphics gp = Graphics.FromImage(bmp))
					{
						gp.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
						gp.Clear(backColor);
						gp.DrawString(output, font, new SolidBrush(foreColor), trim_rec ? new Rectangle(Point.Empty, size) : rec, format);
						gp.Flush();
						input = input.Substring(output.Length);
					}
					bm.Add(bmp);
				}
				return bm.ToArray();
			}
			catch
			{
				foreach (Bitmap bitmap in bm)
					bitmap.Dispose();
				return new List<Bitmap>().ToArray();
			}
		}
	}
}
#endregion

#region FenraRia.UI

namespace FenraRia.UI.UPnP
{
    using System.Windows;
    using System.Windows.Controls;

    public static class PasswordBoxAssistant
    {
        public static readonly DependencyProperty BoundPassword =
          DependencyProperty.RegisterAttached("BoundPassword", typeof(string),
          typeof(PasswordBoxAssistant), new FrameworkPropertyMetadata("**+**+*+*+**+*+*", OnBoundPasswordChanged));

        public static readonly DependencyProperty BindPassword =
      DependencyProperty.RegisterAttached("BindPassword", typeof(bool),
      typeof(PasswordBoxAssistant), new PropertyMetadata(false, OnBindPasswordChanged));

        private static readonly DependencyProperty UpdatingPassword =
          DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool),
          typeof(PasswordBoxAssistant));


        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox box = d as PasswordBox;

            // only handle this event when the property is attached to a PasswordBox
            if (box == null)
            {
                return;
            }

            // avoid recursive updating by ignoring the box's changed event
            box.PasswordChanged -= HandlePasswordChanged;
            string newval = (string)e.NewValue;
            if (box.Password != newval)
            {
                box.Password = newval;
            }
            box.ToolTip = newval;

            // re-enable the event
            box.PasswordChanged += HandlePasswordChanged;
            box.LostFocus += box_LostFocus;
        }

        static void box_LostFocus(object sender, RoutedEventArgs e)
        {
            PasswordBox box = sender as PasswordBox;
            box.ToolTip = box.Password;
            SetBoundPassword(box, box.Password);
        }

        private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            // when the BindPassword attached property is set on a PasswordBox,
            // start listening to its PasswordChanged event

            PasswordBox box = dp as PasswordBox;

            if (box == null)
            {
                return;
            }

            bool wasBound = (bool)(e.OldValue);
            bool needToBind = (bool)(e.NewValue);

            if (wasBound)
            {
                box.PasswordChanged -= HandlePasswordChanged;
            }

            if (needToBind)
            {
                box.PasswordChanged += HandlePasswordChanged;
            }
        }

        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox box = sender as PasswordBox;
            box.ToolTip = box.Password;
        }

        public static void SetBindPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(BindPassword, value);
        }

        public static bool GetBindPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(BindPassword);
        }

        public static string GetBoundPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(BoundPassword);
        }

        public static void SetBoundPassword(DependencyObject dp, string value)
        {
            dp.SetValue(BoundPassword, value);
        }

        private static bool GetUpdatingPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(UpdatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(UpdatingPassword, value);
        }
    }
}




namespace FenraRia.UI
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;

	/// <summary>
	/// UI_TimeSlot.xaml 的互動邏輯
	/// </summary>
	public partial class UI_TimeSlot : UserControl
	{
		public FenraRia.Engine.TimeSlot slot;
		private Label InfoLabel = new Label();
		private StackPanel LayoutStatus = new StackPanel();
		private Image LayoutIcon = new Image();
		private TextBlock LayoutName = new TextBlock();
		private TextBlock ContentInfo = new TextBlock();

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
			at_start = slot.StartTime.ToString().Split(':')[0] + ':' + slot.StartTime.ToString().Split(':')[1];

            if (slot.EndTime.Days == 1)
                at_end = "24:00";
            else
                at_end = slot.EndTime.ToString().Split(':')[0] + ':' + slot.EndTime.ToString().Split(':')[1];

			time = at_start + " to " + at_end;
			InfoLabel.Content = weekday + '\n' + time + '\n';
			if (CommonAPI.IsVideoOffTimeSlot(slot))
			{
				InfoLabel.Foreground = new SolidColorBrush(System.Windows.Media.Colors.White);
				LayoutStatus.Visibility = System.Windows.Visibility.Collapsed;
				this.ToolTip = InfoLabel.Content;
				return;
			}
            ProgramSchedule.Layout newloayout = new ProgramSchedule.Layout();
            newloayout = CommonAPI.LoadLayout(slot);
            ProgramSchedule.Layout  layout = CommonAPI.GetLayout(newloayout);
			if (layout != null)
			{
				LayoutIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(layout.ImagePATH, UriKind.Relative));
				string name = CommonAPI.GetTemplateLayoutNamingDictionary()[layout.Name];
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
			
			foreach (Engine.TimeslotChild child in slot.ChildsCopy)
			{
				foreach (Engine.Playitem playitem in child.Playlist.PlayitemsCopy)
				{
					switch (playitem.Type)
					{
						case Engine.PlayitemType.Image:
							if (!images.Contains(((Engine.ImagePlayitem)playitem).Content.FilePath))
								images.Add(((Engine.ImagePlayitem)playitem).Content.FilePath);
							break;

						case Engine.PlayitemType.Video:
							if (!videos.Contains(((Engine.VideoPlayitem)playitem).Content.FilePath))
								videos.Add(((Engine.VideoPlayitem)playitem).Content.FilePath);
							break;

						case Engine.PlayitemType.PPT:
							if (!PPTs.Contains(((Engine.PPTPlayitem)playitem).Content.FilePath))
								PPTs.Add(((Engine.PPTPlayitem)playitem).Content.FilePath);
							break;

						case Engine.PlayitemType.Text:
							if (!texts.Contains(((Engine.TextPlayitem)playitem).Content.FilePath))
								texts.Add(((Engine.TextPlayitem)playitem).Content.FilePath);
							break;
					}
				}
			}
			ContentInfo.Text = "Total:" + images.Count + " Images ,"
							 + videos.Count + " Videos,"
							 + PPTs.Count + " PPTs,"
							 + texts.Count + " Texts";
			this.ToolTip = InfoLabel.Content + ContentInfo.Text;
		}

		public void EnBorder()
		{
			this.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Red);
		}

		public void DisBorder()
		{
			this.BorderBrush = null;
		}
	}
}

#endregion

#region UI.DeviceSetting.UploadManager

namespace FenraRia.UI.DeviceSetting.UploadManager
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for Manager.xaml
    /// </summary>
    public partial class Manager : Window
    {
        List<UIElement> controlList;

        public enum ManagerType
        {
            Config,     // for config
            Upgrade     // for upgrade
        }

        ManagerType uiStyle = new ManagerType();

        public Manager(List<UIElement> controlList, ManagerType uiStyle)
        {
            this.controlList = controlList;
            foreach (UIElement item in controlList)
            {
                IUpload uploadItem = item as IUpload;
                uploadItem.SetBelong(this);
            }
            InitializeComponent();
            Style = uiStyle;
            init();
            Start();
        }

        public ManagerType Style
        {
            get { return uiStyle; }
            set
            {
                uiStyle = value;
                switch (uiStyle)
                {
                    case ManagerType.Config:     // for config
                        btnDone.Visibility = System.Windows.Visibility.Visible;
                        WindowStyle = WindowStyle.SingleBorderWindow;
                        break;
                    case ManagerType.Upgrade:    // for upgrade
                        btnDone.Visibility = System.Windows.Visibility.Hidden;
                        WindowStyle = WindowStyle.None;
                        BorderThickness = new Thickness(3);
                        BorderBrush = new SolidColorBrush(Colors.LightGray);
                        break;
                    default:
                        break;
                }
            }
        }

        public Manager(List<ZennoLix.FenraRia.DeviceControlDriver.DeviceControl> controlList)
        {
            init();
        }

        private void init()
        {
            ((GridView)completedDevices.View).Columns[0].Header = "Complete.";
            ((GridView)abortedDevices.View).Columns[0].Header = "Abort";
            Title = "Export files";
            exportReport.Text = "Report";
            btnDone.Content = "Done";
        }

        public void Start()
        {
            foreach (UIElement item in controlList)
            {
                item.Visibility = System.Windows.Visibility.Visible;
                IUpload uploadItem = item as IUpload;
                if (uploadItem.Start())
                    panel.Children.Add(item);
            }
        }

        public void Report2Complete(UIElement target)
        {
            try
            {
                panel.Children.Remove(target);
                completedDevices.Items.Add(target);
                if (panel.Children.Count == 0)
                {
                    btnDone.Visibility = Visibility.Visible;
                }
            }
            catch { }
        }

        public void Report2Aborted(UIElement target)
        {
            try
            {
                panel.Children.Remove(target);
                abortedDevices.Items.Add(target);
                if (panel.Children.Count == 0)
                {
                    btnDone.Visibility = Visibility.Visible;
                }
            }
            catch { }
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                foreach (UIElement item in controlList)
                {
                    panel.Children.Add(item);
                    IUpload uploadItem = item as IUpload;
                    uploadItem.Cancel();
                }
            }
            catch { }
        }
    }
}

#endregion
