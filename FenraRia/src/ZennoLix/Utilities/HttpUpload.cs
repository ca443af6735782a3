/*
 * Uploads one local file to an HTTP address with POST or PUT on a background thread, then records
 * the server's status code. UploadAsync checks its inputs, builds the request and starts
 * _upload_async, which streams the file in chunks through _stream_beginwrite. Each chunk is
 * written asynchronously and waited on by polling two volatile flags, one set by the write
 * callback and one by a timer, so a stalled write ends in a timeout exception. Callers poll IsBusy
 * and then read ResponseStatusCode.
 */
using System;
using System.Net;
using System.Threading;
using System.Timers;

namespace ZennoLix.Utilities
{
    public class HttpUpload
    {
        #region Definitions and Constant Variables
        /// <summary>
        /// Per-chunk write timeout in milliseconds; it serves both as the request ReadWriteTimeout
        /// and as the interval of the timer in _stream_beginwrite.
        /// </summary>
        private const int c_DefaultWritingTimeout = 2000;
        /// <summary>
        /// Chunk size in bytes: a 20,000-byte file is sent as writes of 8192, 8192 and 3616 bytes.
        /// </summary>
        private const int c_DefaultBufferSize = 8192;
        #endregion

        #region Member Variables
        private Thread m_Thread;
        private HttpWebRequest m_HttpRequest;
        private System.IO.FileInfo m_File;
        private CookieContainer m_CookieContainer;
        #endregion
        #region Extend Member Variables
        private int m_WritingTimeout = c_DefaultWritingTimeout;
        private int m_BufferSize = c_DefaultBufferSize;
        #endregion
        #region Private Member Variables
        /// <summary>
        /// Set from the timer thread and the write-callback thread while the upload thread polls
        /// them, which is why both flags are volatile.
        /// </summary>
        private volatile bool m_flgWritingTimeout;
        private volatile bool m_flgWritingCompleted;
        /// <summary>
        /// Stays BadRequest until an upload finishes, and every failure during the upload also
        /// stores BadRequest, so this value alone does not separate a failed transfer from a real
        /// 400 reply.
        /// </summary>
        private HttpStatusCode m_ResponseStatusCode = HttpStatusCode.BadRequest;
        private string m_Method = String.Empty;
        private string m_TargetPath = String.Empty;
        #endregion

        #region Public Properties
        /// \biref Get or Set Cookie container
        /// \param [in] value Cookie container
        /// \return Cookie container
        public CookieContainer CookieContainer
        {
            get
            {
                return m_CookieContainer;
            }
            set
            {
                m_CookieContainer = value;
            }
        }

        /// \biref Get or Set writing Timeout value
        /// \param value Timeout value(millisecond)
        /// \return Timeout value(millisecond)
        public int WritingTimeount
        {
            get
            {
                return m_WritingTimeout;
            }
            set
            {
                m_WritingTimeout = value;
            }
        }

        /// \biref Get Busy flag
        /// \return Busy flag
        public bool IsBusy
        {
            get
            {
                // True only while the worker started by UploadAsync is running; false before any
                // upload and after it ends.
                return m_Thread != null && m_Thread.IsAlive;
            }
        }

        /// \biref Get response status code
        /// \return Status code
        public HttpStatusCode ResponseStatusCode
        {
            get
            {
                return m_ResponseStatusCode;
            }
        }

        #endregion

        #region Public Methods
        /// \brief upload resource to server addres sasynchronously
        /// \param[in] address uri address
        /// \param[in] targetPath local file path
        /// \param[in] file upload file
        /// \param[in] method upload method
        /// \return NONE
        private void UploadAsync(Uri address, string targetPath, System.IO.FileInfo file, string method)
        {
            // Invalid input makes the call return silently. Only address is null-checked; a null
            // file or method throws. Once m_Thread has been set, later calls on the same instance
            // return at the third check, since m_Thread is never reset.
            if (address == null) {
                return;
            }
            if (file.Exists == false) {
                return;
            }
            if (m_Thread != null) {
                return;
            }
            // The method name is compared case-insensitively, so "post" passes and is sent as
            // "POST".
            if (method.ToUpper() != "POST" && method.ToUpper() != "PUT") {
                return;
            }

            //Create HTTP request
            m_HttpRequest = (HttpWebRequest)HttpWebRequest.Create(address);
            m_HttpRequest.Proxy = null;
            m_HttpRequest.CookieContainer = m_CookieContainer;
            // 24 hours (1000 × 60 × 60 × 24 = 86,400,000 ms) for the whole request; stalls are
            // limited per write by ReadWriteTimeout and the chunk timer instead.
            m_HttpRequest.Timeout = 1000 * 60 * 60 * 24;
            m_HttpRequest.ReadWriteTimeout = m_WritingTimeout;
            // With buffering off, ContentLength must be known before the request stream is opened;
            // _upload_async sets it from the file length.
            m_HttpRequest.AllowWriteStreamBuffering = false;
            m_HttpRequest.KeepAlive = false;
            m_HttpRequest.ProtocolVersion = HttpVersion.Version10;
            m_HttpRequest.ContentType = String.Empty;
            
            m_TargetPath = targetPath;
            m_File = file;
            m_Method = method;
            m_Thread = new Thread(_upload_async);
            // The spin loop below returns only once the worker has left the Unstarted state, so
            // IsBusy reports true as soon as this method returns.
            m_Thread.Start();
            // Waits until the worker has started.
            while (m_Thread.ThreadState == ThreadState.Unstarted) { }
        }

