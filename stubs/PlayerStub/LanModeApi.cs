// Stand-in player (stubs/PlayerStub): the LAN mode API of an NMP or HMP, as LanModeAPI speaks it
// (ZennoLix/src/ZennoLix/FenraRia/DeviceControlDriver/LanModeAPI.cs): GET /login.html and
// /device.html, and POST /action/<name> for login, logout, ping, backup, setting, locale, passwd,
// mount, umount, umount2, format, filelist, upload, upload2, filedel, reload, upgrade and reboot.
// Every action but login and ping needs the session_id that login gives, and login gives one only
// for the right password (else 401).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Stubs.Player
{
    internal static class LanModeApi
    {
        public static StubResponse Handle(PlayerStub player, StubRequest request)
        {
            if (request.Method == "GET" && request.Path == "/login.html")
            {
                return StubResponse.Text(200, _login_page(player), "text/html");
            }
            if (request.Method == "GET" && request.Path == "/device.html")
            {
                if (!player.HasSession(request.QueryValue("session_id")))
                {
                    return StubResponse.Text(403, "No session");
                }
                string mode = player.Settings["mode"];
                return StubResponse.Text(200, "<HTML><BODY><FORM><TABLE>\n<TR><TH><INPUT type=\"radio\" name=\"mode\" value=\"" + mode + "\" checked></TH></TR>\n</TABLE></FORM></BODY></HTML>\n", "text/html");
            }
            if (!request.Path.StartsWith("/action/", StringComparison.Ordinal))
            {
                return null;
            }

            string action = request.Path.Substring("/action/".Length);
            if (action == "login")
            {
                Dictionary<string, string> form = request.Form();
                string name, password;
                form.TryGetValue("name", out name);
                form.TryGetValue("password", out password);
                if (name != "admin" || !player.CheckPassword(password))
                {
                    return StubResponse.Text(401, "<HTML><BODY>Login failed</BODY></HTML>", "text/html");
                }
                string sid = player.NewSession();
                return StubResponse.Text(200, "<HTML><BODY><a href=\"/index.html?session_id=" + sid + "\">continue</a></BODY></HTML>", "text/html");
            }
            if (action == "ping")
            {
                return StubResponse.Text(200, "pong");
            }

            string session = request.QueryValue("session_id");
            if (!player.HasSession(session))
            {
                return StubResponse.Text(403, "No session");
            }

            switch (action)
            {
                case "logout":
                    player.EndSession(session);
                    return StubResponse.Text(200, "bye");

                case "backup":
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (KeyValuePair<string, string> pair in player.Settings)
                        {
                            sb.Append(pair.Key).Append("='").Append(pair.Value).Append("'\n");
                        }
                        return StubResponse.Text(200, sb.ToString());
                    }

                case "setting":
                    player.ApplySettings(request.Form());
                    return StubResponse.Text(200, "ok");

                case "locale":
                    return StubResponse.Text(200, "ok");

                case "passwd":
                    {
                        Dictionary<string, string> form = request.Form();
                        string old_password, new_password, new_password_r;
                        form.TryGetValue("old_password", out old_password);
                        form.TryGetValue("new_password", out new_password);
                        form.TryGetValue("new_password_r", out new_password_r);
                        if (!player.CheckPassword(old_password) || new_password == null || new_password != new_password_r)
                        {
                            return StubResponse.Text(403, "Password not changed");
                        }
                        player.Password = new_password;
                        return StubResponse.Text(200, "ok");
                    }

                case "mount":
                case "umount":
                case "umount2":
                case "reload":
                    return StubResponse.Text(200, "ok");

                case "format":
                    foreach (string entry in Directory.GetFileSystemEntries(player.FilesFolder))
                    {
                        if (Directory.Exists(entry))
                        {
                            Directory.Delete(entry, true);
                        }
                        else
                        {
                            File.Delete(entry);
                        }
                    }
                    Directory.CreateDirectory(Path.Combine(player.FilesFolder, "media"));
                    return StubResponse.Text(200, "ok");

                case "filelist":
                    {
                        // dir is "//" for the root and "//media" below it; records are
                        // "NAME\n<D|F> <size>\n", ended by a line of dashes.
                        string relative = request.QueryValue("dir").Trim('/');
                        string folder = relative.Length == 0 ? player.FilesFolder : player.FullPath(relative);
                        if (folder == null || !Directory.Exists(folder))
                        {
                            return StubResponse.Text(404, "No such directory");
                        }
                        StringBuilder sb = new StringBuilder();
                        foreach (string dir in Directory.GetDirectories(folder))
                        {
                            sb.Append(Path.GetFileName(dir)).Append("\nD 0\n");
                        }
                        foreach (string file in Directory.GetFiles(folder))
                        {
                            sb.Append(Path.GetFileName(file)).Append("\nF ").Append(new FileInfo(file).Length.ToString(CultureInfo.InvariantCulture)).Append('\n');
                        }
                        sb.Append("---\n");
                        return StubResponse.Text(200, sb.ToString());
                    }

                case "upload":
                case "upload2":
                    {
                        StubPart file = _file0(request);
                        if (file == null)
                        {
                            return StubResponse.Text(400, "No file0");
                        }
                        player.DelayUpload();
                        string relative = request.QueryValue("dir").Trim('/');
                        player.SaveFile(relative.Length == 0 ? file.FileName : relative + "/" + file.FileName, file.Data, request.QueryValue("append") == "1");
                        return StubResponse.Text(200, "ok");
                    }

                case "filedel":
                    foreach (KeyValuePair<string, string> pair in request.Form())
                    {
                        string path = player.FullPath(pair.Value);
                        if (path != null && File.Exists(path))
                        {
                            File.Delete(path);
                        }
                    }
                    return StubResponse.Text(200, "ok");

                case "upgrade":
                    {
                        StubPart file = _file0(request);
                        if (file == null)
                        {
                            return StubResponse.Text(400, "No file0");
                        }
                        player.Upgrade(file.FileName, file.Data);
                        return StubResponse.Text(200, "Upgrading");
                    }

                case "reboot":
                    player.Restart(null);
                    return StubResponse.Text(200, "Rebooting");

                default:
                    return StubResponse.Text(404, "No such action: " + action);
            }
        }

        private static StubPart _file0(StubRequest request)
        {
            foreach (StubPart part in request.Multipart())
            {
                if (part.Name == "file0" && part.FileName != null)
                {
                    return part;
                }
            }
            return null;
        }

        /// <summary>
        /// The firmware and the clock each stand on a line of their own, as LanModeAPI's greedy
        /// patterns need.
        /// </summary>
        private static string _login_page(PlayerStub player)
        {
            return "<HTML><HEAD><TITLE>" + player.ModelName + "</TITLE></HEAD><BODY>\n" +
                "<TABLE>\n" +
                "<TR><TH>model:</TH><TD>" + player.ModelName + "</TD></TR>\n" +
                "<TR><TH>firmware:</TH><TD>" + player.FirmwareVersion + "</TD></TR>\n" +
                "<TR><TH>time:</TH><TD id=\"_elmDeviceTime\">" + DateTime.Now.ToString("M/d/yyyy h:mm:ss tt", new CultureInfo("en-US")) + "</TD></TR>\n" +
                "</TABLE>\n" +
                "<FORM method=\"post\" action=\"/action/login\"><INPUT type=\"password\" name=\"password\"></FORM>\n" +
                "</BODY></HTML>\n";
        }
    }
}
