// Stand-in update server (stubs/UpdateServer): serves the files of one folder over HTTP on
// 127.0.0.1, in place of the product's update server, on the player stand-in's HTTP server
// (stubs/PlayerStub/StubHttp.cs). GET answers a file's bytes, HEAD its header only, a missing file
// 404 and other methods 405. There are no canned answers: the update document and the update file
// are whatever the folder holds.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using Stubs.Player;

namespace Stubs.Update
{
    public class UpdateServer : IDisposable
    {
        private readonly string m_Folder;
        private readonly int m_Port;
        private readonly StubHttpServer m_Server;

        /// <summary>
        /// folder: the folder whose files are served; port: the HTTP port on 127.0.0.1.
        /// </summary>
        public UpdateServer(string folder, int port)
        {
            m_Folder = Path.GetFullPath(folder);
            m_Port = port;
            m_Server = new StubHttpServer(IPAddress.Loopback, port, _answer);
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

        public void Start()
        {
            m_Server.Start();
        }

        public void Dispose()
        {
            m_Server.Stop();
        }

        private StubResponse _answer(StubRequest request)
        {
            if (request.Method != "GET" && request.Method != "HEAD")
            {
                return StubResponse.Text(405, string.Empty);
            }
            string file = _file(request.Path);
            if (file == null)
            {
                return StubResponse.Text(404, string.Empty);
            }
            StubResponse response = new StubResponse();
            response.ContentType = _content_type(file);
            response.Body = File.ReadAllBytes(file);
            return response;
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
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".xml": return "text/xml";
                case ".msi": return "application/x-msi";
                default: return "application/octet-stream";
            }
        }
    }
}
