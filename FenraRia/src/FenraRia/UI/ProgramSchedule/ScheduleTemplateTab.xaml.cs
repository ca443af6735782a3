/*
 * Rebuilds the template panel from the XML files in AppData\template\files under the program
 * directory. Each file that loads into a Schedule becomes a C_ScheduleTemplateItem. Its thumbnail
 * is the .jpg with the same base name in the images folder, or Unknown_template.png when that file
 * is absent.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using ZennoLix.Panda.Task;

namespace FenraRia.UI.ProgramSchedule
{
    /// <summary>
    /// Interaction logic for ScheduleTemplateTab.xaml
    /// </summary>
    public partial class ScheduleTemplateTab : UserControl
    {
        public ScheduleTemplateTab()
        {
            InitializeComponent();
        }

        public void Load()
        {
            // Clearing first means repeated Load calls replace the items instead of adding
            // duplicates.
            schedule_template.Children.Clear();

            string templatedir = Path.Combine(ManagerService.Settings.ProgramDir, "AppData\\template\\files");
            string imagedir = Path.Combine(ManagerService.Settings.ProgramDir, "AppData\\template\\images");
            string unknown_img_uri = Path.Combine(ManagerService.Settings.ProgramDir, "AppData\\template\\images\\Unknown_template.png");

            // Directory.GetFiles throws if the template folder is missing; nothing here catches
            // that.
            string[] rfiles = Directory.GetFiles(templatedir);
            foreach (var rfile in rfiles)
            {
                // Upper-casing the extension makes the check case-insensitive, so ".xml" and
                // ".Xml" both match.
                if (System.IO.Path.GetExtension(rfile).ToUpperInvariant() == ".XML")
                {
                    var scheduleTemplate = new Schedule();
                    // A file that fails to load is skipped without a message.
                    if (scheduleTemplate.LoadFile(rfile))
                    {
                        // For example, "Basic.xml" looks for "images\Basic.jpg".
                        var thumb = Path.Combine(imagedir, Path.GetFileNameWithoutExtension(rfile) + ".jpg");
                        var item = new C_ScheduleTemplateItem(
                                        new Uri(File.Exists(thumb) ? thumb : unknown_img_uri), new Uri(rfile), scheduleTemplate);
                        schedule_template.Children.Add(item);
                    }
                }
            }
        }
    }
}
