/*
 * Sends single HTTP requests through HttpWebRequest using HTTP/1.0, no proxy and no keep-alive,
 * and uploads files by multipart POST or PUT. The static Http methods wrap a string or file in a
 * stream and hand it to a fresh HttpClient. HttpClient.Send sets up the request for the method,
 * writes the body in an asynchronous callback while the calling thread waits on an event, then
 * reads the status, the Date header and the body. A watchdog thread aborts the request once the
 * callback has not touched the shared WatchResource for ten seconds. Failures other than timeouts
 * and 401 are retried recursively after three seconds while retries remain; Get and Post let
 * HttpException escape, while the Try and upload methods turn it into BadRequest.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Threading;

namespace ZennoLix.Net
{
    /// <summary>
    /// Asked while a transfer runs; true stops it.
    /// </summary>
    public delegate bool CheckAbortDelegate();

    public class Http
    {
        /// <summary>
        /// Ten seconds in milliseconds, used for four things: the request ReadWriteTimeout, the
        /// request stream WriteTimeout, the watchdog's idle limit and the whole timeout of
        /// UploadByPut.
        /// </summary>
        const int g_BufferWriteTimeout = 10000;

        /// <summary>
        /// Private, so Http is only used through its static methods.
        /// </summary>
        private Http()
        {
        }

        /// <summary>
        /// Sends a GET and fills server_time with the parsed Date header, or DateTime.MinValue when
        /// it is absent or unparsable. Send leaves ContentLength at its HttpWebRequest default of
        /// -1 for GET, so nothing from post_string is written. An HttpException from Send reaches
        /// the caller.
        /// </summary>
        public static HttpStatusCode Get(Uri url, string post_string, int timeout, int retry, ref string response_body, ref DateTime server_time)
        {
            // Send reads this only for multipart uploads, where a single element adds no extra
            // form fields.
            string[] black_hole = new string[] { string.Empty };
            // For GET, Send uses only this stream's length, in its offset check.
            MemoryStream binary_string = new MemoryStream(Encoding.UTF8.GetBytes(post_string));
            return (new HttpClient()).Send(Method.Get, url, binary_string, black_hole, 0, string.Empty, timeout, 0, null, null, retry, ref response_body, ref server_time);
        }

        /// <summary>
        /// Same as the overload above, but the server Date is discarded.
        /// </summary>
        public static HttpStatusCode Get(Uri url, string post_string, int timeout, int retry, ref string response_body)
        {
            string[] black_hole = new string[] { string.Empty };
            DateTime server_time = DateTime.MinValue;
            MemoryStream binary_string = new MemoryStream(Encoding.UTF8.GetBytes(post_string));
            return (new HttpClient()).Send(Method.Get, url, binary_string, black_hole, 0, string.Empty, timeout, 0, null, null, retry, ref response_body, ref server_time);
        }

        /// <summary>
        /// Sends the string as a UTF-8 POST body. Send labels it application/json when it parses as
        /// JSON and form-urlencoded otherwise. Failures escape as HttpException.
        /// </summary>
        public static HttpStatusCode Post(Uri url, string post_string, int timeout, int retry, ref string response_body)
        {
            string[] black_hole = new string[] { string.Empty };
            DateTime server_time = DateTime.MinValue;
            MemoryStream binary_string = new MemoryStream(Encoding.UTF8.GetBytes(post_string));
            return (new HttpClient()).Send(Method.Post, url, binary_string, black_hole, 0, string.Empty, timeout, 0, null, null, retry, ref response_body, ref server_time);
        }

        /// <summary>
        /// Uploads the file as the only field of a multipart POST and discards the response body.
        /// </summary>
        public static bool UploadByMultipart(FileInfo file, Uri url, string targetFileName, long offset, int timeout, CheckAbortDelegate isAborted)
        {
            String response_body = string.Empty;
            return Http.UploadByMultipart(file, url, targetFileName, offset, timeout, ref response_body, isAborted);
        }

        /// <summary>
        /// A single empty element means no extra form fields are sent before the file part.
        /// </summary>
        public static bool UploadByMultipart(FileInfo file, Uri url, string targetFileName, long offset, int timeout, ref string response_body, CheckAbortDelegate isAborted)
        {
            String[] content = new String[] { String.Empty };
            return Http.UploadByMultipart(file, content, url, targetFileName, offset, timeout, ref response_body, isAborted);
        }

        /// <summary>
        /// contentDisposition holds name/value pairs, each sent as a form field before the file
        /// part; a trailing unpaired entry is skipped. The file is sent from offset onward with no
        /// retry. Any HttpException, including the one raised when isAborted stops the upload,
        /// yields false.
        /// </summary>
        public static bool UploadByMultipart(FileInfo file, String[] contentDisposition, Uri url, string targetFileName, long offset, int timeout, ref string response_body, CheckAbortDelegate isAborted)
        {
            using (FileStream upstream = file.OpenRead())
            {
                DateTime server_time = DateTime.MinValue;
                HttpStatusCode code = _try_send(Method.MultipartPost, url, upstream, contentDisposition, offset, targetFileName, timeout, 0, null, isAborted, 0, ref response_body, ref server_time);
                // Only 200 counts as success; any other status, including the BadRequest that
                // _try_send returns for a caught HttpException, gives false.
                return code == HttpStatusCode.OK;
            }
        }

        /// <summary>
        /// PUTs the file from offset with the cookies in the container, throttled when speedLimit
        /// is non-zero. The timeout is fixed at g_BufferWriteTimeout and no retry is made. Returns
        /// true only for 200.
        /// </summary>
        public static bool UploadByPut(FileInfo file, Uri url, CookieContainer cookie, long offset, int speedLimit, CheckAbortDelegate isAborted)
        {
            bool ret;
            using (FileStream upstream = file.OpenRead())
            {
                String[] content = new String[] { String.Empty };
                String response_body = String.Empty;
                DateTime server_time = DateTime.MinValue;
                ret = _try_send(Method.Put, url, upstream, content, offset, String.Empty, g_BufferWriteTimeout, speedLimit, cookie, isAborted, 0, ref response_body, ref server_time) == HttpStatusCode.OK;
            }
            return ret;
        }

        /// <summary>
        /// Like Get, but an HttpException after the last retry becomes BadRequest instead of
        /// propagating.
        /// </summary>
        public static HttpStatusCode TryGet(Uri url, string post_string, int timeout, int retry, ref string response_body)
        {
            DateTime server_time = DateTime.MinValue;
            return Http.TryGet(url, post_string, timeout, retry, ref response_body, ref server_time);
        }

        /// <summary>
        /// This overload also hands back the server Date, or DateTime.MinValue when it is missing
        /// or unparsable.
        /// </summary>
        public static HttpStatusCode TryGet(Uri url, string post_string, int timeout, int retry, ref string response_body, ref DateTime server_time)
        {
            string[] black_hole = new string[] { string.Empty };
            MemoryStream binary_string = new MemoryStream(Encoding.UTF8.GetBytes(post_string));
            return _try_send(Method.Get, url, binary_string, black_hole, 0, string.Empty, timeout, 0, null, null, retry, ref response_body, ref server_time);
        }

        /// <summary>
        /// POST counterpart of TryGet: the content type is picked by the JSON parse test, and final
        /// failures are reported as BadRequest.
        /// </summary>
        public static HttpStatusCode TryPost(Uri url, string post_string, int timeout, int retry, ref string response_body)
        {
            string[] black_hole = new string[] { string.Empty };
            DateTime server_time = DateTime.MinValue;
            MemoryStream binary_string = new MemoryStream(Encoding.UTF8.GetBytes(post_string));
            return _try_send(Method.Post, url, binary_string, black_hole, 0, string.Empty, timeout, 0, null, null, retry, ref response_body, ref server_time);
        }

        /// <summary>
        /// Shared path for the Try and upload methods. It creates one HttpClient per call, because
        /// the client keeps per-request state in its fields. An HttpException, which Send throws
        /// when retries are used up or for I/O and argument errors, is mapped to BadRequest.
        /// </summary>
        private static HttpStatusCode _try_send(Method method, Uri url, Stream upstream, String[] contentDisposition, long offset, string multipartFileName, int timeout, int speedLimit, CookieContainer cookie, CheckAbortDelegate isAbort, int retry, ref string response_body, ref DateTime server_time)
        {
            HttpClient client = new HttpClient();

            try
            {
                return client.Send(method, url, upstream, contentDisposition, offset, multipartFileName, timeout, speedLimit, cookie, isAbort, retry, ref response_body, ref server_time);
            }
            catch (HttpException)
            {
                return HttpStatusCode.BadRequest;
            }
        }

        /// <summary>
        /// Watchdog thread body. Every second it reads the WatchResource's last-touch time, and
        /// once ten seconds pass without a Touch it aborts the request, so a stalled write fails
        /// instead of blocking Send forever. Send stops this thread with Thread.Abort after the
        /// upload callback signals, so on a healthy upload the loop does not end by itself.
        /// </summary>
        private static void _watchdog_service(Object obj)
        {
            HttpWebRequest rq = ((WatchResource)obj).Req;
            DateTime curTime, compareTime;

            do
            {
                Thread.Sleep(1000);
                compareTime = ((WatchResource)obj).Time;
                curTime = DateTime.Now;
            } while ((curTime - compareTime) < new TimeSpan(0, 0, 0, 0, g_BufferWriteTimeout));
            rq.Abort();
        }

        /// <summary>
        /// Holds the state of one request. Send fills the fields, and the upload callback reads
        /// them on another thread and reports back through m_Result and m_Done. Retries recurse on
        /// the same instance and overwrite these fields on each attempt.
        /// </summary>
        class HttpClient
        {
            /// <summary>
            /// Set by the upload callback when it finishes, whether it succeeded or failed; Send
            /// blocks on it.
            /// </summary>
            private ManualResetEvent m_Done;
            private Stream m_UploadStream;
            private Method m_Method;
            private CheckAbortDelegate m_IsAbort;
            /// <summary>
            /// Multipart bytes written before and after the file data; they are built only for
            /// MultipartPost.
            /// </summary>
            private byte[] m_PostHead;
            private byte[] m_PostEnd;
            /// <summary>
            /// Outcome of the upload callback. It starts as RequestCanceled and is replaced by
            /// Success, SendFailure or the status of a caught WebException.
            /// </summary>
            private WebExceptionStatus m_Result;
            private WatchResource m_WatchResource;
            /// <summary>
            /// Throttle target, 0 for none; the callback's arithmetic treats it as bytes per
            /// second.
            /// </summary>
            private int m_SpeedLimit;

            /// <summary>
            /// Builds and performs one request, then retries by calling itself with retry - 1. The
            /// body comes from upstream starting at offset. A negative offset counts as 0, and an
            /// offset at or past the end of a non-empty stream returns BadRequest without sending
            /// anything. Returns the response status, or throws HttpException when a failure is
            /// final.
            /// </summary>
            public HttpStatusCode Send(Method method, Uri url, Stream upstream, String[] contentDisposition, long offset, string multipartFileName, int timeout, int speedLimit, CookieContainer cookie, CheckAbortDelegate isAbort, int retry, ref string response_body, ref DateTime server_time)
            {
                m_Done = new ManualResetEvent(false);
                m_UploadStream = upstream;
                m_Method = method;
                m_IsAbort = isAbort;
                m_Result = WebExceptionStatus.RequestCanceled;
                m_SpeedLimit = speedLimit;

                // Reported when a WebException carries no response.
                HttpStatusCode status = HttpStatusCode.BadRequest;
                HttpWebRequest client_request = _create_request_common(url);
                HttpWebResponse server_response = null;

                m_WatchResource = new WatchResource(client_request);
                if (offset < 0)
                {
                    offset = 0;
                }

                bool need_retry = false;

                long total_length = upstream.Length;
                long remain_length = upstream.Length - offset;

                // Example: a 1000-byte file with offset 1000 leaves remain_length at 0 and returns
                // BadRequest. An empty stream passes, so an empty body can still be sent.
                if ((remain_length < 1) && (total_length > 0))
                {
                    return HttpStatusCode.BadRequest;
                }

                // For GET, ContentLength stays at its default of -1, so the upload step below is
                // skipped.
                if (method == Method.Get)
                {
                    // Preparation for get
                    client_request.Timeout = timeout;
                    client_request.Method = "GET";
                }
                else if (method == Method.Post)
                {
                    // Preparation for post
                    client_request.Timeout = timeout;
                    client_request.Method = "POST";
                    // Uses the whole stream length; every POST caller passes offset 0, so this
                    // equals remain_length.
                    client_request.ContentLength = upstream.Length;

                    // Rewound so the text can be read for the JSON test. ReadToEnd leaves the
                    // stream at its end, which is why the upload step sets Position again.
                    upstream.Position = 0;
                    StreamReader reader = new StreamReader(upstream, Encoding.UTF8);
                    string data = reader.ReadToEnd();
                    try
                    {
                        // Used only as a parse test: any text Json.NET accepts selects
                        // application/json, and a JsonReaderException selects form encoding.
                        Newtonsoft.Json.JsonConvert.DeserializeObject(data);
                        client_request.ContentType = "application/json";
                    }
                    catch (Newtonsoft.Json.JsonReaderException)
                    {
                        client_request.ContentType = "application/x-www-form-urlencoded";
                    }
                }
                else if (method == Method.MultipartPost)
                {
                    // Boundary made unique per request from the clock ticks written in hex.
                    string boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");

                    string _prefix = "--" + boundary + "\r\n";
                    string _postFix = "\r\n--" + boundary + "--";
                    string _fileHeaderFmt = string.Empty;

                    // Walks contentDisposition in pairs while a full pair remains. Length 1 runs
                    // no pass, length 4 runs two, and length 5 runs two and ignores the last
                    // entry.
                    for (int i = 0; contentDisposition.Length >= i + 2; i += 2)
                    {
                        // Braces are doubled because the assembled text goes through String.Format
                        // below, which would otherwise read them as placeholders. Each field part
                        // ends with the boundary line that opens the next part.
                        _fileHeaderFmt += "Content-Disposition: form-data; name=\"" + contentDisposition[i].Replace("{", "{{").Replace("}", "}}") + "\"\r\n" + "\r\n" + contentDisposition[i + 1].Replace("{", "{{").Replace("}", "}}") + "\r\n--" + boundary + "\r\n";
                    }
                    // File part header; {0} and {1} are filled with the field name and the file
                    // name.
                    _fileHeaderFmt += "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n";

                    // The file field is always named file0.
                    String fileHeader = String.Format(_fileHeaderFmt, "file0", multipartFileName);

                    m_PostHead = Encoding.UTF8.GetBytes(_prefix + fileHeader);
                    m_PostEnd = Encoding.UTF8.GetBytes(_postFix);

                    client_request.Timeout = timeout;
                    client_request.ReadWriteTimeout = g_BufferWriteTimeout;
                    client_request.ContentType = "multipart/form-data; boundary=" + boundary;
                    client_request.Method = "POST";
                    // Body length is head + file bytes from offset + end. With write buffering
                    // off, the callback must write exactly this many bytes. Example: 800 remaining
                    // bytes, a 150-byte head and a 50-byte end give 1000.
                    client_request.ContentLength = remain_length + m_PostHead.Length + m_PostEnd.Length;
                }
                else if (method == Method.Put)
                {
                    // Preparation for put
                    client_request.Timeout = timeout;
                    client_request.ReadWriteTimeout = g_BufferWriteTimeout;
                    client_request.Method = "PUT";
                    // Empty content type; ContentLength counts only the remaining file bytes.
                    client_request.ContentType = string.Empty;
                    client_request.ContentLength = remain_length;
                    client_request.CookieContainer = cookie;
                }
                else
                {
                    // Thrown outside the try below, so it leaves Send as a WebException, not an
                    // HttpException.
                    throw new WebException("Method \"" + method + "\" not support.");
                }

                try
                {
                    // Created for every request but started only when a body is uploaded.
                    Thread worker = new Thread(Http._watchdog_service);

                    // Upload data if needed
                    if (client_request.ContentLength > 0)
                    {
                        // Reading starts at offset; for POST this also undoes the position left by
                        // the JSON test.
                        upstream.Position = offset;
                        // The watchdog starts before the asynchronous write so that a stall at any
                        // point aborts the request.
                        worker.Start(m_WatchResource);
                        client_request.BeginGetRequestStream(_upload_callback, client_request);
                        // Blocks until _upload_callback sets m_Done.
                        m_Done.WaitOne();
                        // Stops the watchdog, which would otherwise sleep until ten idle seconds
                        // pass and then abort the request.
                        worker.Abort();

                        // A failed write becomes a WebException so it takes the same retry path as
                        // network errors.
                        if (m_Result != WebExceptionStatus.Success)
                        {
                            //close HttpWebRequest and HttpWebResponse
                            throw new WebException("HttpClient asynchronous writing error.", m_Result);
                        }
                    }
                    // Checked again after the upload. An abort inside the callback only stops
                    // writing and still reports Success, so this is where the abort becomes a
                    // failure.
                    if (m_IsAbort != null && m_IsAbort())
                    {
                        //close HttpWebRequest and HttpWebResponse
                        throw new WebException("Aborted by player manager.", WebExceptionStatus.RequestCanceled);
                    }
                    // GetResponse throws WebException for error statuses; the catch below reads
                    // the status from ex.Response.
                    server_response = (HttpWebResponse)client_request.GetResponse();
                    status = server_response.StatusCode;

                    // The Date header is parsed with the invariant culture; a missing or
                    // unparsable header leaves server_time as DateTime.MinValue.
                    String[] date_string_array = server_response.Headers.GetValues("Date");
                    if (!(date_string_array != null && date_string_array.Length > 0
                            && DateTime.TryParse(date_string_array[0], System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out server_time)))
                    {
                        server_time = DateTime.MinValue;
                    }

                    using (var stream = server_response.GetResponseStream())
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        // The body is decoded as UTF-8 whatever charset the response declares.
                        response_body = reader.ReadToEnd();
                    }
                }
                catch (WebException ex)
                {
                    // Error responses carry a status; without a response, status stays BadRequest.
                    if (ex.Response != null)
                    {
                        status = ((HttpWebResponse)ex.Response).StatusCode;
                    }
                    // Everything except timeouts and 401 is retried. For example, a refused
                    // connection has no response, so status is BadRequest and the request is
                    // retried while retry > 0.
                    if (ex.Status != WebExceptionStatus.Timeout && status != HttpStatusCode.Unauthorized)
                    {
                        need_retry = true;
                    }
                    // Final failure: either no retry is wanted or none are left. With retry 0,
                    // every WebException ends here.
                    if (!need_retry || retry == 0)
                        throw new HttpException("WebException", ex);
                }
                catch (IOException ex)
                {
                    // I/O and argument errors are never retried.
                    throw new HttpException("IOException", ex);
                }
                catch (ArgumentException ex)
                {
                    throw new HttpException("ArgumentException", ex);
                }
                finally
                {
                    // Runs before any retry, so each attempt closes its response and aborts its
                    // request before the next attempt starts.
                    if (server_response != null)
                    {
                        server_response.Close();
                        server_response = null;
                    }
                    if (client_request != null)
                    {
                        client_request.Abort();
                        client_request = null;
                    }
                }

                // Sleeps three seconds, then retries on the same instance and stream with the same
                // method, offset and timeout; the next attempt repositions upstream to offset. The
                // caller sees only the last attempt's status or exception.
                if (need_retry && retry > 0)
                {
                    Thread.Sleep(3000);

                    return this.Send(method, url, upstream, contentDisposition, offset, multipartFileName, timeout, speedLimit, cookie, isAbort, retry - 1, ref response_body, ref server_time);
                }
                return status;
            }

            /// <summary>
            /// Runs when the request stream is ready. It writes the multipart head, then upstream
            /// from its current position in 8192-byte buffers, touching the watchdog after each
            /// read, then the multipart end. Success, an IOException (as SendFailure) or a
            /// WebException's status is stored in m_Result before m_Done is set.
            /// </summary>
            private void _upload_callback(IAsyncResult asynchronousResult)
            {
                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;

                try
                {
                    DateTime curTime = DateTime.Now, preTime = DateTime.Now;
                    // Milliseconds slept after each write while throttling; adjusted every 16
                    // writes.
                    int sleepTime = 1;
                    double diffTime, expectTime = 0;
                    int count = 0;

                    using (Stream stream = request.EndGetRequestStream(asynchronousResult))
                    {
                        byte[] buffer = new byte[8192];
                        stream.WriteTimeout = g_BufferWriteTimeout;

                        // Write post head if needed
                        if (m_Method == Method.MultipartPost)
                            stream.Write(m_PostHead, 0, m_PostHead.Length);

                        if (m_SpeedLimit != 0)
                        {
                            // Example with speedLimit 81920: 8192 bytes take 100 ms at that rate,
                            // so sleepTime starts at 101 ms. expectTime is 1.6 seconds, the time
                            // for 16 buffers of 8192 bytes.
                            sleepTime = 8192000 / m_SpeedLimit + 1;
                            expectTime = 8d / m_SpeedLimit * 16d * 1024d;
                        }

                        int read;
                        // Read from upstream
                        while ((read = m_UploadStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // An abort stops reading but still reports success here; the post end
                            // is skipped and Send throws afterwards.
                            if (m_IsAbort != null && m_IsAbort())
                                break;
                            // Resets the watchdog's idle clock before each write.
                            m_WatchResource.Touch();
                            stream.Write(buffer, 0, read);
                            curTime = DateTime.Now;
                            if (expectTime != 0)
                            {
                                // Every 16th write compares the time since the last check with
                                // expectTime. Faster than expected adds 1 ms of sleep; slower
                                // removes 1 ms, down to a floor of 1. The first check, at count 0,
                                // measures only the first write.
                                if (count % 16 == 0)
                                {
                                    diffTime = (curTime - preTime).TotalSeconds;
                                    preTime = curTime;
                                    if (diffTime < expectTime)
                                    {
                                        sleepTime++;
                                    }
                                    else if (sleepTime > 1)
                                    {
                                        sleepTime--;
                                    }
                                }
                                count++;
                                Thread.Sleep(sleepTime);
                            }
                        }

                        // Write post end if needed
                        if (m_Method == Method.MultipartPost)
                            if (m_IsAbort == null || (!m_IsAbort()))
                                stream.Write(m_PostEnd, 0, m_PostEnd.Length);
                        stream.Flush();
                        stream.Close();
                    }
                    m_Result = WebExceptionStatus.Success;
                }
                catch (System.IO.IOException)
                {
                    // An IOException from the writes becomes SendFailure; a WebException keeps its
                    // own status.
                    m_Result = WebExceptionStatus.SendFailure;
                }
                catch (WebException we)
                {
                    m_Result = we.Status;
                }

                // Reached after success or after either caught exception, which lets Send's
                // WaitOne return.
                m_Done.Set();
            }

            /// <summary>
            /// Common request settings: no proxy, no write buffering (so ContentLength must be set
            /// before writing), no keep-alive and HTTP/1.0, giving one connection per request.
            /// </summary>
            private static HttpWebRequest _create_request_common(Uri url)
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Proxy = null;
                request.AllowWriteStreamBuffering = false;
                request.KeepAlive = false;
                request.ProtocolVersion = HttpVersion.Version10;
                return request;
            }
        }
        /// <summary>
        /// Request kinds that Send handles; MultipartPost and Put carry file data.
        /// </summary>
        enum Method
        {
            Get,
            Post,
            MultipartPost,
            Put
        };
    }
    //用來記錄httpwebrequest上一次動作的ticktime
    class WatchResource
    {
        /// <summary>
        /// The request the watchdog aborts once Time gets too old.
        /// </summary>
        private HttpWebRequest m_Req;
        /// <summary>
        /// Starts at construction, so setting up the request and connecting already count toward
        /// the watchdog's ten seconds.
        /// </summary>
        private DateTime m_Time = DateTime.Now;

        public WatchResource(HttpWebRequest request)
        {
            m_Req = request;
        }
        /// <summary>
        /// Read by the watchdog thread every second while the callback thread updates it through
        /// Touch.
        /// </summary>
        public DateTime Time
        {
            get
            {
                return m_Time;
            }
        }
        public HttpWebRequest Req
        {
            get
            {
                return m_Req;
            }
        }
        /// <summary>
        /// Called after each buffer read during an upload to put off the watchdog's abort.
        /// </summary>
        public void Touch()
        {
            m_Time = DateTime.Now;
        }
    }
}
