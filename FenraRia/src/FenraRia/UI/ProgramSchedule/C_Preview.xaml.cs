/*
 * Plays a looping preview of media files dropped onto the pane, or of a dragged MediaItem. A drop
 * fills MediaPreviewList. StartPreview removes missing files and reports them, a worker thread
 * turns slide decks into per-slide images, and Preview begins playback. Each item runs on its own
 * MediaClock, whose Completed event calls PreviewNext again. PreviewNext moves
 * SelectedMediaPreview on modulo the list length, so playback wraps around. MediaPreviewList is
 * the shared state: EndPreview clears it, and the media event handlers check its count to decide
 * whether to advance, retry after a delay, or go black.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using ZennoLix.Panda;
using ZennoLix.Panda.Translator;
using ZennoLix.Panda.UI;

namespace FenraRia.UI.ProgramSchedule
{
    /// <summary>
    /// Interaction logic for C_Preview.xaml
    /// </summary>
    public partial class C_Preview : UserControl
    {
        /// <summary>
        /// Toggled only by the pause button. It picks whether the next click pauses or resumes the
        /// current clock.
        /// </summary>
        public bool IsPreviewPause = false;
        public event RefreshLoopingTabEventHandler RefreshLoopingTab;

        public List<MediaItem> MediaPreviewList = new List<MediaItem>();
        /// <summary>
        /// Index of the item PreviewNext will play next, not the one on screen.
        /// </summary>
        public int SelectedMediaPreview = -1;

        /// <summary>
        /// Working list filled by PreparePreviewList on the worker thread, then copied into
        /// MediaPreviewList.
        /// </summary>
        public List<MediaItem> newMediaPreviewList = new List<MediaItem>();
        /// <summary>
        /// Picks the schedule profile whose media filter decides which dropped files are accepted.
        /// </summary>
        DeviceType SelectedModel = DeviceType.TORSAZO_SM500;

        public C_Preview()
        {
            InitializeComponent();
        }

        public void UpdateSelectedModel(DeviceType type)
        {
            SelectedModel = type;
        }

        private void media_preview_Drop(object sender, DragEventArgs e)
        {
            // Any exception, such as a failed cast of unexpected drag data, ends the drop without
            // a message.
            try
            {
                string[] strFileName = (string[])e.Data.GetData(DataFormats.FileDrop);

                List<MediaItem> filenames = new List<MediaItem>();
                MediaItem filename = e.Data.GetData(typeof(MediaItem)) as MediaItem;
                DeviceType mModelType = SelectedModel;

                // A dragged MediaItem takes precedence. The file drop data is filtered only when
                // no MediaItem came with the drag.
                if (filename != null)
                {
                    filenames.Add(filename);
                }
                if (filenames.Count == 0)
                {
                    filenames = CommonAPI.GetFilenamefromBrowser(strFileName, ProfileAdapter.GetScheduleProfile(mModelType).GetMediaFilter().Filter);
                }

                MediaPreviewList.Clear();
                foreach (var item in filenames)
                {
                    // Each dropped entry is rebuilt from its filename with "Default", so it plays
                    // with the default timings used in PreparePreviewList and PreviewNext.
                    MediaPreviewList.Add(new MediaItem("Default", 1, item.Filename));
                }
                StartPreview();
            }
            catch { }
        }

        public void StartPreview()
        {
            List<MediaItem> FilenameList = new List<MediaItem>();
            string NotFoundList = string.Empty;
            foreach (MediaItem item in MediaPreviewList)
            {
                // A missing file is left out of the preview, removed from the recent content list,
                // and named in a single warning.
                if (!System.IO.File.Exists(item.Filename))
                {
                    NotFoundList += item.Filename + "\r\n";
                    ManagerService.Recent.RemoveContentFile(item.Filename);
                    continue;
                }
                FilenameList.Add(item);
            }
            if (NotFoundList.Length > 0)
            {
                ZennoLix.Panda.Controls.MessageBox.Show("Files not found.\n" + NotFoundList, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            // Listeners are told before preparation starts.
            if (RefreshLoopingTab != null)
            {
                RefreshLoopingTab(this, new EventArgs());
            }
            SelectedMediaPreview = 0;

            ProgressDialog dialog = ProgressDialog.Create(Window1.Instance, null);
            dialog.Show();
            // Join blocks this thread until PreparePreviewList returns, so Preview below always
            // sees the finished list.
            Thread t = new Thread(PreparePreviewList);
            t.Priority = ThreadPriority.Lowest;
            t.Start(FilenameList);
            t.Join();
            t.Abort(); t = null;
            dialog.Close();

            Preview();
        }

        private void PreparePreviewList(object MediaList)
        {
            List<MediaItem> List = MediaList as List<MediaItem>;
            newMediaPreviewList.Clear();
            foreach (MediaItem item in List)
            {
                if (item.Type == MediaItem.MediaType.PPT)
                {
                    if (!PowerpointTranscoder.IsPowerpointInstalled)
                    {
                        continue;
                    }


                    // Keeps the file name up to its first dot as the temp subfolder, e.g.
                    // "deck.v2.pptx" gives "deck".
                    string ppt_name = System.IO.Path.GetFileName(item.Filename).Split('.')[0];
                    Dictionary<int, int> list = new Dictionary<int, int>();

                    // Sets how long each slide lasts: 7 seconds for "Default", otherwise the
                    // item's Duration parsed as an integer.
                    if (item.Duration == "Default")
                    {
                        PowerpointTranscoder.DefaultSlideDurationInSecond = 7;
                    }
                    else
                    {
                        PowerpointTranscoder.DefaultSlideDurationInSecond = Convert.ToInt32(item.Duration);
                    }
                    // OutputToImage fills list, one entry per slide. The key finds the slide's
                    // image file, and the value becomes that image's Duration.
                    PowerpointTranscoder.OutputToImage(item.Filename, System.IO.Path.Combine(ManagerService.Settings.TempDir,
                        "ppt", ppt_name), list);

                    // d numbers only the kept slides from 1. For example, values 5, -1, 5 give
                    // items numbered 1 and 2.
                    int d = 1;
                    foreach (KeyValuePair<int, int> page in list)
                    {
                        // Filter sub-slides of animation pptx
                        if (page.Value == -1)
                        {
                            continue;
                        }

                        MediaItem new_item = new MediaItem(page.Value.ToString(), d++, ManagerService.Settings.TempDir + "\\ppt\\" + ppt_name + "\\" + PowerpointTranscoder.GetSlideImageFilename(item.Filename, page.Key));
                        newMediaPreviewList.Add(new_item);
                    }
                }
                else
                {
                    newMediaPreviewList.Add(item);
                }
            }
            // Copying, rather than replacing the reference, keeps the same public list object for
            // code that holds it.
            MediaPreviewList.Clear();
            foreach (MediaItem item in newMediaPreviewList)
            {
                MediaPreviewList.Add(item);
            }
        }

        private void PreviewNext()
        {
            try
            {
                // An empty list throws here, and the catch below ends the preview.
                MediaItem item = MediaPreviewList[SelectedMediaPreview];

                MediaTimeline mmTimeline = new MediaTimeline(new Uri(item.Filename));
                // A numeric Duration is in seconds. Images with "Default" get 7 seconds below;
                // other media with "Default" keep their natural length.
                if (item.Duration != "Default")
                {
                    mmTimeline.Duration = new Duration(new TimeSpan(0, 0, Convert.ToInt32(item.Duration)));
                }
                // If this item is an image, set duration to 7 seconds.
                string ext = System.IO.Path.GetExtension(item.Filename).ToLower();
                if (ext == ".jpg" ||
                    ext == ".png" ||
                    ext == ".jpeg")
                {
                    if (item.Duration == "Default")
                        mmTimeline.Duration = new Duration(new TimeSpan(0, 0, 7));
                    else
                        mmTimeline.Duration = new Duration(new TimeSpan(0, 0, Convert.ToInt32(item.Duration)));
                }
                MediaClock c = mmTimeline.CreateClock();
                if (MediaPreviewList.Count > 0)
                {
                    c.Completed += new EventHandler(mc_Completed);
                }
                txtPreview.Text = new FileInfo(item.Filename).Name;
                txtPreview.ToolTip = item.Filename;
                ME_Player.Clock = c;
                ME_Player.Clock.Controller.Begin();
                // For example, with 3 items, index 2 plays and the index then becomes (2+1)%3 = 0,
                // so the loop restarts.
                SelectedMediaPreview = (SelectedMediaPreview + 1) % MediaPreviewList.Count;
                        
            }
            catch (global::System.Exception ex)
            {
                ZennoLix.Panda.Controls.MessageBox.Show(ex.Message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                EndPreview();
            }
        }

        /// <summary>
        /// Order matters: controls go back to the help text, the list is emptied so pending
        /// handlers stop advancing, then the clock is detached.
        /// </summary>
        public void EndPreview()
        {
            ShowPreviewControls(PreviewStatus.Stopped);
            MediaPreviewList.Clear();
            BlackPreview();
        }

        private void mc_Completed(object sender, EventArgs e)
        {
            if (MediaPreviewList.Count >= 1)
            {
                PreviewNext();
            }
        }

        private void btnPreviewPause_Click(object sender, RoutedEventArgs e)
        {
            if (!IsPreviewPause)
            {
                ME_Player.Clock.Controller.Pause();
                IsPreviewPause = true;
                pause_looping.Source = ImageResource.Play;
            }
            else
            {
                ME_Player.Clock.Controller.Resume();
                IsPreviewPause = false;
                pause_looping.Source = ImageResource.Pause;
            }
        }

        private void media_preview_MediaOpened(object sender, RoutedEventArgs e)
        {
            ShowPreviewControls(PreviewStatus.Playing);
        }

        private void media_preview_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            ShowPreviewControls(PreviewStatus.Failed);
            // With a single item, a failure shows black instead of retrying the same file. A timer
            // waits one second before the next item without blocking this thread.
            if (MediaPreviewList.Count > 1)
            {
                // The timer advances only if the player still holds the failed clock, so a stop or
                // a new preview during that second is not overridden.
                MediaClock failedClock = ME_Player.Clock;
                DispatcherTimer retryTimer = new DispatcherTimer();
                retryTimer.Interval = TimeSpan.FromSeconds(1);
                retryTimer.Tick += (s, args) =>
                {
                    retryTimer.Stop();
                    if (MediaPreviewList.Count > 1 && ME_Player.Clock == failedClock)
                    {
                        PreviewNext();
                    }
                };
                retryTimer.Start();
            }
            else
            {
                BlackPreview();
            }
        }

        private void media_preview_MediaEnded(object sender, RoutedEventArgs e)
        {
            // The clock's Completed event advances clock-driven playback.
            if (ME_Player.Clock != null && MediaPreviewList.Count >= 1)
            {
                return;
            }
            if (MediaPreviewList.Count >= 1)
            {
                PreviewNext();
            }
            else
            {
                EndPreview();
            }
        }

        private void btnPreviewStop_Click(object sender, RoutedEventArgs e)
        {
            EndPreview();
        }

        public enum PreviewStatus
        {
            Preparing, Failed, Playing, Stopped
        }

        public void ShowPreviewControls(PreviewStatus status)
        {
            // The buttons default to Hidden, so they keep their layout space; the failure text and
            // loading image default to Collapsed.
            Visibility _button = Visibility.Hidden;
            Visibility _Fail = Visibility.Collapsed;
            Visibility _loading = Visibility.Collapsed;

            switch (status)
            {
                case PreviewStatus.Preparing:
                    _loading = Visibility.Visible;
                    break;
                case PreviewStatus.Playing:
                    _loading = Visibility.Hidden;
                    _button = Visibility.Visible;
                    break;
                case PreviewStatus.Failed:
                    _Fail = Visibility.Visible;
                    break;
                case PreviewStatus.Stopped:
                default:
                    // Stopped, and any unknown status, shows the help text from application
                    // resources and drops the file-path tooltip.
                    txtPreview.Text = Application.Current.FindResource("Header.PreviewHelp") as string;
                    txtPreview.ToolTip = null;
                    break;
            }

            img_ContentLoading.Visibility = _loading;
            tb_FailedMsg.Visibility = _Fail;

            // Default=hidden (only visible if video is playing)
            btnPreviewStop.Visibility = _button;
            btnPreviewPause.Visibility = _button;
        }

        public void BlackPreview()
        {
            // Stopping and removing the clock before clearing it leaves the element blank. The
            // collection below then runs after the clock is released.
            if (ME_Player.Clock != null)
            {
                ME_Player.Clock.Controller.Stop();
                ME_Player.Clock.Controller.Remove();

                //把Preview那個黑畫面產生once
                Thread.Sleep(1);
                ME_Player.Clock = null;
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public void Preview()
        {
            // Shows the loading state until MediaOpened switches the controls to Playing, and
            // resets the pause icon.
            ShowPreviewControls(PreviewStatus.Preparing);
            pause_looping.Source = ImageResource.Pause;
            if (MediaPreviewList.Count >= 1)
            {
                PreviewNext();
            }
            else
            {
                EndPreview();
            }
        }

        private void media_preview_panel_DragOver(object sender, DragEventArgs e)
        {
            // Resolves the drag source the same way as the drop. Only when the filter returns null
            // does it call DoDragDrop with no data and the None effect.
            List<MediaItem> filenames = new List<MediaItem>();
            MediaItem filename = e.Data.GetData(typeof(MediaItem)) as MediaItem;
            string[] strFileName = (string[])e.Data.GetData(DataFormats.FileDrop);
            DeviceType mModelType = SelectedModel;
            if (filename != null)
            {
                filenames.Add(filename);
            }
            if (filenames.Count == 0)
            {
                filenames = CommonAPI.GetFilenamefromBrowser(strFileName, ProfileAdapter.GetScheduleProfile(mModelType).GetMediaFilter().Filter);
            }
            if (filenames == null)
            {
                DragDrop.DoDragDrop(ME_Player, null, DragDropEffects.None);
            }
        }
    }
}
