/*
 * Lists the schedule templates. It scans the template files folder for .xml files and pairs each
 * with a preview image of the same base name, or a fallback image if none exists. It loads each
 * file into a schedule and adds one 100-pixel grid row holding an item per template that loads.
 * Any exception during setup is shown in a message box instead of being thrown.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace FenraRia.UI
{
	using Engine = ZennoLix.Panda.Task;

	/// <summary>
	/// Interaction logic for C_ScheduleTemplate.xaml
	/// </summary>

	public partial class C_ScheduleTemplate : System.Windows.Controls.UserControl
	{
		public C_ScheduleTemplate()
		{

			List<Uri> uri_iconlist = new List<Uri>();
			// The two lists stay index-aligned, because each .xml file adds exactly one icon, so
			// entry i in both refers to the same template.
			List<Uri> uri_filelist = new List<Uri>();

			this.InitializeComponent();
			try
			{
				Engine.Schedule schedule = new Engine.Schedule();

				// Load schudle templates and get preview image , file path
				//===========================================================================

				string append_path = Properties.Settings.Default.RootDir + @"\AppData\template\files\";
				FileInfo info;
				string[] files = Directory.GetFiles(append_path);
				foreach (string fn in files)
				{
					info = new FileInfo(fn);
					// The comparison is exact, so a file ending in .XML is skipped.
					if (info.Extension == ".xml")
					{
						uri_filelist.Add(new Uri(fn));

						// The preview name is the text before the first dot, so weekly.v2.xml
						// looks for weekly.jpg.
						if (File.Exists(Properties.Settings.Default.RootDir + @"\AppData\template\images\" + info.Name.Split('.')[0] + ".jpg"))
							uri_iconlist.Add(new Uri(Properties.Settings.Default.RootDir + @"\AppData\template\images\" + info.Name.Split('.')[0] + ".jpg"));
						else
							uri_iconlist.Add(new Uri(Properties.Settings.Default.RootDir + @"\AppData\template\images\Unknown_template.png"));

					}
				}

				//===========================================================================

				for (int i = 0; i < uri_filelist.Count; i++)
				{
					if (!schedule.LoadFile(uri_filelist[i].LocalPath))
					{
						MessageBox.Show("oops");
						continue;
					}

					RowDefinition rd = new RowDefinition();
					rd.Height = new GridLength(100);
					schedule_template.RowDefinitions.Add(rd);

					// One Schedule instance is reloaded for each file, and the same object is
					// passed to every item.
					C_ScheduleTemplateItem sti = new C_ScheduleTemplateItem(
						uri_iconlist[i], uri_filelist[i], schedule);
					Grid.SetColumn(sti, 0);
					Grid.SetRow(sti, i);

					schedule_template.Children.Add(sti);
				}
			}
			catch (Exception e)
			{
				MessageBox.Show("ScheduleTemplate init failed\n" + e.Message);
			}
		}
	}
}
