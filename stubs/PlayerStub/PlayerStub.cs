// Stand-in player (stubs/PlayerStub): one signage player of model NMP or HMP (LAN mode API),
// XMP (ADAPI 1.0 SOAP) or XMP2200 (ADAPI 2.0 JSON) on 127.0.0.1. It keeps the files it is given
// (in a folder of its own), its settings, password and firmware version; it answers the device
// description on /nmpdesc.xml, /xmpdesc.xml and /upnphost/desc.xml, and, once StartSsdp is called,
// an SSDP M-SEARCH on a loopback UDP port. After a reboot or an upgrade it closes its port for
// RestartMilliseconds and comes back (after an upgrade with the new firmware version).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Stubs.Player
{
    public enum StubProtocol { LanMode, Adapi10, Adapi20 }

    public class PlayerStub : IDisposable
    {
        private readonly string m_Model;
        private readonly StubProtocol m_Protocol;
        private readonly int m_Port;
        private readonly Guid m_Uuid;
        private readonly string m_Folder;
        private readonly StubHttpServer m_Server;
        private readonly object m_Lock = new object();

        private string m_Password;
        private string m_Version;
        private readonly Dictionary<string, string> m_Settings = new Dictionary<string, string>();
        private readonly List<string> m_Sessions = new List<string>();
        private readonly List<string> m_Received = new List<string>();
        private UdpClient m_Ssdp;
        private bool m_Disposed;
        private int m_RestartCount;
        private bool m_Restarting;
        private string m_PlayUri = string.Empty;

        internal readonly Dictionary<string, string> Uploads = new Dictionary<string, string>();

        /// <summary>
        /// model: NMP, HMP, XMP or XMP2200; port: its HTTP port on 127.0.0.1; password: the admin
        /// password (empty = the factory password the drivers try first).
        /// </summary>
        public PlayerStub(string model, int port, string password)
        {
            m_Model = model.ToUpperInvariant();
            switch (m_Model)
            {
                case "NMP":
                case "HMP":
                    m_Protocol = StubProtocol.LanMode;
                    break;
                case "XMP":
                    m_Protocol = StubProtocol.Adapi10;
                    break;
                case "XMP2200":
                    m_Protocol = StubProtocol.Adapi20;
                    break;
                default:
                    throw new ArgumentException("Unknown stand-in model " + model + " (NMP, HMP, XMP, XMP2200).");
            }
            m_Port = port;
            m_Password = password ?? string.Empty;

            // The UUID prefix and model name that PlayerProfile.xml registers for the model.
            string mac = "00CAFE" + port.ToString("X6", CultureInfo.InvariantCulture);
            switch (m_Model)
            {
                case "NMP":
                    m_Uuid = new Guid("EF8BDBCD-5FD2-457B-0100-" + mac);
                    m_Version = "1.5.6.r6";
                    break;
                case "HMP":
                    m_Uuid = new Guid("EF8BDBCD-5FD2-457B-0200-" + mac);
                    m_Version = "2.2.2.r10";
                    break;
                default:
                    m_Uuid = new Guid("F1835D9F-BE8F-4054-9E6C-" + mac);
                    m_Version = "1.0.0.r1";
                    break;
            }

            string[] defaults =
            {
                "nickname", "Stub" + m_Model,
                "dhcp", "yes",
                "dhcp_class", string.Empty,
                "static_ip", "127.0.0.1",
                "netmask", "255.0.0.0",
                "gateway", string.Empty,
                "dns", string.Empty,
                "domain", string.Empty,
                "video_format", "1080p60",
                "timezone", "GMT",
                "tzcode", "GMT0",
                "mode", "conductor",
                "central", string.Empty,
                "http_proxy", string.Empty,
                "ftp_proxy", string.Empty,
                "aspect_ratio", "16 9"
            };
            for (int i = 0; i < defaults.Length; i += 2)
            {
                m_Settings[defaults[i]] = defaults[i + 1];
            }

            m_Folder = Path.Combine(Path.GetTempPath(), "PlayerStub-" + m_Model + "-" + port.ToString(CultureInfo.InvariantCulture) + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(Path.Combine(FilesFolder, "media"));
            Directory.CreateDirectory(FirmwareFolder);

            RestartMilliseconds = 2000;
            m_Server = new StubHttpServer(IPAddress.Loopback, port, _handle);
        }

        public PlayerStub(string model, int port) : this(model, port, string.Empty)
        {
        }

        #region what a test or a user reads

        public string Model { get { return m_Model; } }
        public StubProtocol Protocol { get { return m_Protocol; } }
        public int Port { get { return m_Port; } }
        public string Host { get { return "127.0.0.1"; } }
        public Guid Uuid { get { return m_Uuid; } }

        /// <summary>
        /// The UPnP modelName: NMP, HMP, XMP or XMP-2200.
        /// </summary>
        public string ModelName { get { return m_Model == "XMP2200" ? "XMP-2200" : m_Model; } }

        public string Password
        {
            get { lock (m_Lock) { return m_Password; } }
            set { lock (m_Lock) { m_Password = value ?? string.Empty; } }
        }

        public string FirmwareVersion
        {
            get { lock (m_Lock) { return m_Version; } }
        }

        /// <summary>
        /// The player's storage: "/" of the LAN mode API, file:///user-data/ of ADAPI 1.0 and
        /// /user-data/ of ADAPI 2.0.
        /// </summary>
        public string FilesFolder { get { return Path.Combine(m_Folder, "files"); } }

        /// <summary>
        /// Firmware packages received by an upgrade.
        /// </summary>
        public string FirmwareFolder { get { return Path.Combine(m_Folder, "firmware"); } }

        /// <summary>
        /// How long the port stays closed after a reboot or an upgrade.
        /// </summary>
        public int RestartMilliseconds { get; set; }

        /// <summary>
        /// Held before answering each file upload, so that a job is still running when a test
        /// cancels it.
        /// </summary>
        public int UploadDelayMilliseconds { get; set; }

        public int RestartCount
        {
            get { lock (m_Lock) { return m_RestartCount; } }
        }

        /// <summary>
        /// The host named in the SSDP reply's LOCATION (UpnpDiscover skips "127.0.0.1").
        /// </summary>
        public string SsdpLocationHost { get; set; }

        public Dictionary<string, string> Settings
        {
            get { lock (m_Lock) { return new Dictionary<string, string>(m_Settings); } }
        }

        /// <summary>
        /// The files held, as paths below FilesFolder with '/' ("PLAYLIST.0", "media/a.jpg").
        /// </summary>
        public string[] ListFiles()
        {
            List<string> list = new List<string>();
            foreach (string file in Directory.GetFiles(FilesFolder, "*", SearchOption.AllDirectories))
            {
                list.Add(file.Substring(FilesFolder.Length + 1).Replace('\\', '/'));
            }
            list.Sort(StringComparer.Ordinal);
            return list.ToArray();
        }

        /// <summary>
        /// Each request line the player answered ("POST /action/login"), oldest first.
        /// </summary>
        public string[] Received
        {
            get { lock (m_Lock) { return m_Received.ToArray(); } }
        }

        #endregion

        public void Start()
        {
            m_Server.Start();
        }

        /// <summary>
        /// Answers M-SEARCH requests on 127.0.0.1:udpPort (0 takes a free port) and returns the port.
        /// </summary>
        public int StartSsdp(int udpPort)
        {
            m_Ssdp = new UdpClient(new IPEndPoint(IPAddress.Loopback, udpPort));
            Thread listen = new Thread(_ssdp_listen);
            listen.IsBackground = true;
            listen.Start(m_Ssdp);
            return ((IPEndPoint)m_Ssdp.Client.LocalEndPoint).Port;
        }

        public void Dispose()
        {
            lock (m_Lock)
            {
                m_Disposed = true;
            }
            m_Server.Stop();
            if (m_Ssdp != null)
            {
                m_Ssdp.Close();
            }
            try
            {
                Directory.Delete(m_Folder, true);
            }
            catch (Exception)
            {
            }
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

        #region shared by the protocols

        internal string DescriptionPath
        {
            get
            {
                switch (m_Protocol)
                {
                    case StubProtocol.LanMode: return "/nmpdesc.xml";
                    case StubProtocol.Adapi10: return "/xmpdesc.xml";
                    default: return "/upnphost/desc.xml";
                }
            }
        }

        internal bool CheckPassword(string password)
        {
            lock (m_Lock)
            {
                return m_Password == (password ?? string.Empty);
            }
        }

        internal string NewSession()
        {
            string id = Guid.NewGuid().ToString("N");
            lock (m_Lock)
            {
                m_Sessions.Add(id);
            }
            return id;
        }

        internal bool HasSession(string id)
        {
            lock (m_Lock)
            {
                return id != null && m_Sessions.Contains(id);
            }
        }

        internal void EndSession(string id)
        {
            lock (m_Lock)
            {
                m_Sessions.Remove(id);
            }
        }

        /// <summary>
        /// "admin_passwd" sets the password; every other name is stored as a setting.
        /// </summary>
        internal void ApplySettings(Dictionary<string, string> settings)
        {
            lock (m_Lock)
            {
                foreach (KeyValuePair<string, string> pair in settings)
                {
                    if (pair.Key == "admin_passwd")
                    {
                        m_Password = pair.Value;
                    }
                    else
                    {
                        m_Settings[pair.Key] = pair.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Relative path below FilesFolder ("media/a.jpg") to a full path; null for a path that
        /// leaves the folder.
        /// </summary>
        internal string FullPath(string relative)
        {
            string clean = relative.Replace('\\', '/').Trim('/');
            if (clean.Length == 0 || clean.Contains(".."))
            {
                return null;
            }
            return Path.Combine(FilesFolder, clean.Replace('/', Path.DirectorySeparatorChar));
        }

        internal void SaveFile(string relative, byte[] data, bool append)
        {
            string path = FullPath(relative);
            if (path == null)
            {
                throw new ArgumentException("Bad path " + relative);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream fs = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write))
            {
                fs.Write(data, 0, data.Length);
            }
        }

        internal void DelayUpload()
        {
            if (UploadDelayMilliseconds > 0)
            {
                Thread.Sleep(UploadDelayMilliseconds);
            }
        }

        /// <summary>
        /// Keeps a received firmware package and restarts with the version its name carries.
        /// </summary>
        internal void Upgrade(string fileName, byte[] data)
        {
            File.WriteAllBytes(Path.Combine(FirmwareFolder, Path.GetFileName(fileName)), data);
            Restart(_next_version(fileName));
        }

        /// <summary>
        /// The answer to the current request still goes out; then the port closes for
        /// RestartMilliseconds, sessions are forgotten, and it opens again.
        /// </summary>
        internal void Restart(string newVersion)
        {
            lock (m_Lock)
            {
                m_Restarting = true;
            }
            Thread restart = new Thread(delegate ()
            {
                Thread.Sleep(300);
                m_Server.Stop();
                lock (m_Lock)
                {
                    m_Sessions.Clear();
                    Uploads.Clear();
                }
                Thread.Sleep(RestartMilliseconds);
                lock (m_Lock)
                {
                    if (newVersion != null)
                    {
                        m_Version = newVersion;
                    }
                    m_RestartCount++;
                    m_Restarting = false;
                    if (m_Disposed)
                    {
                        return;
                    }
                }
                m_Server.Start();
            });
            restart.IsBackground = true;
            restart.Start();
        }

        internal bool IsRestarting
        {
            get { lock (m_Lock) { return m_Restarting; } }
        }

        internal string Description()
        {
            string nickname;
            lock (m_Lock)
            {
                nickname = m_Settings["nickname"];
            }
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" +
                "<root xmlns=\"urn:schemas-upnp-org:device-1-0\">\r\n" +
                "  <specVersion><major>1</major><minor>0</minor></specVersion>\r\n" +
                "  <device>\r\n" +
                "    <deviceType>urn:schemas-upnp-org:device:MediaRenderer:1</deviceType>\r\n" +
                "    <friendlyName>" + SecurityElement.Escape(ModelName + " (" + nickname + ")") + "</friendlyName>\r\n" +
                "    <manufacturer>PlayerStub</manufacturer>\r\n" +
                "    <modelDescription>Stand-in player</modelDescription>\r\n" +
                "    <modelName>" + ModelName + "</modelName>\r\n" +
                "    <modelNumber>" + ModelName + "</modelNumber>\r\n" +
                "    <serialNumber>" + m_Uuid.ToString("N").Substring(20).ToUpperInvariant() + "</serialNumber>\r\n" +
                "    <UDN>uuid:" + m_Uuid.ToString().ToUpperInvariant() + "</UDN>\r\n" +
                "    <presentationURL>/</presentationURL>\r\n" +
                "  </device>\r\n" +
                "</root>\r\n";
        }

        #endregion

        private StubResponse _handle(StubRequest request)
        {
            lock (m_Lock)
            {
                m_Received.Add(request.Method + " " + request.Path);
            }
            if (request.Method == "GET" && (request.Path == "/nmpdesc.xml" || request.Path == "/xmpdesc.xml" || request.Path == "/upnphost/desc.xml"))
            {
                return StubResponse.Text(200, Description(), "text/xml; charset=\"utf-8\"");
            }
            StubResponse response = null;
            switch (m_Protocol)
            {
                case StubProtocol.LanMode:
                    response = LanModeApi.Handle(this, request);
                    break;
                case StubProtocol.Adapi10:
                    response = Adapi10.Handle(this, request);
                    break;
                case StubProtocol.Adapi20:
                    response = Adapi20.Handle(this, request);
                    break;
            }
            if (response == null && request.Method == "GET" && request.Path == "/")
            {
                response = StubResponse.Text(200, "<html><body>" + ModelName + "</body></html>", "text/html");
            }
            return response ?? StubResponse.Text(404, "Not found: " + request.Path);
        }

        private string _next_version(string fileName)
        {
            Match m = Regex.Match(Path.GetFileName(fileName), "([0-9]+\\.[0-9]+\\.[0-9A-Za-z]+\\.[0-9A-Za-z]+)");
            if (m.Success)
            {
                return m.Groups[1].Value;
            }
            // No version in the name: the last number of the current version goes up by one.
            lock (m_Lock)
            {
                Match last = Regex.Match(m_Version, "^(.*?)([0-9]+)$");
                return last.Success ? last.Groups[1].Value + (int.Parse(last.Groups[2].Value, CultureInfo.InvariantCulture) + 1).ToString(CultureInfo.InvariantCulture) : m_Version;
            }
        }

        private void _ssdp_listen(object state)
        {
            UdpClient udp = (UdpClient)state;
            while (true)
            {
                IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                byte[] data;
                try
                {
                    data = udp.Receive(ref remote);
                }
                catch (Exception)
                {
                    return;
                }
                string text = Encoding.UTF8.GetString(data);
                if (!text.StartsWith("M-SEARCH", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string reply = "HTTP/1.1 200 OK\r\n" +
                    "CACHE-CONTROL: max-age=1800\r\n" +
                    "EXT:\r\n" +
                    "LOCATION: http://" + (SsdpLocationHost ?? "localhost") + ":" + m_Port.ToString(CultureInfo.InvariantCulture) + DescriptionPath + "\r\n" +
                    "SERVER: PlayerStub UPnP/1.0\r\n" +
                    "ST: upnp:rootdevice\r\n" +
                    "USN: uuid:" + m_Uuid.ToString().ToUpperInvariant() + "::upnp:rootdevice\r\n" +
                    "\r\n";
                byte[] bytes = Encoding.ASCII.GetBytes(reply);
                try
                {
                    udp.Send(bytes, bytes.Length, remote);
                }
                catch (Exception)
                {
                }
            }
        }

        internal object Lock
        {
            get { return m_Lock; }
        }

        /// <summary>
        /// What the player was last told to play (ADAPI 1.0 MediaControl.Play, ADAPI 2.0 app/start).
        /// </summary>
        public string PlayUri
        {
            get { lock (m_Lock) { return m_PlayUri; } }
            internal set { lock (m_Lock) { m_PlayUri = value; } }
        }
    }
}
