// Stand-in player (stubs/PlayerStub): ADAPI 2.0 of an XMP-2200, as ZennoLix.Adapi20.Console.Adapter
// speaks it: POST /v2/oauth2/token (HTTP 400 for a wrong password), then with ?access_token=:
// files/new, files/<id> (multipart upload, optional "seek"), files/find, files/delete,
// app/settings/com.zennolix.console/update, app/start (GET and POST) and app/switch.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Player
{
    internal static class Adapi20
    {
        private const string g_UserData = "/user-data/";

        public static StubResponse Handle(PlayerStub player, StubRequest request)
        {
            if (!request.Path.StartsWith("/v2/", StringComparison.Ordinal))
            {
                return null;
            }
            string path = request.Path.Substring("/v2/".Length);

            if (path == "oauth2/token" && request.Method == "POST")
            {
                Dictionary<string, string> form = request.Form();
                string username, password;
                form.TryGetValue("username", out username);
                form.TryGetValue("password", out password);
                if (username != "admin" || !player.CheckPassword(password))
                {
                    return StubResponse.Json(400, "{\"error\":\"invalid_grant\",\"error_description\":\"Wrong user name or password.\"}");
                }
                JObject token = new JObject();
                token["access_token"] = player.NewSession();
                token["token_type"] = "Bearer";
                token["expires_in"] = "3600";
                return StubResponse.Json(200, token.ToString(Formatting.None));
            }
            if (!player.HasSession(request.QueryValue("access_token")))
            {
                return StubResponse.Json(401, "{\"error\":\"invalid_token\"}");
            }

            switch (path)
            {
                case "files/new":
                    {
                        Dictionary<string, string> form = request.Form();
                        string downloadPath = form.ContainsKey("downloadPath") ? form["downloadPath"] : string.Empty;
                        if (!downloadPath.StartsWith(g_UserData, StringComparison.Ordinal) || player.FullPath(downloadPath.Substring(g_UserData.Length)) == null)
                        {
                            return StubResponse.Json(400, "{\"error\":\"bad downloadPath\"}");
                        }
                        string relative = downloadPath.Substring(g_UserData.Length);
                        string id = _id(relative);
                        string modified = form.ContainsKey("modifiedDate") ? form["modifiedDate"] : string.Empty;
                        lock (player.Lock)
                        {
                            player.Uploads[id] = modified;
                        }
                        JObject file = new JObject();
                        file["id"] = id;
                        file["etag"] = string.Empty;
                        file["mimeType"] = form.ContainsKey("mimeType") ? form["mimeType"] : string.Empty;
                        file["createdDate"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffffffZ", CultureInfo.InvariantCulture);
                        file["modifiedDate"] = modified;
                        file["downloadPath"] = downloadPath;
                        file["fileSize"] = long.Parse(form.ContainsKey("fileSize") ? form["fileSize"] : "0", CultureInfo.InvariantCulture);
                        file["transferredSize"] = 0;
                        file["completed"] = false;
                        return StubResponse.Json(200, file.ToString(Formatting.None));
                    }

                case "files/find":
                    {
                        JArray items = new JArray();
                        foreach (string relative in player.ListFiles())
                        {
                            items.Add(_resource(player, relative));
                        }
                        JObject find = new JObject();
                        find["items"] = items;
                        return StubResponse.Json(200, find.ToString(Formatting.None));
                    }

                case "files/delete":
                    {
                        string id;
                        request.Form().TryGetValue("id", out id);
                        string relative = _relative(id);
                        string full = relative == null ? null : player.FullPath(relative);
                        if (full == null || !File.Exists(full))
                        {
                            return StubResponse.Json(404, "{\"error\":\"no such file\"}");
                        }
                        File.Delete(full);
                        return StubResponse.Json(200, "{}");
                    }

                case "app/settings/com.zennolix.console/update":
                    {
                        JObject body = JObject.Parse(request.BodyText);
                        return StubResponse.Json(200, new JObject(new JProperty("settings", body["settings"])).ToString(Formatting.None));
                    }

                case "app/start":
                    {
                        JObject app = new JObject();
                        app["packageName"] = "com.zennolix.player";
                        app["className"] = "com.zennolix.player.SmilActivity";
                        app["action"] = "android.intent.action.VIEW";
                        string uri;
                        if (request.Method == "POST" && request.Form().TryGetValue("uri", out uri))
                        {
                            player.PlayUri = uri;
                        }
                        app["uri"] = player.PlayUri;
                        app["type"] = string.Empty;
                        return StubResponse.Json(200, app.ToString(Formatting.None));
                    }

                case "app/switch":
                    return StubResponse.Json(200, "{}");
            }

            if (path.StartsWith("files/", StringComparison.Ordinal) && request.Method == "POST")
            {
                string id = path.Substring("files/".Length);
                string relative = _relative(id);
                if (relative == null || player.FullPath(relative) == null)
                {
                    return StubResponse.Json(404, "{\"error\":\"no such file\"}");
                }
                long seek = -1;
                StubPart data = null;
                foreach (StubPart part in request.Multipart())
                {
                    if (part.Name == "seek")
                    {
                        seek = long.Parse(part.Text, CultureInfo.InvariantCulture);
                    }
                    else if (part.Name == "file0")
                    {
                        data = part;
                    }
                }
                if (data == null)
                {
                    return StubResponse.Json(400, "{\"error\":\"no file0\"}");
                }
                player.DelayUpload();
                string full = player.FullPath(relative);
                if (seek >= 0 && File.Exists(full))
                {
                    using (FileStream fs = new FileStream(full, FileMode.Open, FileAccess.Write))
                    {
                        fs.SetLength(seek);
                    }
                    player.SaveFile(relative, data.Data, true);
                }
                else
                {
                    player.SaveFile(relative, data.Data, false);
                }
                string modified;
                lock (player.Lock)
                {
                    player.Uploads.TryGetValue(id, out modified);
                }
                DateTime time;
                if (modified != null && DateTime.TryParse(modified, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out time))
                {
                    File.SetLastWriteTimeUtc(full, time);
                }
                return StubResponse.Json(200, _resource(player, relative).ToString(Formatting.None));
            }
            return StubResponse.Json(404, "{\"error\":\"no such call\"}");
        }

        private static JObject _resource(PlayerStub player, string relative)
        {
            FileInfo info = new FileInfo(player.FullPath(relative));
            JObject file = new JObject();
            file["id"] = _id(relative);
            file["etag"] = string.Empty;
            file["mimeType"] = string.Empty;
            file["createdDate"] = info.CreationTimeUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffffffZ", CultureInfo.InvariantCulture);
            file["modifiedDate"] = info.LastWriteTimeUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffffffZ", CultureInfo.InvariantCulture);
            file["downloadPath"] = g_UserData + relative;
            file["fileSize"] = info.Length;
            file["transferredSize"] = info.Length;
            file["completed"] = true;
            return file;
        }

        /// <summary>
        /// A file's id is its path below /user-data/ in hex, so it stays the same across restarts.
        /// </summary>
        private static string _id(string relative)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(relative))
            {
                sb.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        private static string _relative(string id)
        {
            if (id == null || id.Length == 0 || id.Length % 2 != 0)
            {
                return null;
            }
            try
            {
                byte[] bytes = new byte[id.Length / 2];
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = byte.Parse(id.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }
                return Encoding.UTF8.GetString(bytes);
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}
