// Stand-in player (stubs/PlayerStub): a minimal HTTP/1.0 server on a loopback address for the
// stand-in. It reads one request per connection (header, then a Content-Length body; the drivers
// send HTTP/1.0 without keep-alive), hands it to the player and answers with Connection: close.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs.Player
{
    /// <summary>
    /// One part of a multipart/form-data body.
    /// </summary>
    internal class StubPart
    {
        public string Name = string.Empty;
        public string FileName;
        public byte[] Data = new byte[0];

        public string Text
        {
            get { return Encoding.UTF8.GetString(Data); }
        }
    }

    internal class StubRequest
    {
        public string Method = string.Empty;
        public string Path = string.Empty;
        public Dictionary<string, string> Query = new Dictionary<string, string>();
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = new byte[0];

        public string BodyText
        {
            get { return Encoding.UTF8.GetString(Body); }
        }

        public string Header(string name)
        {
            string value;
            return Headers.TryGetValue(name, out value) ? value : string.Empty;
        }

        public string QueryValue(string name)
        {
            string value;
            return Query.TryGetValue(name, out value) ? value : string.Empty;
        }

        /// <summary>
        /// The body as name=value pairs joined by '&amp;', each value percent-decoded (the LAN mode
        /// setting body is sent raw, which decoding leaves as it is).
        /// </summary>
        public Dictionary<string, string> Form()
        {
            return ParsePairs(BodyText);
        }

        public static Dictionary<string, string> ParsePairs(string text)
        {
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            foreach (string item in text.Split('&'))
            {
                if (item.Length == 0)
                {
                    continue;
                }
                int eq = item.IndexOf('=');
                string name = eq < 0 ? item : item.Substring(0, eq);
                string value = eq < 0 ? string.Empty : item.Substring(eq + 1);
                pairs[Uri.UnescapeDataString(name)] = Uri.UnescapeDataString(value);
            }
            return pairs;
        }

        /// <summary>
        /// Splits a multipart body. The boundary is read after "boundary=", whether the type puts a
        /// ';' or (as LanModeAPI does) a ',' before it.
        /// </summary>
        public List<StubPart> Multipart()
        {
            List<StubPart> parts = new List<StubPart>();
            string type = Header("Content-Type");
            int at = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (at < 0)
            {
                return parts;
            }
            string boundary = type.Substring(at + 9).Split(';')[0].Trim().Trim('"');
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            int pos = IndexOf(Body, delimiter, 0);
            while (pos >= 0)
            {
                int start = pos + delimiter.Length;
                // "--" after the delimiter ends the body.
                if (start + 1 < Body.Length && Body[start] == '-' && Body[start + 1] == '-')
                {
                    break;
                }
                int next = IndexOf(Body, delimiter, start);
                if (next < 0)
                {
                    break;
                }
                if (start + 1 < Body.Length && Body[start] == '\r' && Body[start + 1] == '\n')
                {
                    start += 2;
                }
                int headerEnd = IndexOf(Body, new byte[] { 13, 10, 13, 10 }, start);
                if (headerEnd < 0 || headerEnd > next)
                {
                    break;
                }
                StubPart part = new StubPart();
                foreach (string line in Encoding.UTF8.GetString(Body, start, headerEnd - start).Split(new string[] { "\r\n" }, StringSplitOptions.None))
                {
                    if (line.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase))
                    {
                        part.Name = _disposition(line, "name") ?? string.Empty;
                        part.FileName = _disposition(line, "filename");
                    }
                }
                int dataStart = headerEnd + 4;
                int dataEnd = next;
                // The CRLF before the next delimiter belongs to the delimiter.
                if (dataEnd - 2 >= dataStart && Body[dataEnd - 2] == '\r' && Body[dataEnd - 1] == '\n')
                {
                    dataEnd -= 2;
                }
                part.Data = new byte[dataEnd - dataStart];
                Array.Copy(Body, dataStart, part.Data, 0, part.Data.Length);
                parts.Add(part);
                pos = next;
            }
            return parts;
        }

        private static string _disposition(string line, string key)
        {
            string pattern = " " + key + "=\"";
            int at = line.IndexOf(pattern, StringComparison.OrdinalIgnoreCase);
            if (at < 0)
            {
                pattern = ";" + key + "=\"";
                at = line.IndexOf(pattern, StringComparison.OrdinalIgnoreCase);
            }
            if (at < 0)
            {
                return null;
            }
            int start = at + pattern.Length;
            int end = line.IndexOf('"', start);
            return end < 0 ? line.Substring(start) : line.Substring(start, end - start);
        }

        private static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            for (int i = start; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Null when the connection closes before a whole request header arrives.
        /// </summary>
        public static StubRequest Read(Stream stream)
        {
            MemoryStream head = new MemoryStream();
            int last4 = 0;
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    return null;
                }
                head.WriteByte((byte)b);
                last4 = (last4 << 8) | b;
                if (last4 == 0x0D0A0D0A)
                {
                    break;
                }
            }
            string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split(new string[] { "\r\n" }, StringSplitOptions.None);
            string[] first = lines[0].Split(' ');
            if (first.Length < 2)
            {
                return null;
            }
            StubRequest request = new StubRequest();
            request.Method = first[0].ToUpperInvariant();
            string target = first[1];
            int q = target.IndexOf('?');
            request.Path = q < 0 ? target : target.Substring(0, q);
            if (q >= 0)
            {
                request.Query = ParsePairs(target.Substring(q + 1));
            }
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0)
                {
                    request.Headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                }
            }
            if (request.Header("Expect").Equals("100-continue", StringComparison.OrdinalIgnoreCase))
            {
                byte[] go = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                stream.Write(go, 0, go.Length);
            }
            long length;
            if (long.TryParse(request.Header("Content-Length"), NumberStyles.Integer, CultureInfo.InvariantCulture, out length) && length > 0)
            {
                request.Body = new byte[length];
                int read = 0;
                while (read < length)
                {
                    int n = stream.Read(request.Body, read, (int)(length - read));
                    if (n <= 0)
                    {
                        return null;
                    }
                    read += n;
                }
            }
            return request;
        }
    }

    internal class StubResponse
    {
        public int Status = 200;
        public string ContentType = "text/plain";
        public byte[] Body = new byte[0];
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();

        public static StubResponse Text(int status, string text)
        {
            return Text(status, text, "text/plain");
        }

        public static StubResponse Text(int status, string text, string contentType)
        {
            StubResponse response = new StubResponse();
            response.Status = status;
            response.ContentType = contentType;
            response.Body = Encoding.UTF8.GetBytes(text);
            return response;
        }

        public static StubResponse Json(int status, string json)
        {
            return Text(status, json, "application/json");
        }

        /// <summary>
        /// The head, then the body unless withBody is false (the answer to a HEAD request).
        /// </summary>
        public void Write(Stream stream, bool withBody)
        {
            StringBuilder head = new StringBuilder();
            head.Append("HTTP/1.0 ").Append(Status.ToString(CultureInfo.InvariantCulture)).Append(' ').Append(_reason(Status)).Append("\r\n");
            head.Append("Server: PlayerStub\r\n");
            head.Append("Date: ").Append(DateTime.UtcNow.ToString("r", CultureInfo.InvariantCulture)).Append("\r\n");
            head.Append("Content-Type: ").Append(ContentType).Append("\r\n");
            head.Append("Content-Length: ").Append(Body.Length.ToString(CultureInfo.InvariantCulture)).Append("\r\n");
            foreach (KeyValuePair<string, string> header in Headers)
            {
                head.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
            }
            head.Append("Connection: close\r\n\r\n");
            byte[] bytes = Encoding.ASCII.GetBytes(head.ToString());
            stream.Write(bytes, 0, bytes.Length);
            if (withBody)
            {
                stream.Write(Body, 0, Body.Length);
            }
            stream.Flush();
        }

        private static string _reason(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                case 405: return "Method Not Allowed";
                case 500: return "Internal Server Error";
                default: return "Status";
            }
        }
    }

    /// <summary>
    /// Accepts connections on one address and port and serves each on a pool thread. Stop closes
    /// the listening socket, so the port refuses connections until Start opens it again.
    /// </summary>
    internal class StubHttpServer
    {
        private readonly IPAddress m_Address;
        private readonly int m_Port;
        private readonly Func<StubRequest, StubResponse> m_Handler;
        private TcpListener m_Listener;
        private readonly object m_Lock = new object();

        public StubHttpServer(IPAddress address, int port, Func<StubRequest, StubResponse> handler)
        {
            m_Address = address;
            m_Port = port;
            m_Handler = handler;
        }

        public void Start()
        {
            lock (m_Lock)
            {
                if (m_Listener != null)
                {
                    return;
                }
                TcpListener listener = new TcpListener(m_Address, m_Port);
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();
                m_Listener = listener;
                Thread accept = new Thread(_accept);
                accept.IsBackground = true;
                accept.Start(listener);
            }
        }

        public void Stop()
        {
            lock (m_Lock)
            {
                if (m_Listener != null)
                {
                    m_Listener.Stop();
                    m_Listener = null;
                }
            }
        }

        private void _accept(object state)
        {
            TcpListener listener = (TcpListener)state;
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_serve, client);
            }
        }

        private void _serve(object state)
        {
            using (TcpClient client = (TcpClient)state)
            {
                try
                {
                    client.ReceiveTimeout = 30000;
                    NetworkStream stream = client.GetStream();
                    StubRequest request = StubRequest.Read(stream);
                    if (request == null)
                    {
                        return;
                    }
                    StubResponse response;
                    try
                    {
                        response = m_Handler(request);
                    }
                    catch (Exception e)
                    {
                        response = StubResponse.Text(500, e.ToString());
                    }
                    response.Write(stream, request.Method != "HEAD");
                    client.Client.Shutdown(SocketShutdown.Send);
                }
                catch (Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// The stand-in programs run until Enter or Ctrl+C.
    /// </summary>
    internal static class StubConsole
    {
        public static void WaitForStop()
        {
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += delegate (object sender, ConsoleCancelEventArgs e)
            {
                e.Cancel = true;
                stop.Set();
            };
            Thread input = new Thread(delegate ()
            {
                // stdin at its end (e.g. started in the background) does not stop the stand-in.
                if (Console.ReadLine() != null)
                {
                    stop.Set();
                }
            });
            input.IsBackground = true;
            input.Start();
            stop.WaitOne();
        }
    }
}
