// Stand-in update server (stubs/UpdateServer): serves the files of one folder over HTTP on
// 127.0.0.1, in place of the product's update server. GET answers a file's bytes, HEAD its header
// only, a missing file 404 and other methods 405. It reads one request header per connection and
// answers HTTP/1.0 with Connection: close. There are no canned answers: the update document and
// the update file are whatever the folder holds.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs.Update
{
    public class UpdateServer : IDisposable
    {
        private readonly string m_Folder;
        private readonly int m_Port;
        private TcpListener m_Listener;
        private readonly object m_Lock = new object();

        /// <summary>
        /// folder: the folder whose files are served; port: the HTTP port on 127.0.0.1.
        /// </summary>
        public UpdateServer(string folder, int port)
        {
            m_Folder = Path.GetFullPath(folder);
            m_Port = port;
        }

        public string Folder
        {
            get { return m_Folder; }
        }

        public int Port
        {
            get { return m_Port; }
        }

        /// <summary>
        /// The address of a file in the folder, e.g. FileUri("update.xml").
        /// </summary>
        public Uri FileUri(string name)
        {
            return new Uri("http://127.0.0.1:" + m_Port.ToString(CultureInfo.InvariantCulture) + "/" + name);
        }

        /// <summary>
        /// A TCP port on 127.0.0.1 that is free right now.
        /// </summary>
        public static int FreeTcpPort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Start()
        {
            lock (m_Lock)
            {
                if (m_Listener != null)
                {
                    return;
                }
                TcpListener listener = new TcpListener(IPAddress.Loopback, m_Port);
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();
                m_Listener = listener;
                Thread accept = new Thread(_accept);
                accept.IsBackground = true;
                accept.Start(listener);
            }
        }

        public void Dispose()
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
                    string[] first = _read_head(stream).Split(new string[] { "\r\n" }, StringSplitOptions.None)[0].Split(' ');
                    if (first.Length < 2)
                    {
                        return;
                    }
                    string method = first[0].ToUpperInvariant();
                    string path = first[1].Split('?')[0];
                    int status = 200;
                    byte[] body = new byte[0];
                    string file = _file(path);
                    if (method != "GET" && method != "HEAD")
                    {
                        status = 405;
                    }
                    else if (file == null)
                    {
                        status = 404;
                    }
                    else
                    {
                        body = File.ReadAllBytes(file);
                    }
                    StringBuilder head = new StringBuilder();
                    head.Append("HTTP/1.0 ").Append(status.ToString(CultureInfo.InvariantCulture)).Append(' ');
                    head.Append(status == 200 ? "OK" : status == 404 ? "Not Found" : "Method Not Allowed").Append("\r\n");
                    head.Append("Server: UpdateServer\r\n");
                    head.Append("Content-Type: ").Append(_content_type(file)).Append("\r\n");
                    head.Append("Content-Length: ").Append(body.Length.ToString(CultureInfo.InvariantCulture)).Append("\r\n");
                    head.Append("Connection: close\r\n\r\n");
                    byte[] bytes = Encoding.ASCII.GetBytes(head.ToString());
                    stream.Write(bytes, 0, bytes.Length);
                    if (method == "GET")
                    {
                        stream.Write(body, 0, body.Length);
                    }
                    stream.Flush();
                    client.Client.Shutdown(SocketShutdown.Send);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The request line and headers, up to the empty line.
        /// </summary>
        private static string _read_head(Stream stream)
        {
            MemoryStream head = new MemoryStream();
            int last4 = 0;
            while (last4 != 0x0D0A0D0A)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    break;
                }
                head.WriteByte((byte)b);
                last4 = (last4 << 8) | b;
            }
            return Encoding.ASCII.GetString(head.ToArray());
        }

        /// <summary>
        /// The file in the folder that a request path names, or null when there is none (also for a
        /// path that leads out of the folder).
        /// </summary>
        private string _file(string path)
        {
            string name = Uri.UnescapeDataString(path).TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
            if (name.Length == 0)
            {
                return null;
            }
            string full = Path.GetFullPath(Path.Combine(m_Folder, name));
            if (!full.StartsWith(m_Folder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) || !File.Exists(full))
            {
                return null;
            }
            return full;
        }

        private static string _content_type(string file)
        {
            if (file == null)
            {
                return "text/plain";
            }
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".xml": return "text/xml";
                case ".msi": return "application/x-msi";
                default: return "application/octet-stream";
            }
        }
    }
}
