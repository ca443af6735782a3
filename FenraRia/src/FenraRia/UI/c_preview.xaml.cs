/*
 * Plays media dropped onto the panel as a looping preview. A drop fills MediaPreviewList.
 * StartPreview then rebuilds that list on a worker thread and waits for it, expanding PowerPoint
 * files into one image per slide and leaving out images that are too large or unreadable, before
 * Preview starts playback. PreviewNext gives the item at SelectedMediaPreview a new MediaClock and
 * advances the index with wraparound, and each clock's Completed event calls it again, so the
 * queue loops until EndPreview clears it. MediaFailed skips ahead after a one-second timer, and
 * BlackPreview detaches the clock and hides the player and its buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using System.Threading;
using System.Xml.Serialization;
using System.IO;

using FenraRia;
using ZennoLix.Panda.Translator;

namespace FenraRia.UI
{
    /// <summary>
    /// Interaction logic for c_preview.xaml
    /// </summary>
    public partial class C_Preview : UserControl
    {
        /// <summary>
        /// Play queue read by PreviewNext. Drop refills it, PreparePreviewList replaces its
        /// contents with only the items that can be shown, and EndPreview empties it, which stops
        /// the loop.
        /// </summary>
        public List<MediaItem> MediaPreviewList = new List<MediaItem>();
        /// <summary>
        /// Index of the item PreviewNext will play next, not the one on screen; it stays -1 until
        /// StartPreview sets it to 0.
        /// </summary>
        public int SelectedMediaPreview = -1;
        /// <summary>
        /// Tracks the pause button's state so that one button toggles between Pause and Resume on
        /// the current clock.
        /// </summary>
        public bool IsPreviewPause;

        /// <summary>
        /// Scratch list that PreparePreviewList builds on its worker thread and then copies back
        /// into MediaPreviewList; it is cleared at the start of each pass.
        /// </summary>
        public List<MediaItem> newMediaPreviewList = new List<MediaItem>();

        public C_Preview()
        {
            InitializeComponent();

            this.preview_note.Text = "Preview (for title confirmation only)";
            this.txtPreview.Text = "Drag and drop files to preview in window";
            this.PreviewFail.Text = "Media preview is disabled";

            // The pause icon is shown first because Preview starts playing at once; the click
            // handler swaps in the play icon while playback is paused.
            this.pause_looping.Source = new BitmapImage(new Uri(@"/MgrExp;component/AppData/images/player_pause.png", UriKind.Relative));
            this.stop_looping.Source = new BitmapImage(new Uri(@"/MgrExp;component/AppData/images/player_stop.png", UriKind.Relative));
            this.preview_loading.Source = new BitmapImage(new Uri(@"/MgrExp;component/AppData/images/loading.gif", UriKind.Relative));
        }

        private void media_preview_Drop(object sender, DragEventArgs e)
        {
            try
            {
                List<MediaItem> medias = new List<MediaItem>();

                // An item dragged from within the application takes precedence; only when there is
                // none are file names read from the drop data, filtered by
                // CommonInfo.MEDIA_FILTER.
                MediaItem data = e.Data.GetData(typeof(MediaItem)) as MediaItem;
                if (data != null)
                {
					medias.Add(data);
                }

                if (medias.Count == 0)
                {
                    medias = CommonAPI.GetFilenamefromBrowser(e, CommonInfo.MEDIA_FILTER);
                }

                // Each dropped file replaces the previous queue as a new item with Duration
                // "Default" and sequence 1, whatever duration a dragged MediaItem carried. Any
                // exception, including a null file list reaching the loop after this Clear, is
                // swallowed, so such a drop starts nothing.
                MediaPreviewList.Clear();
                foreach (MediaItem media in medias)
                {
                    MediaPreviewList.Add(new MediaItem("Default", 1, media.Filename));
                }

                StartPreview();
            }
            catch
            {
            }

        }

        public void StartPreview()
        {
            AM_Message am_msg = new AM_Message("Prepare preview media, please wait...");
            am_msg.Owner = CommonInfo.AM;
            am_msg.Show();

            // Playback starts from the first item of the rebuilt list.
            SelectedMediaPreview = 0;
            Thread previewThread = new Thread(PreparePreviewList);
            previewThread.Priority = ThreadPriority.Lowest;
            previewThread.Start();
            // Join blocks the caller until the list is rebuilt, so Preview below never reads
            // MediaPreviewList while the worker is still writing to it.
            previewThread.Join();
            previewThread.Abort();
            previewThread = null;

            am_msg.Close();
            Preview();
        }

        private void PreparePreviewList()
        {
            newMediaPreviewList.Clear();
            // Limits the PowerPoint-missing warning to one message box per pass, while every .ppt
            // or .pptx file is still skipped.
            bool showMsg = false;

            foreach (MediaItem item in MediaPreviewList)
            {
                if (Path.GetExtension(item.Filename).ToLower() == ".ppt" || Path.GetExtension(item.Filename).ToLower() == ".pptx")
                {
                    if (PowerpointTranscoder.IsPowerpointInstalled == false)
                    {
                        if (showMsg == false)
                        {
                            MessageBox.Show("Cannot render slide content", "Warning", MessageBoxButton.OK);
                            showMsg = true;
                        }
                        continue;
                    }

                    // The slide folder is named after the file name up to its first dot, so
                    // "a.b.pptx" and "a.pptx" both use the folder "a".
                    string name = Path.GetFileName(item.Filename).Split('.')[0];
                    Dictionary<int, int> intervalSeconds = new Dictionary<int, int>();

                    // DefaultSlideDurationInSecond is static on PowerpointTranscoder, so it is set
                    // again before each file: 7 seconds for "Default", otherwise the item's
                    // Duration parsed as an integer.
                    if (item.Duration == "Default")
                    {
                        PowerpointTranscoder.DefaultSlideDurationInSecond = 7;
                    }
                    else
                    {
                        PowerpointTranscoder.DefaultSlideDurationInSecond = Convert.ToInt32(item.Duration);
                    }

                    // A failure while converting one presentation shows an error and skips only
                    // that file; the rest of the queue is still processed.
                    try
                    {
                        PowerpointTranscoder.OutputToImage(item.Filename, Global.Settings.DataDir + @"\Tmp\ppt\" + name, intervalSeconds);
                    }
                    catch
                    {
                        MessageBox.Show("Cannot initialize PowerPoint\r\n" + item.Filename, "Error", MessageBoxButton.OK);
                        continue;
                    }


                    // Each dictionary entry is read as slide number to seconds. Entries of -1 are
                    // left out, and the rest become image items whose Duration is those seconds
                    // and whose sequence numbers count only the kept slides. For example, {1:5,
                    // 2:-1, 3:5} yields items for slides 1 and 3, numbered 1 and 2.
                    int seqNo = 1;
                    foreach (KeyValuePair<int, int> kvp in intervalSeconds)
                    {
                        if (kvp.Value != -1)
                        {
                            MediaItem newItem = new MediaItem(
                                kvp.Value.ToString(),
                                seqNo++,
                                Global.Settings.DataDir + @"\Tmp\ppt\" + name + @"\" + PowerpointTranscoder.GetSlideImageFilename(item.Filename, kvp.Key));
                            newMediaPreviewList.Add(newItem);
                        }
                    }
                }
                else
                {
                    string ext = Path.GetExtension(item.Filename).ToLower();
                    if(ext == ".jpg" || ext == ".png" || ext == ".jpeg")
                    {
                        try
                        {
                            // The image is loaded only to read its pixel size. One within 3032 by
                            // 2008 pixels is kept; a larger or unreadable one is left out with a
                            // warning.
                            BitmapImage bi = new BitmapImage(new Uri(item.Filename));
                            if (bi.PixelWidth <= 3032 && bi.PixelHeight <= 2008)
                            {
                                newMediaPreviewList.Add(item);
                            }
                            else
                            {
                                MessageBox.Show("Preview does not support images larger than 1920x1080\r\n" + item.Filename, "Warning", MessageBoxButton.OK);
                            }
                        }
                        catch
                        {
                            MessageBox.Show("Cannot read the image header.\r\n" + item.Filename, "Warning", MessageBoxButton.OK);
                        }
                    }
                    else
                    {
                        // Files with any other extension are queued unchecked; if one cannot play,
                        // MediaFailed deals with it during playback.
                        newMediaPreviewList.Add(item);
                    }
                }
            }

            // Copying back keeps the same list object, which now holds only the items that passed
            // the checks above, in their original order, with slides expanded in place.
            MediaPreviewList.Clear();
            foreach (MediaItem item in newMediaPreviewList)
            {
                MediaPreviewList.Add(item);
            }
        }

        /// <summary>
        /// Plays the item at SelectedMediaPreview through a new MediaClock and moves the index on.
        /// It is entered again from the clock's Completed event, from MediaEnded and from the
        /// MediaFailed retry.
        /// </summary>
        void PreviewNext()
        {
            try
            {
                MediaTimeline timeline = new MediaTimeline(new Uri(MediaPreviewList[SelectedMediaPreview].Filename));
                // A numeric Duration fixes the play length in seconds, so "12" gives 12 seconds,
                // while a non-numeric one throws into the catch, which ends the preview. For jpg,
                // jpeg and png files a "Default" duration becomes 7 seconds; other files with
                // "Default" keep the timeline's own length.
                if (MediaPreviewList[SelectedMediaPreview].Duration != "Default")
                {
                    timeline.Duration = new Duration(new TimeSpan(0, 0, Convert.ToInt32(MediaPreviewList[SelectedMediaPreview].Duration)));
                }

                string ext = Path.GetExtension(MediaPreviewList[SelectedMediaPreview].Filename).ToLower();
                if (ext == ".jpg" || ext == ".png" || ext == ".jpeg")
                {
                    if (MediaPreviewList[SelectedMediaPreview].Duration == "Default")
                    {
                        timeline.Duration = new Duration(new TimeSpan(0, 0, 7));
                    }
                    else
                    {
                        timeline.Duration = new Duration(new TimeSpan(0, 0, Convert.ToInt32(MediaPreviewList[SelectedMediaPreview].Duration)));
                    }
                }

                MediaClock mc = timeline.CreateClock();
                if (MediaPreviewList.Count > 0)
                {
                    // Completed is what loops the queue: when this clock finishes, mc_Completed
                    // starts the next item.
                    mc.Completed += new EventHandler(mc_Completed);
                }

                media_preview.Clock = mc;
                // The loading image stays visible until MediaOpened or MediaFailed hides it.
                media_preview.Clock.Controller.Begin();
                preview_loading.Visibility = Visibility.Visible;

                // The index wraps around, so with 3 items index 2 becomes 0 and the list loops
                // without end. An empty list never gets here, because indexing it above throws
                // into the catch.
                SelectedMediaPreview = (SelectedMediaPreview + 1) % MediaPreviewList.Count;
            }
            catch (Exception ex)
            {
                // Any failure while building or starting the clock stops the whole preview, not
                // just this item.
                MessageBox.Show(ex.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.EndPreview();
            }
        }

        public void EndPreview()
        {
            // Clearing the queue first means pending Completed events, MediaEnded and the
            // MediaFailed retry find nothing to play, since each of them checks the count.
            MediaPreviewList.Clear();
            BlackPreview();
        }

        void mc_Completed(object sender, EventArgs e)
        {
            // An empty queue ends the loop here.
            if (MediaPreviewList.Count >= 1)
            {
                PreviewNext();
            }
        }

        private void btnPreviewPause_Click(object sender, RoutedEventArgs e)
        {
            if (IsPreviewPause == false)
            {
                // Pause and Resume act on the current clock's controller, and the icon shows what
                // the next click will do.
                media_preview.Clock.Controller.Pause();
                IsPreviewPause = true;
                pause_looping.Source = new BitmapImage(new Uri(@"/MgrExp;component/AppData/images/player_play.png", UriKind.Relative));
            }
            else
            {
                media_preview.Clock.Controller.Resume();
                IsPreviewPause = false;
                pause_looping.Source = new BitmapImage(new Uri(@"/MgrExp;component/AppData/images/player_pause.png", UriKind.Relative));
            }
        }

        private void media_preview_MediaOpened(object sender, RoutedEventArgs e)
        {
            // Undoes the loading image set in PreviewNext and any failure text that MediaFailed
            // left for an earlier item.
            this.media_preview.Visibility = Visibility.Visible;
            this.preview_loading.Visibility = Visibility.Hidden;
            this.PreviewFail.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// With more than one item, this waits one second, without blocking the UI thread, and then
        /// plays the item already queued as next. A single item leaves a black panel, but its list is kept.
        /// </summary>
        private void media_preview_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            this.preview_loading.Visibility = Visibility.Hidden;
            this.PreviewFail.Visibility = Visibility.Visible;

            if (MediaPreviewList.Count > 1)
            {
                // The failed clock is captured so that the retry goes ahead only if nothing
                // replaced it during the second. A stop or a new preview changes
                // media_preview.Clock and cancels the skip.
                MediaClock failedClock = media_preview.Clock;
                DispatcherTimer retryTimer = new DispatcherTimer();
                retryTimer.Interval = TimeSpan.FromSeconds(1);
                retryTimer.Tick += (s, args) =>
                {
                    // Stopping the timer first makes it fire only once.
                    retryTimer.Stop();
                    if (MediaPreviewList.Count > 1 && media_preview.Clock == failedClock)
                    {
                        // SelectedMediaPreview already points past the failed item, so this plays
                        // the one after it.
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
            if (media_preview.Clock != null && MediaPreviewList.Count >= 1)
            {
                return;
            }
            // Without a clock, the ended media is advanced by hand; if the queue is empty, the
            // preview ends instead.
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

        public void ShowPreviewControls(bool bShow)
        {
            // The defaults describe the idle state, with the buttons hidden and the drop hint
            // shown; passing true swaps the two.
            Visibility show = Visibility.Hidden;
            Visibility hide = Visibility.Visible;

            if (bShow == true)
            {
                show = Visibility.Visible;
                hide = Visibility.Hidden;
            }

            this.btnPreviewStop.Visibility = show;
            this.btnPreviewPause.Visibility = show;
            this.txtPreview.Visibility = hide;
        }

        public void BlackPreview()
        {
            // Only an attached clock is stopped and removed. With Clock set to null afterwards, a
            // later MediaEnded or MediaFailed retry finds no clock to match.
            if (media_preview.Clock != null)
            {
                media_preview.Clock.Controller.Stop();
                media_preview.Clock.Controller.Remove();
                Thread.Sleep(1);
                media_preview.Clock = null;
            }

            media_preview.Visibility = Visibility.Hidden;
            ShowPreviewControls(false);

            GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }

        public void Preview()
        {
            ShowPreviewControls(true);

            pause_looping.Source = new BitmapImage(new Uri(@"/MgrExp;component/AppData/images/player_pause.png", UriKind.Relative));

            // An empty queue, for example when every dropped file was filtered out, ends the
            // preview and hides the controls again.
            if (MediaPreviewList.Count >= 1)
            {
                PreviewNext();
            }
            else
            {
                EndPreview();
            }
        }


        /// <summary>
        /// Sources are read in the same order as in Drop. Only a null file result rejects the
        /// drag.
        /// </summary>
        private void media_preview_panel_DragOver(object sender, DragEventArgs e)
        {
            List<MediaItem> items = new List<MediaItem>();

            MediaItem item = e.Data.GetData(typeof(MediaItem)) as MediaItem;

            if (item != null)
            {
                items.Add(item);
            }

            if (items.Count == 0)
            {
                // A non-null but empty list leaves Effects unchanged, so such a drag is not
                // rejected here; Drop then runs a preview with an empty queue, which ends at once.
                items = CommonAPI.GetFilenamefromBrowser(e, CommonInfo.MEDIA_FILTER);
            }

            if (items == null)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
    }
}
