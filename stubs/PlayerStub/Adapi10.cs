// Stand-in player (stubs/PlayerStub): ADAPI 1.0 of an XMP, as T_XMPDeviceControl speaks it: SOAP
// 1.1 RPC/literal on POST /adapi-1.0/control/urn:britedex-org:serviceId:<service> for Session
// (Login, Logout), MediaControl (Play, Stop, GetState) and ContentManager (FindObject, CreateObject,
// RemoveResource), the PUT upload that CreateObject hands out, and GET / (ping).
// Session.Login asks for Basic credentials with a 401 challenge and, for the right password, sets
// a session cookie; every other call needs that cookie.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;

namespace Stubs.Player
{
    internal static class Adapi10
    {
        private const string g_ControlPath = "/adapi-1.0/control/urn:britedex-org:serviceId:";
        private const string g_UserData = "file:///user-data/";
        private const string g_Cookie = "ADAPISESSION";

        public static StubResponse Handle(PlayerStub player, StubRequest request)
        {
            if (request.Method == "PUT" && request.Path.StartsWith("/upload/", StringComparison.Ordinal))
            {
                if (!player.HasSession(_session(request)))
                {
                    return StubResponse.Text(401, "No session");
                }
                string relative;
                lock (player.Lock)
                {
                    player.Uploads.TryGetValue(request.Path, out relative);
                }
                if (relative == null)
                {
                    return StubResponse.Text(404, "No such upload");
                }
                player.DelayUpload();
                player.SaveFile(relative, request.Body, false);
                return StubResponse.Text(200, string.Empty);
            }
            if (request.Method != "POST" || !request.Path.StartsWith(g_ControlPath, StringComparison.Ordinal))
            {
                return null;
            }

            string service = request.Path.Substring(g_ControlPath.Length);
            XmlElement operation;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(request.BodyText);
                XmlNamespaceManager nm = new XmlNamespaceManager(doc.NameTable);
                nm.AddNamespace("s", "http://schemas.xmlsoap.org/soap/envelope/");
                operation = (XmlElement)doc.SelectSingleNode("/s:Envelope/s:Body/*", nm);
            }
            catch (XmlException)
            {
                return StubResponse.Text(400, "Bad SOAP request");
            }
            if (operation == null)
            {
                return StubResponse.Text(400, "Bad SOAP request");
            }
            string op = operation.LocalName;

            if (service == "Session" && op == "Login")
            {
                if (!_authorized(player, request))
                {
                    StubResponse challenge = StubResponse.Text(401, "Unauthorized");
                    challenge.Headers.Add(new KeyValuePair<string, string>("WWW-Authenticate", "Basic realm=\"PlayerStub\""));
                    return challenge;
                }
                StubResponse login = _reply(service, op, string.Empty);
                login.Headers.Add(new KeyValuePair<string, string>("Set-Cookie", g_Cookie + "=" + player.NewSession() + "; Path=/"));
                return login;
            }
            if (service == "Session" && op == "Logout")
            {
                player.EndSession(_session(request));
                return _reply(service, op, string.Empty);
            }
            if (!player.HasSession(_session(request)))
            {
                return StubResponse.Text(401, "No session");
            }

            switch (service + "#" + op)
            {
                case "MediaControl#Play":
                    player.PlayUri = _child(operation, "currentURI");
                    return _reply(service, op, string.Empty);

                case "MediaControl#Stop":
                    return _reply(service, op, string.Empty);

                case "MediaControl#GetState":
                    return _reply(service, op, "<report><player><contentDirectory /></player></report>");

                case "ContentManager#FindObject":
                    {
                        StringBuilder sb = new StringBuilder("<report><player><contentDirectory>");
                        int id = 0;
                        foreach (string relative in player.ListFiles())
                        {
                            FileInfo info = new FileInfo(player.FullPath(relative));
                            sb.Append("<objectInfo>");
                            sb.Append("<id>").Append((++id).ToString(CultureInfo.InvariantCulture)).Append("</id>");
                            sb.Append("<resourceURI>").Append(SecurityElement.Escape(g_UserData + relative)).Append("</resourceURI>");
                            sb.Append("<transferLength>").Append(info.Length.ToString(CultureInfo.InvariantCulture)).Append("</transferLength>");
                            sb.Append("<lastModified>").Append(info.LastWriteTime.ToString("M/d/yyyy h:mm:ss tt", new CultureInfo("en-US"))).Append("</lastModified>");
                            sb.Append("</objectInfo>");
                        }
                        sb.Append("</contentDirectory></player></report><continueFilter />");
                        return _reply(service, op, sb.ToString());
                    }

                case "ContentManager#CreateObject":
                    {
                        string uri = _child(operation, "resourceURI");
                        if (!uri.StartsWith(g_UserData, StringComparison.Ordinal) || player.FullPath(uri.Substring(g_UserData.Length)) == null)
                        {
                            return _fault("Bad resourceURI " + uri);
                        }
                        string upload = "/upload/" + Guid.NewGuid().ToString("N");
                        lock (player.Lock)
                        {
                            player.Uploads[upload] = uri.Substring(g_UserData.Length);
                        }
                        return _reply(service, op, "<uploadURI>" + upload + "</uploadURI>");
                    }

                case "ContentManager#RemoveResource":
                    {
                        string uri = _child(operation, "resourceURI");
                        string path = uri.StartsWith(g_UserData, StringComparison.Ordinal) ? player.FullPath(uri.Substring(g_UserData.Length)) : null;
                        if (path == null || !File.Exists(path))
                        {
                            return _fault("No such resource " + uri);
                        }
                        File.Delete(path);
                        return _reply(service, op, string.Empty);
                    }

                default:
                    return _fault("No such operation " + service + "#" + op);
            }
        }

        private static bool _authorized(PlayerStub player, StubRequest request)
        {
            string authorization = request.Header("Authorization");
            if (!authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            string pair;
            try
            {
                pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return false;
            }
            int colon = pair.IndexOf(':');
            return colon > 0 && pair.Substring(0, colon) == "admin" && player.CheckPassword(pair.Substring(colon + 1));
        }

        private static string _session(StubRequest request)
        {
            foreach (string cookie in request.Header("Cookie").Split(';'))
            {
                string c = cookie.Trim();
                if (c.StartsWith(g_Cookie + "=", StringComparison.Ordinal))
                {
                    return c.Substring(g_Cookie.Length + 1);
                }
            }
            return null;
        }

        private static string _child(XmlElement parent, string localName)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element && node.LocalName == localName)
                {
                    return node.InnerText;
                }
            }
            return string.Empty;
        }

        private static StubResponse _reply(string service, string op, string inner)
        {
            return StubResponse.Text(200,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
                "<u:" + op + "Response xmlns:u=\"urn:schemas-britedex-org:service:" + service + ":1\">" + inner + "</u:" + op + "Response>" +
                "</s:Body></s:Envelope>",
                "text/xml; charset=\"utf-8\"");
        }

        private static StubResponse _fault(string message)
        {
            return StubResponse.Text(500,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><s:Fault>" +
                "<faultcode>s:Client</faultcode><faultstring>" + SecurityElement.Escape(message) + "</faultstring>" +
                "</s:Fault></s:Body></s:Envelope>",
                "text/xml; charset=\"utf-8\"");
        }
    }
}
