/*
 * Fills a tree view with the content of an export and totals its size. SetFileInfos builds three
 * top-level groups (playlists, media files and ticker texts), then walks the export map. Each
 * exported file is hung under every ticker or presentation node whose name it begins with;
 * otherwise the export target is written into the tooltip of matching media nodes. Empty groups
 * are removed, and the byte total and the entry count are kept for the two read-only properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ZennoLix.Device;
using ZennoLix.Utility;
using System.IO;
using System.Globalization;
using File = ZennoLix.Utility.File;

namespace FenraRia.UI.PlayerAccessor.Control_Utility
{
    /// <summary>
    /// Interaction logic for ExportContent.xaml
    /// </summary>
    public partial class ExportContent : UserControl
    {
        private int MediaCount;
        private long MediaSize;

        public ExportContent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Calling it again clears the tree and recomputes both totals; playlist entries are shown
        /// as the value followed by the size string of the key.
        /// </summary>
        public void SetFileInfos(Dictionary<string, DeviceFile> PlaylistList, Dictionary<string, DeviceFile> ExportList, string[] ContentList)
        {           
            MediaCount = ExportList.Count;
            tv_Export_content.Items.Clear();

            // InitNode puts each group on the tree at once, so the groups appear as playlist,
            // media, ticker; only the playlist group starts collapsed.
            TreeViewItem tv_item_playlist = InitNode(Application.Current.FindResource("Header.Playlist") as string, false);
            TreeViewItem tv_item_media = InitNode(Application.Current.FindResource("Header.MediaFile") as string, true);
            TreeViewItem tv_item_ticker = InitNode(Application.Current.FindResource("Header.Content.Ticker") as string, true);

            List<TreeViewItem> ppt_item_list = new List<TreeViewItem>();

            foreach (var content in ContentList)
            {
                FileInfo info = new FileInfo(content);
                TreeViewItem item;
                // Names ending in txt become ticker nodes headed by the bare file name, which
                // AddSubNodes later compares with export file names.
                if (content.EndsWith("txt", StringComparison.InvariantCultureIgnoreCase))
                {
                    item = new TreeViewItem();                    
                    item.Header = new FileInfo(content).Name;
                    item.ToolTip = GenerateToolTip(info.FullName, string.Empty);                   
                    tv_item_ticker.Items.Add(item);
                    continue;
                }
                item = new TreeViewItem();
                item.Header = info.Name + " " + File.HumanReadableSizeString(info);
                // Presentations get the bare name as header and are also kept in ppt_item_list,
                // but they still go into the media group below.
                if (content.EndsWith("ppt", StringComparison.InvariantCultureIgnoreCase) ||
                    content.EndsWith("pptx", StringComparison.InvariantCultureIgnoreCase))
                {
                    item.Header = new FileInfo(content).Name;
                    item.ToolTip = GenerateToolTip(info.FullName, string.Empty);                   
                    ppt_item_list.Add(item);                    
                }
                tv_item_media.Items.Add(item);
            }
                      
            long total_size = 0; 
                   
            foreach (var playlist in PlaylistList)
            {
                tv_item_playlist.Items.Add(playlist.Value +" "+ File.HumanReadableSizeString(playlist.Key));
            }

            foreach (var file in ExportList)
            {
                FileInfo info = new FileInfo(file.Key);
                // FileInfo.Length throws FileNotFoundException for a missing file; such an entry
                // adds nothing to the total and gets no node or tooltip, though MediaCount still
                // counts it.
                try
                {
                    total_size += info.Length;
                }
                catch (FileNotFoundException)
                {                    
                    continue;
                }                

                bool sub_node_added = false;

                // The |= runs AddSubNodes on every ticker node without stopping, so a file whose
                // name begins with two ticker names is added under both; a file placed here skips
                // the presentation and media checks.
                foreach (TreeViewItem tv_sub_item in tv_item_ticker.Items)
                {
                    sub_node_added |= AddSubNodes(info, tv_sub_item, file.Value.Name);
                }
                if (sub_node_added)
                {
                    sub_node_added = false;
                    continue;
                }

                foreach (TreeViewItem tv_sub_ppt in ppt_item_list)
                {
                    sub_node_added |= AddSubNodes(info, tv_sub_ppt, file.Value.Name);
                }
                if (sub_node_added)
                {
                    sub_node_added = false;
                    continue;
                }
                    
                // Last case: a media node whose header begins with the file name only gets a
                // tooltip naming the export target. For example, header "clip.mp4 " plus a size
                // matches a file named clip.mp4.
                foreach (TreeViewItem tv_sub_item in tv_item_media.Items)
                {                    
                    string header = tv_sub_item.Header as string;
            
                    if (header.StartsWith(info.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        tv_sub_item.ToolTip = GenerateToolTip(info.FullName, file.Value.Name);
                    }

                }
             

            }
            TreeViewItem[] tvi_Empty_update = { tv_item_playlist, tv_item_ticker, tv_item_media };
            RemoveEmptyNodes(tvi_Empty_update);

            // The free-space check of a USB or CF export reads this total.
            MediaSize = total_size;

            //update toal leverage files' size                   
            txbFileTotalSize.Text = File.HumanReadableSizeString(total_size) + " / " + MediaCount.ToString(CultureInfo.InvariantCulture);
            
              
        }


        /// <summary>
        /// Removes any given top-level node with no children, e.g. the ticker group when no content
        /// path ends in txt.
        /// </summary>
        private void RemoveEmptyNodes(TreeViewItem[] Nodes)
        {
            foreach (TreeViewItem tvi in Nodes)
            {                      
                if (tvi.Items.Count <= 0)
                    tv_Export_content.Items.Remove(tvi);
            }
        }

        /// <summary>
        /// Adds the node to the tree before returning it, so the caller fills a node that is
        /// already shown.
        /// </summary>
        private TreeViewItem InitNode(string header, bool IsExpanded)
        {
            TreeViewItem tvi = new TreeViewItem();
            tvi.Header = header;
            tvi.IsExpanded = IsExpanded;
            tv_Export_content.Items.Add(tvi);
            return tvi;
        }

        /// <summary>
        /// Appends the target in parentheses only when it is non-empty: "D:\m\clip.mp4" with
        /// "0001.mp4" gives "D:\m\clip.mp4(0001.mp4)", and with an empty target gives the path
        /// alone.
        /// </summary>
        private string GenerateToolTip(string SrcPath, string TargetName)
        {
            string ToolTip = SrcPath;

            if (TargetName.Length > 0)
                ToolTip += "("+TargetName+")";

            return ToolTip;
        }

        /// <summary>
        /// Adds a child headed by the file name, " - " and its size when the file name begins with
        /// the item's header (case ignored), and reports whether it did.
        /// </summary>
        private bool AddSubNodes(FileInfo info,TreeViewItem item, string destination)
        {
            bool added = false;

            if (info.Name.StartsWith(item.Header as string, StringComparison.InvariantCultureIgnoreCase))
            {
                TreeViewItem tvi= new TreeViewItem();
                tvi.Header = info.Name + " - " + File.HumanReadableSizeString(info);
                tvi.ToolTip = GenerateToolTip(info.FullName, destination);
                item.Items.Add(tvi);
                added = true;

            }
            
            return added;          
        }
        /// <summary>
        /// Bytes of export files found on disk at the last SetFileInfos; zero before the first
        /// call.
        /// </summary>
        public long TotalExportFilesSize
        {
            get { return MediaSize; }
        }

        /// <summary>
        /// Entry count of the last export map, missing files included.
        /// </summary>
        public int TotalExportFileCount
        {
            get { return MediaCount; }
        }
       
    }
}
