/*
 * Builds the program schedule tab: a recent-media list, a schedule template panel and the playlist
 * and layout template tabs. The recent list is bound to CommonInfo.usedMediaList, and a
 * ListViewDragDropManager works on the same collection. Deleting through the Delete key or the
 * context menu goes through that manager. Selected items can be played through the parent's
 * preview control, and double-clicking checks that the file is compatible and still exists.
 * Clicking the media column header switches between showing the full file name and the short file
 * name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.IO;
using System.Windows.Documents.Serialization;
using System.Windows.Markup;
using System.Windows.Xps;
using ZennoLix.FenraRia.DeviceControlDriver;

namespace FenraRia.UI.ProgramSchedule
{
    /// <summary>
    /// Interaction logic for C_ScheduleTab.xaml
    /// </summary>
    public partial class C_ScheduleTab : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Parent schedule control; its mPreview plays the selected recent items.
        /// </summary>
        C_ProgramSchedule mParent;
        C_ScheduleTemplate mScheduleTemplate;
        /// <summary>
        /// Manages drag and drop and deletion for the recent list over the same collection the list
        /// is bound to.
        /// </summary>
        ListViewDragDropManager<MediaItem> DragMgr;

        public C_ScheduleTab(C_ProgramSchedule mParent)
        {
            InitializeComponent();
            try
            {
                this.mParent = mParent;
                // Program Schedule Area
                scheduleRecentFiles.ContextMenu = null;
                scheduleRecentFiles.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(scheduleRecentFilesDoubleClick);

                scheduleRecentFiles.KeyDown += new KeyEventHandler(scheduleRecentFiles_KeyDown);

                DragMgr = new ListViewDragDropManager<MediaItem>(this, scheduleRecentFiles, CommonInfo.usedMediaList);
                scheduleRecentFiles.ItemsSource = CommonInfo.usedMediaList;

                schedule_recent_file_header.Header = "Recent items";
                schedule_template_header.Header = "Schedule template";
                (scheduleRecentFiles.View as GridView).Columns[1].Header = "Media files";

                tbPlTemplate.Header = "Playlist template";
                tbLayoutTemplate.Header = "Layout template";

                init_template();
            }
            catch (Exception ex)
            {
                MessageBox.Show("C_ScheduleTab init failed\n"+ex.Message);
            }
        }

        

        void scheduleRecentFiles_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                DragMgr.DeleteTabItems();
            }
        }

        void init_template() 
        {
            mScheduleTemplate = new C_ScheduleTemplate();
            this._scheduleTemplate.Children.Add(mScheduleTemplate);
        }

        private void scheduleTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Tabs 3 and 4 show a message and send the user back to tab 1; tabs 0 to 2 are left as
            // chosen.
            switch (scheduleTabControl.SelectedIndex)
            {
                case 0:
                case 1:
                case 2:
                    break;
                case 3:
                case 4:
                    System.Windows.MessageBox.Show("Oops.\r\nThis feature is not yet implemented.", "Welcome", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    scheduleTabControl.SelectedIndex = 1;
                    break;
            }
        }

        

        #region ..:: Program Schedule Area ::..

        /// <summary>
        /// Rebuilds the Play/Delete context menu on every selection change and removes it when
        /// nothing is selected, so the menu only appears for selected items.
        /// </summary>
        void scheduleRecentFiles_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (scheduleRecentFiles.SelectedItems.Count != 0)
            {
                System.Windows.Controls.ContextMenu menu = new System.Windows.Controls.ContextMenu();

                System.Windows.Controls.MenuItem play = new System.Windows.Controls.MenuItem();
                play.Header = "Play";
                play.FontWeight = System.Windows.FontWeights.Bold;
                menu.Items.Add(play);
                play.Click += new RoutedEventHandler(PlayScheduleSelectedRecentMedia);

                System.Windows.Controls.MenuItem item_delete = new System.Windows.Controls.MenuItem();
                item_delete.Header = "Delete";
                menu.Items.Add(item_delete);
                item_delete.Click += new RoutedEventHandler(delete_Click);

                scheduleRecentFiles.ContextMenu = menu;
            }
            else
            {
                this.scheduleRecentFiles.ContextMenu = null;
            }
        }

        void delete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DragMgr.DeleteTabItems();
        }
    
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            scheduleTemplateView.Width = e.NewSize.Width - 20;
            scheduleTabControl.Width = e.NewSize.Width - 10;
            scheduleTabControl.Height = e.NewSize.Height;
        }

        /// <summary>
        /// Replaces the preview playlist with the selected items, in the order of SelectedItems,
        /// and starts playback.
        /// </summary>
        void PlayScheduleSelectedRecentMedia(object sender, RoutedEventArgs e)
        {
            mParent.mPreview.ShowPreviewControls(C_Preview.PreviewStatus.Playing);
            mParent.mPreview.MediaPreviewList.Clear();

            foreach (MediaItem item in scheduleRecentFiles.SelectedItems)
            {
                mParent.mPreview.MediaPreviewList.Add(item);
            }
            mParent.mPreview.StartPreview();
        }

        /// <summary>
        /// Checks the first selected item only: files rejected by CommonInfo.MEDIA_FILTER give a
        /// compatibility message, and missing files are reported and removed from the shared recent
        /// list.
        /// </summary>
        private void scheduleRecentFilesDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (((ListView)sender).SelectedItems.Count != 0)
                {
                    List<string> mDragFiles = new List<string>();
                    MediaItem item = (MediaItem)(((ListView)sender).SelectedItems[0]);
                    if (!CommonAPI.FileAvailable(CommonInfo.MEDIA_FILTER, item.Filename))
                    {
                        System.Windows.MessageBox.Show("The media content is not compatible with the selected model\n", "Welcome", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        return;
                    }
                    else
                    {
                        if (System.IO.File.Exists(item.Filename) == false)
                        {
                            System.Windows.MessageBox.Show("File does not exist.", "Warning", System.Windows.MessageBoxButton.OK);
                            CommonInfo.usedMediaList.Remove(item);
                            return;
                        }
                        mDragFiles.Add(item.Filename);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Only header clicks on the "Media files" column have an effect; any other column falls
        /// through to the default case.
        /// </summary>
        void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is GridViewColumnHeader)
            {
                GridViewColumn column = (e.OriginalSource as GridViewColumnHeader).Column;
                if (column != null && column.Header != null)
                {
                    switch (column.Header.ToString())
                    {
                        case "Media files":

                            if ((column != null) && (column.DisplayMemberBinding != null))
                            {
                                string temp = (column.DisplayMemberBinding as Binding).Path.Path;
                                // Each click switches the column's binding path between Filename
                                // and SimpleFilename.
                                if (temp == "Filename")
                                {
                                    (column.DisplayMemberBinding as Binding).Path.Path = "SimpleFilename";
                                }
                                else
                                {
                                    (column.DisplayMemberBinding as Binding).Path.Path = "Filename";
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        #endregion
    }
}
