/*
 * Shows recently used media files and lets the user send them to the parent schedule's looping
 * list, preview them, or delete them. The list view is bound to a local observable collection that
 * starts as a copy of CommonInfo.usedMediaList, and SetFilter later refills it. Double-clicking
 * checks the first selected file against a general media filter and adds it. The context menu's
 * add action checks every selected file against the filter for the selected model. Deleting, by
 * key or by menu, goes through the drag-drop manager even though dragging itself is turned off.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.IO;
using DeviceType = ZennoLix.Panda.DeviceType;

namespace FenraRia.UI.ProgramSchedule
{
    public partial class C_LoopingTab : UserControl
    {
        /// <summary>
        /// The parent supplies both the looping list that receives the added items and the preview
        /// control used by Play.
        /// </summary>
        C_ProgramSchedule mParent;
        /// <summary>
        /// It is bound to the same list view and collection as the display, and this class uses it
        /// only for DeleteTabItems.
        /// </summary>
        ListViewDragDropManager<MediaItem> DragMgr;
        /// <summary>
        /// This is the ItemsSource, a separate collection from CommonInfo.usedMediaList that holds
        /// the same item references.
        /// </summary>
        private ObservableCollection<MediaItem> RecentUsedList;
        
        public C_LoopingTab(C_ProgramSchedule mParent)
        {
            InitializeComponent();
            this.mParent = mParent;

            #region Recent used items
            // No menu exists until a selection is made; SelectionChanged attaches or removes one.
            loopingRecentFiles.ContextMenu = null;
            loopingRecentFiles.MouseDoubleClick += new MouseButtonEventHandler(loopingRecentFilesDoubleClick);
            loopingRecentFiles.KeyDown += new KeyEventHandler(loopingRecentFiles_KeyDown);

            RecentUsedList = new ObservableCollection<MediaItem>();

            // The manager is built over the collection that becomes the ItemsSource on the next
            // line, so both work on the same items.
            DragMgr = new ListViewDragDropManager<MediaItem>(this, loopingRecentFiles, RecentUsedList);
            loopingRecentFiles.ItemsSource = RecentUsedList;
            foreach (MediaItem usedMediaFile in CommonInfo.usedMediaList)
            {
                RecentUsedList.Add(usedMediaFile);
            }
            // Drag and drop is switched off once loading ends, but the manager is kept for
            // deleting items.
            DragMgr.DisableDragDrop();
            #endregion

            recent_item_header.Header = "Recent items";
            ((GridView)loopingRecentFiles.View).Columns[1].Header = "Media files";

            tbPlaylist.Header = "Playlist";
        }

        private void loopingRecentFiles_KeyDown(object sender, KeyEventArgs e)
        {
            // The Delete key has the same effect as the context menu's Delete entry.
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                DragMgr.DeleteTabItems();
            }
        }

        private void loopingRecentFilesDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Any exception in this handler is caught by the empty catch, so no message appears
            // for it.
            try
            {
                if (((ListView)sender).SelectedItems.Count != 0)
                {
                    MediaItem mi = (MediaItem)((ListView)sender).SelectedItems[0];

                    // The checks run in order: a missing file is removed from the recent list, an
                    // incompatible file only warns, and MediaType.Other is refused. Only a file
                    // that passes all three checks is added.
                    if (!File.Exists(mi.Filename))
                    {
                        MessageBox.Show("File does not exist.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        CommonAPI.RemoveRecentMediaFile(mi);
                        return;
                    }
                    else if (!CommonAPI.FileAvailable(CommonInfo.MEDIA_FILTER, mi.Filename))
                    {
                        MessageBox.Show("The media content is not compatible with the selected model\n", "Welcome", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    else if (mi.Type == MediaItem.MediaType.Other)
                    {
                        MessageBox.Show("Cannot add unknown media type to list", "Welcome", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    else
                    {
                        List<MediaItem> MediaList = new List<MediaItem>();
                        MediaList.Add(mi);

                        // The one-item list goes to the looping list and is then passed to
                        // AddRecentMediaFile as well.
                        mParent.GetLooping().Add(-1, MediaList);
                        CommonAPI.AddRecentMediaFile(MediaList);
                    }
                }
            }
            catch { }
        }

        private void loopingRecentFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A new menu is built on every change that leaves something selected; an empty
            // selection removes the menu so right-click shows nothing.
            if (loopingRecentFiles.SelectedItems.Count != 0)
            {
                {
                    ContextMenu c = new ContextMenu();

                    MenuItem mi = new MenuItem();
                    mi.Header = "Add to looping";
                    mi.FontWeight = FontWeights.Bold;
                    c.Items.Add(mi);
                    mi.Click += new RoutedEventHandler(AddLoopingSelectedRecentMedia);

                    MenuItem mi2 = new MenuItem();
                    mi2.Header = "Play";
                    c.Items.Add(mi2);
                    mi2.Click += new RoutedEventHandler(PlayLoopingSelectedRecentMedia);

                    MenuItem mi3 = new MenuItem();
                    mi3.Header = "Delete";
                    c.Items.Add(mi3);
                    mi3.Click += new RoutedEventHandler(delete_Click);

                    loopingRecentFiles.ContextMenu = c;
                }
            }
            else
            {
                loopingRecentFiles.ContextMenu = null;
            }
        }
        private void delete_Click(object sender, RoutedEventArgs e)
        {
            DragMgr.DeleteTabItems();
        }
        private void AddLoopingSelectedRecentMedia(object sender, RoutedEventArgs e)
        {
            // Each selected file ends in one of three groups: unsupported by the model's filter,
            // missing on disk, or cloned and added. The filter check runs first, so a missing file
            // that also fails the filter is reported as unsupported.
            var AddMediaList = new List<MediaItem>();
            var ErrorMediaList = new List<MediaItem>();

            DeviceType ptype = CommonAPI.GetRealModel(CommonInfo.SelectedModel);
            // Both name strings stay null until a file falls into their group, and the null tests
            // below use that. For example, two unsupported files a.mp4 and b.mov give
            // "a.mp4\nb.mov\n".
            string error_filename = null;
            string no_filename = null;
            MediaItem mediaitemClone;

            foreach (MediaItem itemFile in loopingRecentFiles.SelectedItems)
            {
                if (! CommonAPI.FileAvailable(CommonAPI.GetMediaFilter(ptype), itemFile.Filename))
                {
                    error_filename += itemFile.Filename;
                    error_filename += "\n";
                }
                else if(! File.Exists(itemFile.Filename))
                {
                    no_filename += itemFile.Filename;
                    no_filename += "\n";
                    ErrorMediaList.Add(itemFile);
                }
                else
                {
                    // A clone, not the list entry itself, goes to the looping list.
                    mediaitemClone = (MediaItem)itemFile.Clone();
                    AddMediaList.Add(mediaitemClone);
                }
            }

            // Only files missing on disk are removed from the shared used-media list; unsupported
            // ones stay there.
            foreach (MediaItem item in ErrorMediaList)
            {
                CommonInfo.usedMediaList.Remove(item);
            }

            if (error_filename != null)
            {
                MessageBox.Show("\nThe following media files are not supported:\n\n" + error_filename + "\nFile(s) will not be added to schedule.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            if (no_filename != null)
            {
                MessageBox.Show("File does not exist!\n" + no_filename, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // These two calls run even when AddMediaList is empty, for example when every selected
            // file was unsupported.
            CommonAPI.AddRecentMediaFile(AddMediaList);
            mParent.GetLooping().Add(-1, AddMediaList);
        }
        private void PlayLoopingSelectedRecentMedia(object sender, RoutedEventArgs e)
        {
            // The preview list is replaced by the current selection, in selection order, before
            // playback starts.
            mParent.mPreview.ShowPreviewControls(C_Preview.PreviewStatus.Playing);
            mParent.mPreview.MediaPreviewList.Clear();
      
            foreach (MediaItem itemFile in loopingRecentFiles.SelectedItems)
            {
                mParent.mPreview.MediaPreviewList.Add(itemFile);
            }
            mParent.mPreview.StartPreview();
        }

        /// <summary>
        /// Clicking the "Media files" header switches its binding between Filename and
        /// SimpleFilename, and clicks on other headers are ignored. The match is on the header
        /// text, so that text must stay the same as the one set in the constructor.
        /// </summary>
        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is GridViewColumnHeader)
            {
                GridViewColumn column = (e.OriginalSource as GridViewColumnHeader).Column;
                if (column != null && column.Header != null)
                {
                    switch (column.Header.ToString())
                    {
                        case "Media files":
                            if (column != null)
                            {
                                if (column.DisplayMemberBinding != null)
                                {
                                    string Path = (column.DisplayMemberBinding as Binding).Path.Path;

                                    if (Path == "Filename")
                                    {
                                        (column.DisplayMemberBinding as Binding).Path.Path = "SimpleFilename";
                                    }
                                    else
                                    {
                                        (column.DisplayMemberBinding as Binding).Path.Path = "Filename";
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The filter is built from the selected model and the region's supported content. Only
        /// used-media items that pass it are shown; items that fail stay in
        /// CommonInfo.usedMediaList and reappear under a wider filter.
        /// </summary>
        public void SetFilter(Region.ContentFilter ContentSupported)
        {
            List<MediaItem> FilteredMediaList = new List<MediaItem>();
            DeviceType ptype = CommonAPI.GetRealModel(CommonInfo.SelectedModel);
            string MediaFilter = string.Empty; ;
                        
            MediaFilter = CommonAPI.GetMediaFilter(ptype, ContentSupported);            
            
            foreach (MediaItem mItem in CommonInfo.usedMediaList)
            {
                if (CommonAPI.FileAvailable(MediaFilter, mItem.Filename))
                    FilteredMediaList.Add(mItem);
            }

            // Clearing and refilling the bound collection updates the list view through its change
            // notifications.
            RecentUsedList.Clear();
            foreach (MediaItem item2 in FilteredMediaList)
            {
                RecentUsedList.Add(item2);
            }
        }
    }
}
