/*
 * Shows recently used media files from the recent-content service, filtered by extension and
 * capped in count, and lets the user add the selection to a schedule, preview it or remove it. The
 * parent schedule is set through ProgramSchdule and supplies both the preview and the selected
 * model. EnableDragdropManager must run before Remove or the Delete key is used, since both go
 * through DragMgr. Adding is passed out through the AddMediaItem event rather than done here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

using ZennoLix.Utility;
using ZennoLix.Panda.Controls;

namespace FenraRia.UI.ProgramSchedule
{
    /// <summary>
    /// Interaction logic for RecentList.xaml
    /// </summary>
    public partial class RecentList : UserControl
    {
        /// <summary>
        /// Raised by the Add menu item with index -1 and a copy of the selected items.
        /// </summary>
        public event RecentListEventHandler AddMediaItem;


        private C_ProgramSchedule mParent;
        public C_ProgramSchedule ProgramSchdule { set { mParent = value; } }

        private ObservableCollection<MediaItem> m_MenuitemList = new ObservableCollection<MediaItem>();
        private ListViewDragDropManager<MediaItem> DragMgr;

        public RecentList()
        {
            InitializeComponent();
            loopingRecentFiles.ItemsSource = m_MenuitemList;
        }

        public void InitializeMenu()
        {
            ZennoLix.Panda.Controls.ContextMenu ContextMenu = new ZennoLix.Panda.Controls.ContextMenu();
            ContextMenu.AddVisibility = ControlVisibility.Visible;
            ContextMenu.AddHeader = App.Current.FindResource("Button.Add") as string;
            ContextMenu.AddClick += new RoutedEventHandler(mi_Add_Click);

            ContextMenu.RemoveVisibility = ControlVisibility.Visible;
            ContextMenu.RemoveHeader = App.Current.FindResource("Button.Remove") as string;
            ContextMenu.RemoveClick += delegate (object sender, RoutedEventArgs e)
            {
                DragMgr.DeleteTabItems();
            };

            ContextMenu.PlayVisibility = ControlVisibility.Visible;
            ContextMenu.PlayHeader = App.Current.FindResource("Button.Preview") as string;
            ContextMenu.PlayClick += delegate (object sender, RoutedEventArgs e)
            {
                // With no parent set there is nothing to preview into, so the click does nothing.
                if (mParent == null) return;
                // The preview list is cleared first, so it holds only the current selection, in
                // selection order.
                mParent.mPreview.MediaPreviewList.Clear();
                foreach (MediaItem Item in this.loopingRecentFiles.SelectedItems)
                {
                    mParent.mPreview.MediaPreviewList.Add(Item);
                }
                mParent.mPreview.StartPreview();
            };
            this.loopingRecentFiles.ContextMenu = ContextMenu;

        }

        public void EnableDragdropManager()
        {
            // The manager is built over the same collection the list view shows, so it works on
            // the displayed items. Drag-drop is then turned off, which leaves the manager in use
            // only for the Remove item and the Delete key.
            DragMgr = new ListViewDragDropManager<MediaItem>(this, loopingRecentFiles, m_MenuitemList);
            DragMgr.DisableDragDrop();
        }

        private void loopingRecentFiles_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Delete:
                    DragMgr.DeleteTabItems();
                    break;
            }
        }

        private void mi_Add_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied into a new list, so handlers get a fixed set that later
            // selection changes don't alter.
            List<MediaItem> list = new List<MediaItem>();
            foreach (MediaItem Item in this.loopingRecentFiles.SelectedItems)
            {
                list.Add(Item);
            }
            if (AddMediaItem != null)
                AddMediaItem(this, new RecentListEventArgs(-1, list));
        }

        /// <summary>
        /// This property is write-only: setting it rebuilds the list from the recent files whose
        /// extension matches the value. The list stops at MaxRecentMediaOnUI entries, so with a cap
        /// of 50 the 51st match and later are never added. Adding a match reads
        /// mParent.SelectedModel, so the parent must be set first.
        /// </summary>
        public string Filter
        {
            set
            {
                m_MenuitemList.Clear();
                foreach (string media in ManagerService.Recent.GetContentFiles())
                {
                    // The check runs before each candidate, so the loop ends as soon as the cap is
                    // reached, even when more recent files remain.
                    if (m_MenuitemList.Count >= ManagerService.Settings.MaxRecentMediaOnUI) return;

                    if (File.IsExtensionInclude(value, media))
                        m_MenuitemList.Add(new MediaItem("Default", 0, media, this.mParent.SelectedModel));
                }
            }
        }
    }

    public class RecentListEventArgs : EventArgs
    {
        public List<MediaItem> ItemList;
        /// <summary>
        /// Defaults to -1, the same value that AddMediaItem events pass.
        /// </summary>
        public int Index = -1;
        public RecentListEventArgs(int index, List<MediaItem> itemList)
        {
            Index = index;
            ItemList = itemList;
        }
    }
}
