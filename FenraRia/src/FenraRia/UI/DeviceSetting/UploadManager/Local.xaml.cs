/*
 * Copies a set of local files to destination paths on a worker thread and shows the progress in a
 * WPF control owned by an upload Manager. The constructor takes the source-to-destination map and
 * prepares the thread. Start asks once before overwriting and then runs Cpoy, which copies each
 * pair and posts messages and a percentage back through the dispatcher. When progress reaches 100
 * the control reports itself complete to the Manager, and the Abort button reports it aborted.
 * SetBelong must be called before Start, because the prompt and both reports use the Manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Threading;

namespace FenraRia.UI.DeviceSetting.UploadManager
{
    /// <summary>
    /// Local.xaml 的互動邏輯
    /// </summary>
    public partial class Local : UserControl, IUpload
    {
        //Dictionary<Key,Value>
        Dictionary<string, string> copyList = new Dictionary<string, string>();

        /// <summary>
        /// The worker thread. A Thread can be started only once, so Btn_Retry_Click builds a new
        /// one rather than restarting this one.
        /// </summary>
        Thread T_Copy;
        
        Manager mgr;

        string message = "";
        public string MESSAGE
        {
            set
            {
                message = value;
            }
            get
            {
                return message;
            }
        }

        public Local(Dictionary<string, string> list,string uploadDescription)
        {
            MESSAGE = uploadDescription;
            InitializeComponent();

            Btn_Cancel.Content = "Abort";
            Btn_Retry.Content = "Retry";

            // Keys are source paths and values are destination paths; the caller's dictionary
            // itself is kept and read later on the worker thread.
            copyList = list;
            
            // The thread is created here but not started; Start runs it only after the overwrite
            // check passes. The replacement built by Btn_Retry_Click keeps the default priority.
            T_Copy = new Thread(new ThreadStart(Cpoy));
            T_Copy.Priority = ThreadPriority.Highest;
        }

        #region IUpload 成員

        public void SetBelong(Manager mgr)
        {
            BelongTo = mgr;
        }

        public Manager BelongTo
        {
            set { mgr = value; }
            get { return mgr; }
        }

        public Boolean Start()
        {
            Boolean overWrite = false;
            // Every destination is checked first, so one prompt covers all the files that would be
            // replaced.
            foreach (KeyValuePair<string, string> pair in copyList)
            {
                if (File.Exists(pair.Value))
                    overWrite = true;
            }
            if (overWrite)
            {
                MessageBoxResult result = MessageBox.Show(mgr, "Existing files will be overwritten\r\nContinue and overwrite?", "Warning", MessageBoxButton.OKCancel);
                
                
                // On Cancel nothing is copied and the thread stays unstarted, so Start can be
                // called again.
                if (result == MessageBoxResult.Cancel)
                    return false;
            }

            T_Copy.Start();
            return true;
        }

        /// <summary>
        /// This runs on T_Copy, so it touches no control directly and goes through StatusIcon,
        /// UpdateProgress and UpdateMessage, which post to the UI thread. An empty map copies
        /// nothing and reports no progress.
        /// </summary>
        public void Cpoy()
        {
            int index=0;
            StatusIcon(Status.upload);
            foreach (KeyValuePair<string,string> pair in copyList)
            {
                FileInfo src = new FileInfo(pair.Key);
                FileInfo dst = new FileInfo(pair.Value);

                try
                {
                    // Missing destination folders are created first, because File.Copy does not
                    // create them; overwrite is true because the user has already agreed to
                    // replace files.
                    if(!dst.Directory.Exists)
                        dst.Directory.Create();

                    File.Copy(src.FullName, dst.FullName,true);
                    
                    // Only a successful copy advances index, so with 3 files the bar goes 33, 66,
                    // 100 and completion is reported only when every pair copied. A failed pair
                    // adds a message and leaves the bar where it was.
                    index++;
                    UpdateProgress(index * 100 / copyList.Count);
                    
                    UpdateMessage(dst.Name + "......Success");
                }
                catch
                {
                    UpdateMessage(dst.Name + "......Copy failed, please check if the directory or file is read only.");
                }
            }
            
        }

        public enum Status
        {
            upload
        }

        private delegate void StatusIconCallback(Status s);
        public void StatusIcon(Status s)
        {
            switch (s)
            {
                case Status.upload:
                    // Called from the worker thread, the method re-posts itself to the UI thread
                    // with the same status; the icon is set only there.
                    if (!statusIcon.Dispatcher.CheckAccess())
                    {
                        statusIcon.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new StatusIconCallback(this.StatusIcon), s);
                    }
                    else
                    {
                        statusIcon.Source = new BitmapImage(new Uri(CommonInfo.iconUpload, UriKind.Relative));
                    }
                    break;
                default:
                    break;
            }
        }

        public void Retry()
        {
        }

        public void Cancel()
        {
            T_Copy.Abort();
        }

        #endregion

        #region UpdateControl

        private delegate void ProgressCallback(int progress);
        public void UpdateProgress(int progress)
        {
            // Off the UI thread the call is re-posted and returns at once, so the checks below run
            // exactly once, on the UI thread.
            if (!m_progress.Dispatcher.CheckAccess())
            {
                m_progress.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ProgressCallback(this.UpdateProgress), progress);
                return;
            }
            else
            {
                m_progress.Value = progress;
            }

            if (progress == 100)
            {
                // Report2Complete is queued on the dispatcher rather than called inline, so it
                // runs after this update has finished.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(delegate()
                    {
                        BelongTo.Report2Complete(this);
                    }));
            }

            // Cpoy never sends -1; a caller passing it re-enables both buttons.
            if (progress == -1)
            {
                Btn_Cancel.IsEnabled = true;
                Btn_Retry.IsEnabled = true;
            }
        }

        private delegate void MessageCallback(string msg);
        public void UpdateMessage(string msg)
        {
            if (!m_message.Dispatcher.CheckAccess())
            {
                m_message.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new MessageCallback(this.UpdateMessage), msg);
            }
            else
            {
                // When a scroll viewer is found, the list is scrolled so the newest message stays
                // visible.
                ScrollViewer sv = CommonAPI.FindScroll(m_message);
                m_message.Items.Add(msg);
                if (sv != null)
                    sv.ScrollToEnd();
            }
        }

        #endregion

        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // This only reports to the Manager and does not touch T_Copy, which Cancel aborts.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate() { BelongTo.Report2Aborted(this); });
        }

        private void Btn_Retry_Click(object sender, RoutedEventArgs e)
        {
            // Join waits for the aborted thread to end before a new one starts, so two copies
            // never run over the same files at once. The new run starts again from the first pair.
            T_Copy.Abort();
            T_Copy.Join();
            T_Copy = new Thread(new ThreadStart(Cpoy));
            T_Copy.Start();
        }
    }
}