        /// \brief upload resource to server addres sasynchronously
        /// \return NONE
        private void _upload_async()
        {
            // Any exception, including the chunk timeout thrown by _stream_beginwrite, lands in
            // the catch and is stored as BadRequest; the finally block closes the response and
            // aborts the request on every path.
            HttpWebResponse response = null;
            HttpStatusCode state = HttpStatusCode.BadRequest;

            byte[] buffer = new byte[m_BufferSize];
            int total = 0;
            try {
                m_HttpRequest.Method = m_Method.ToUpper();
                m_HttpRequest.ContentLength = m_File.Length;
                using (System.IO.FileStream fs = m_File.OpenRead()) {
                    using (System.IO.Stream stream = m_HttpRequest.GetRequestStream()) {
                        fs.Position = 0;
                        while ((total = fs.Read(buffer, 0, buffer.Length)) > 0) {
                            _stream_beginwrite(stream, buffer, 0, total);
                        }
                        stream.Flush();
                    }
                }
                response = (HttpWebResponse)m_HttpRequest.GetResponse();
                state = response.StatusCode;
            }
            catch {
                state = HttpStatusCode.BadRequest;
            }
            finally {
                if (response != null) {
                    response.Close();
                    response = null;
                }
                if (m_HttpRequest != null) {
                    m_HttpRequest.Abort();
                    m_HttpRequest = null;
                }
            }

            m_ResponseStatusCode = state;
        }
        /// \brief Set flg True while time out
        private void _stream_write_ontimer_event(object source, System.Timers.ElapsedEventArgs e)
        {
            m_flgWritingTimeout = true;
        }
        private void _stream_write_completed_callback(IAsyncResult ar)
        {
            // If EndWrite throws, the completed flag stays false, so the waiting loop in
            // _stream_beginwrite keeps running until the timer fires and the failure surfaces as a
            // timeout.
            try {
                ((System.IO.Stream)ar.AsyncState).EndWrite(ar);
                m_flgWritingCompleted = true;
            }
            catch {
                m_flgWritingCompleted = false;
            }
        }
        private void _stream_beginwrite(System.IO.Stream stream, byte[] buffer, int offset, int count)
        {
            // Both flags are reset for each chunk because the same fields serve every write.
            m_flgWritingCompleted = false;
            m_flgWritingTimeout = false;
            IAsyncResult iar = stream.BeginWrite(buffer, offset, count, _stream_write_completed_callback, stream);
            //Set Timer
            using (System.Timers.Timer timer = new System.Timers.Timer(m_WritingTimeout)) {
                timer.Elapsed += new System.Timers.ElapsedEventHandler(_stream_write_ontimer_event);
                timer.Start();
                //
                do {
                    // Polls the wait handle in 1 ms slices and exits on whichever flag is set
                    // first; with the default 2000 ms, a write still pending after about two
                    // seconds leads to the WebException below.
                    iar.AsyncWaitHandle.WaitOne(1);
                } while (m_flgWritingTimeout == false && m_flgWritingCompleted == false);
                timer.Stop();
            }

            // A write that completes at the same moment the timer fires counts as success, since
            // completion takes priority over timeout.
            if (m_flgWritingTimeout == true && m_flgWritingCompleted == false) {
                throw new WebException("Custom beginwrite timeout", WebExceptionStatus.Timeout);
            }
        }
        #endregion
    }
}
