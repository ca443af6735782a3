/*
 * A press records the mouse point and the row under it, and a move past the system drag distance
 * starts a drag that carries that row index. A drop on a C_Looping owner either moves the row or
 * turns dropped files into media items. Row indexes come from hit-testing each realized row
 * container and refer to positions in the collection, so the collection must hold the ListView's
 * items in the same order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using FenraRia.UI.ProgramSchedule;

namespace FenraRia.UI
{
    /// <summary>
    /// Drag and drop in a ListView bound to an ObservableCollection: items dragged inside the list
    /// move, files dropped from outside are added at the drop point. Moving and adding go through
    /// the owner's playlist (C_Looping.Move/Add); with drag and drop disabled the manager only
    /// removes the selected items.
    /// </summary>
    public class ListViewDragDropManager<T> where T : class
    {
        private UserControl m_Owner;
        private ListView m_ListView;
        private ObservableCollection<T> m_Items;
        /// <summary>
        /// -1 means no press on a row is waiting to become a drag.
        /// </summary>
        private int m_DragIndex = -1;
        private Point m_DragStart;

        public ListViewDragDropManager(UserControl owner, ListView listView, ObservableCollection<T> items)
        {
            m_Owner = owner;
            m_ListView = listView;
            m_Items = items;
        }

        /// <summary>
        /// Pair this with DisableDragDrop, because enabling twice subscribes each handler twice.
        /// </summary>
        public void EnableDragDrop()
        {
            m_ListView.AllowDrop = true;
            m_ListView.PreviewMouseLeftButtonDown += _mouse_down;
            m_ListView.PreviewMouseMove += _mouse_move;
            m_ListView.Drop += _drop;
        }

        public void DisableDragDrop()
        {
            m_ListView.AllowDrop = false;
            m_ListView.PreviewMouseLeftButtonDown -= _mouse_down;
            m_ListView.PreviewMouseMove -= _mouse_move;
            m_ListView.Drop -= _drop;
        }

        /// <summary>
        /// Removes the selected items; a media file removed here also leaves the recent files.
        /// </summary>
        public void DeleteTabItems()
        {
            // The selection is copied first because removing items from the collection changes
            // SelectedItems during the loop.
            foreach (T item in new List<T>(System.Linq.Enumerable.Cast<T>(m_ListView.SelectedItems)))
            {
                m_Items.Remove(item);
                MediaItem media = item as MediaItem;
                if (media != null)
                    ManagerService.Recent.RemoveContentFile(media.Filename);
            }
        }

        private void _mouse_down(object sender, MouseButtonEventArgs e)
        {
            m_DragStart = MouseUtilities.GetMousePosition(m_ListView);
            m_DragIndex = _index_under_mouse();
        }

        private void _mouse_move(object sender, MouseEventArgs e)
        {
            // A drag can start only while the left button is held after a press on a valid row.
            if (e.LeftButton != MouseButtonState.Pressed || m_DragIndex < 0 || m_DragIndex >= m_Items.Count)
                return;
            Vector moved = MouseUtilities.GetMousePosition(m_ListView) - m_DragStart;
            // The move counts as a click only while both axes stay under their minimum. With
            // minimums of 4, a move of (3, 2) returns here, while (5, 0) starts the drag.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            int index = m_DragIndex;
            // The index is cleared before DoDragDrop, which blocks until the drop, so one press
            // starts at most one drag.
            m_DragIndex = -1;
            // The closed generic type is the data format, so only a manager of the same item type
            // recognises the drag as a row move.
            DragDrop.DoDragDrop(m_ListView, new DataObject(typeof(ListViewDragDropManager<T>), index), DragDropEffects.Move);
        }

        /// <summary>
        /// A drop below the last item, or on nothing, appends (-1).
        /// </summary>
        private void _drop(object sender, DragEventArgs e)
        {
            C_Looping looping = m_Owner as C_Looping;
            if (looping == null)
                return;

            int target = _index_under_mouse();
            if (e.Data.GetDataPresent(typeof(ListViewDragDropManager<T>)))
            {
                int source = (int)e.Data.GetData(typeof(ListViewDragDropManager<T>));
                // Dropping a row below the last one moves it to the end, index Count - 1; in a
                // list of 5 rows it goes to 4.
                looping.Move(source, target < 0 ? m_Items.Count - 1 : target);
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                List<MediaItem> items = new List<MediaItem>();
                // Each file becomes an item with the default duration, index 0 and the owner's
                // selected model. All of them go in at the target, which may be -1.
                foreach (string file in (string[])e.Data.GetData(DataFormats.FileDrop))
                    items.Add(new MediaItem(AMStringTable.DEFAULT_DURATION, 0, file, looping.SelectedModel));
                looping.Add(target, items);
            }
        }

        private int _index_under_mouse()
        {
            for (int i = 0; i < m_Items.Count; i++)
            {
                ListViewItem container = m_ListView.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                if (container == null)
                    continue;
                // Bounds and mouse position are both in the container's own coordinates. Rows
                // without a generated container, such as virtualized rows off screen, are never
                // hit.
                Rect bounds = VisualTreeHelper.GetDescendantBounds(container);
                if (bounds.Contains(MouseUtilities.GetMousePosition(container)))
                    return i;
            }
            return -1;
        }
    }
}
