/*
 * Controls a networked media player of type NMP or HMP over its HTTP interface. Connect posts the
 * account and password to the login action and keeps the returned session id. Every later action
 * except login and ping is a form POST to /action/<name> that carries that id, built by _uri and
 * sent through _send_request. Storage work goes through BeginAccessStorage, which mounts, lists
 * files recursively, checks the media folder and the player mode, and probes for resumable upload
 * before any delete or upload. The status, configuration, session id and request timeout fields
 * are shared by all methods; several methods raise the timeout for one request and then restore
 * it. In most public methods a failed step throws a bare Exception inside the try, and the catch
 * turns it into a logout (and an unmount where storage was in use) and a false result.
 */
using ZennoLix.Panda;
using ZennoLix.Panda.Task;
using ZennoLix.Device;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using System.Timers;

namespace ZennoLix.FenraRia.DeviceControlDriver
{
    /// <summary>
    /// Implements the DeviceControl members for a player reached over the LAN, keeping the player's
    /// identity, the live status and the last fetched configuration in the three instance fields
    /// returned by the properties below.
    /// </summary>
    public class LanModeAPI : DeviceControl
    {
        private DeviceInformation m_Information = new DeviceInformation();
        private DeviceStatus m_Status = new DeviceStatus();
        private DeviceConfiguration m_Configuration = new DeviceConfiguration();
        private String m_SessionId = String.Empty;
        /// <summary>
        /// Request timeout in milliseconds. It is used for ordinary requests, as the read/write
        /// timeout of uploads and as the limit on each streamed write. Mount, unmount, format, ping
        /// and delete temporarily replace it and then put the saved value back.
        /// </summary>
        private int m_HttpWebRequestTimeout = 5000;

        public override DeviceInformation Information { get { return m_Information; } }
        public override DeviceStatus Status { get { return m_Status; } }
        public override DeviceConfiguration Configuration { get { return m_Configuration; } }

        /// <summary>
        /// Upper bound on file0..fileN pairs posted in one filedel request; DeleteFiles sends a
        /// batch each time this many files have been collected.
        /// </summary>
        private const int m_DeviceUpnpMaxNameValueCount = 50;
        /// <summary>
        /// Minimum timeout for mount and unmount requests: 15 000 ms.
        /// </summary>
        private const int m_ActionMountTimeout = 1000 * 15;
        /// <summary>
        /// Ping uses this both as its request timeout and as the pause between tries.
        /// </summary>
        private const int m_ActionPingTimeout = 1000 * 2;
        /// <summary>
        /// FetchStatus flags an NMP as configurable only when its firmware is at least this
        /// version; the HMP threshold below works the same way.
        /// </summary>
        private static readonly DeviceVersion m_NMPConfigurableVer = new DeviceVersion("1.5.6.r6");
        private static readonly DeviceVersion m_HMPConfigurableVer = new DeviceVersion("2.2.2.r10");
        private const int m_ActionFormatTimeout = 1000 * 15;

        /// <summary>
        /// Returns the firmware threshold for the device type. Any type other than NMP or HMP gets
        /// a fixed very high version.
        /// </summary>
        public override DeviceVersion RequiredConfigurableVersion
        {
            get
            {
                if (Information.Type == DeviceType.NMP)
                {
                    return m_NMPConfigurableVer;
                }
                else if (Information.Type == DeviceType.HMP)
                {
                    return m_HMPConfigurableVer;
                }
                else
                {
                    return new DeviceVersion("9999.0.0.0");
                }
            }
        }

        /// <summary>
        /// On finalization, unmounts storage that is still flagged accessible and logs out a
        /// session still flagged connected. Both are HTTP requests sent from the finalizer thread.
        /// </summary>
        ~LanModeAPI()
        {
            if (this.m_Status.StorageAccessible == State.Available)
            {
                PostAccessStorage();
            }

            if (this.m_Status.Connected == State.Available)
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Prepares the player's storage for file work. It connects, mounts, lists every file and
        /// requires a directory named media somewhere in the listing. It then requires the player
        /// mode to be conductor and probes for resumable upload. When storage is already flagged
        /// accessible it returns true without contacting the player again. Any failed step
        /// unmounts, logs out and returns false.
        /// </summary>
        public override bool BeginAccessStorage()
        {
            if (!Connect())
            {
                return false;
            }

            if (m_Status.StorageAccessible == State.Available)
            {
                return true;
            }

            try
            {
                if (!_action_mount())
                {
                    throw new Exception();
                }

                if (!_action_filelist())
                {
                    throw new Exception();
                }

                // The listing is recursive, so a directory named media at any depth passes this
                // check.
                bool flgContainMedia = false;
                foreach (DeviceFile f in m_Status.Storage.FileList)
                {
                    if ((f.Type == FileType.Directory) && (f.FileName == "media"))
                    {
                        flgContainMedia = true;
                    }
                }

                // Without a media directory an NMP gets a format request and the steps continue,
                // while any other type fails at once.
                if (!flgContainMedia)
                {
                    if (m_Information.Type == DeviceType.NMP)
                    {
                        if (!_action_format_nmp())
                        {
                            throw new Exception();
                        }
                    }
                    else
                    {
                        throw new Exception();
                    }
                }

                // When the configuration backup cannot be read, the mode is scraped from
                // device.html instead. If that page cannot be fetched or the pattern does not
                // match, the mode check is skipped and setup continues.
                if (!FetchConfig())
                {
                    string responseValue = String.Empty;
                    HttpStatusCode responseHTTPStatusCode = 0;
                    if (_send_request("http://" + m_Information.Host + ":" + m_Information.Port + "/device.html?session_id=" + m_SessionId, String.Empty, "GET", ref responseValue, ref responseHTTPStatusCode))
                    {
                        // Captures the value of the mode radio input that carries the checked
                        // attribute; any value other than conductor aborts setup.
                        string reg = "<TH><INPUT\\stype=\"radio\"\\sname=\"mode\"\\svalue=\"(\\S+)\"\\schecked";
                        Match m = Regex.Match(responseValue, reg);
                        if (m.Success)
                        {
                            if (m.Groups[1].Value != "conductor")
                            {
                                throw new Exception();
                            }
                        }
                    }
                }
                else
                {
                    // The mode key comes from the backup parsed by FetchConfig, e.g. the line
                    // mode='conductor' stores conductor under mode.
                    if (m_Configuration.GetCustom("mode") != "conductor")
                    {
                        throw new Exception();
                    }
                }

                // Sets UploadResumable only when an empty test upload through upload2 succeeds;
                // its return value does not affect this method's result.
                _is_upload_resumable();

                // _action_mount already set this flag; it is set again here after all checks
                // passed, and the catch below clears it through PostAccessStorage on failure.
                m_Status.StorageAccessible = State.Available;

                return true;
            }
            catch
            {
                PostAccessStorage();
                Disconnect();
                return false;
            }
        }

        /// <summary>
        /// Posts the old password and the new one twice as URL-escaped form values. Only after the
        /// player answers 200 does the stored password change, so later logins use the new one.
        /// </summary>
        public override bool ChangePassword(string NewPassword)
        {
            if (!Connect())
            {
                return false;
            }

            HttpStatusCode status = HttpStatusCode.BadRequest;
            try
            {
                status = _send_getStatusCode(_uri("passwd"), "old_password=" + _form_value(m_Information.Password) + "&new_password=" + _form_value(NewPassword) + "&new_password_r=" + _form_value(NewPassword));
                if (status != HttpStatusCode.OK)
                {
                    throw new Exception();
                }

                m_Information.Password = NewPassword;
                return true;
            }
            catch
            {
                Disconnect();
                return false;
            }
        }

        /// <summary>
        /// Logs in and stores the session id that _uri adds to later requests. Only HMP and NMP are
        /// supported. If the connected flag is already set, it returns true without any request.
        /// Otherwise cached status and configuration are cleared before logging in.
        /// </summary>
        public override bool Connect()
        {
            if ((Information.Type != DeviceType.HMP) && (Information.Type != DeviceType.NMP))
            {
                return false;
            }

            if (m_Status.Connected == State.Available)
            {
                return true;
            }

            try
            {
                HttpStatusCode status = HttpStatusCode.BadRequest;

                m_Status.Reset();
                m_Configuration.Clear();

                string post_string = "name=" + _form_value(m_Information.Account) + "&password=" + _form_value(m_Information.Password) + "&_redir=";
                string response = String.Empty;
                // Success here means the login request completed without an exception; the status
                // code itself is not checked.
                if (_send_request(_uri("login"), post_string, "POST", ref response, ref status))
                {
                    String SessionId = "session_id";
                    // Example: a response containing ?session_id=ab12" gives a substring starting
                    // at session_id. The first quote is at index 15, and Substring(11, 15 - 10 -
                    // 1) yields ab12. A match at index 0 is ignored, and if no match is found the
                    // previous id is kept.
                    int iSessionId = response.IndexOf(SessionId);
                    if (iSessionId > 0)
                    {
                        String sSessionId = response.Substring(iSessionId);
                        int iSessionIdEnd = sSessionId.IndexOf('\"');
                        // Skips the name plus one separator character. If no quote follows, the
                        // negative length throws, and the catch logs out and returns false.
                        m_SessionId = sSessionId.Substring(SessionId.Length + 1, iSessionIdEnd - SessionId.Length - 1);
                    }
                    m_Status.Connected = State.Available;

                    return true;
                }
                else
                {
                    throw new Exception();
                }
            }
            catch
            {
                Disconnect();
                return false;
            }
        }

        /// <summary>
        /// Deletes the given entries that are files, in batches of up to 50 per filedel request. A
        /// failed batch marks the result false but later batches are still sent. Directory entries
        /// in the list are skipped.
        /// </summary>
        public override bool DeleteFiles(List<DeviceFile> Files)
        {
            if (!BeginAccessStorage())
            {
                return false;
            }

            try
            {

                String arg1 = String.Empty;
                bool flgFail = false;
                int iSplitIndex = 0;
                // Allows 1000 ms per listed entry when that exceeds the current timeout. For
                // example, 120 entries give 120 000 ms and are sent as batches of 50, 50 and 20.
                int iMaxFileNumber = (Files.Count * 1000);
                int iHttpWebRequestTimeout_Backup = m_HttpWebRequestTimeout;
                if (iMaxFileNumber > iHttpWebRequestTimeout_Backup)
                {
                    m_HttpWebRequestTimeout = iMaxFileNumber;
                }

                foreach (DeviceFile f in Files)
                {
                    if (f.Type == FileType.File)
                    {
                        if (iSplitIndex > 0)
                        {
                            arg1 += "&";
                        }

                        // Builds file0=/media/a.mp4&file1=... in the request body, numbering from
                        // zero within each batch.
                        arg1 += "file" + iSplitIndex.ToString() + "=" + f.Directory + "/" + f.FileName;
                        iSplitIndex++;
                    }

                    // Checked after every entry, so a batch goes out as soon as the 50th file is
                    // added.
                    if (iSplitIndex == m_DeviceUpnpMaxNameValueCount)
                    {
                        HttpStatusCode Httc = _send_getStatusCode(_uri("filedel"), arg1);
                        if (Httc != HttpStatusCode.OK)
                        {
                            flgFail = true;
                        }
                        arg1 = String.Empty;
                        iSplitIndex = 0;
                    }
                }

                // Sends the last partial batch, e.g. the final 20 of 120 files.
                if (iSplitIndex > 0)
                {
                    HttpStatusCode Httc = _send_getStatusCode(_uri("filedel"), arg1);
                    if (Httc != HttpStatusCode.OK)
                    {
                        flgFail = true;
                    }
                }

                m_HttpWebRequestTimeout = iHttpWebRequestTimeout_Backup;

                if (flgFail)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch
            {
                PostAccessStorage();
                Disconnect();
                return false;
            }
        }

        /// <summary>
        /// Clears cached status and configuration before the logout request, so local state is
        /// reset even when the player is unreachable. Returns whether the logout answered 200.
        /// </summary>
        public override bool Disconnect()
        {
            try
            {
                m_Status.Reset();
                m_Configuration.Clear();
                return _send_getStatusCode(_uri("logout")) == HttpStatusCode.OK;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces the cached configuration with the player's full backup. A non-200 answer
        /// returns false and stays connected, while an exception logs out.
        /// </summary>
        public override bool FetchConfig()
        {
            if (!Connect())
            {
                return false;
            }

            try
            {
                m_Configuration.Clear();

                HttpStatusCode status = HttpStatusCode.BadRequest;
                String response = String.Empty;

                // select=all goes into the query string and the body is empty; status starts
                // nonzero so _send_request fills it in.
                _send_request(_uri("backup", "select=all"), String.Empty, "POST", ref response, ref status);
                if (status != HttpStatusCode.OK)
                {
                    return false;
                }

                String[] responseSplit = response.Split('\n');


                foreach (String s in responseSplit)
                {
                    // Greedy groups split each line at its last =' pair. For example,
                    // mode='conductor' gives mode and conductor, and a trailing carriage return
                    // after the closing quote still matches. Lines without the pattern are
                    // ignored.
                    Match config = Regex.Match(s, "(.*)='(.*)'");
                    if (config.Success)
                    {
                        m_Configuration.SetCustom(config.Groups[1].Value, (String)config.Groups[2].Value);
                    }
                }

                return true;
            }
            catch
            {
                Disconnect();
                return false;
            }
        }

        /// <summary>
        /// Uploads the firmware file as multipart data to the upgrade action under its local file
        /// name. On success it logs out, so the next call must log in again. A failed upload
        /// returns false but keeps the session.
        /// </summary>
        public override bool FirmwareUpgrade(string Firmware)
        {
            if (!Connect())
            {
                return false;
            }

            try
            {
                {
                    if (_action_upload(Firmware, _uri("upgrade"), Path.GetFileName(Firmware)))
                    {
                        Disconnect();
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch
            {
                Disconnect();
                return false;
            }
        }

        /// <summary>
        /// Asks the player to reboot and on a 200 answer clears the cached status and
        /// configuration; any other answer logs out and returns false.
        /// </summary>
        public override bool Reboot()
        {
            if (!Connect())
            {
                return false;
            }

            try
            {
                if (_send_getStatusCode(_uri("reboot")) != HttpStatusCode.OK)
                {
                    throw new Exception();
                }

                m_Status.Reset();
                m_Configuration.Clear();

                return true;
            }
            catch
            {
                Disconnect();
                return false;
            }
        }

        /// <summary>
        /// Refreshes common status first because only that sets the Configurable flag. It then
        /// posts the configuration's query string to the setting action, resyncs the clock when a
        /// time zone is part of it, and re-reads the configuration so the cache shows what the
        /// player accepted.
        /// </summary>
        public override bool SubmitConfig(DeviceConfiguration Config)
        {
            if (!FetchStatus(StatusType.Common))
            {
                return false;
            }

            if (m_Status.Configurable == State.NotAvailable)
            {
                return false;
            }

            bool flgChangeTimeZone = false;

            try
            {
                string query = Config.ToQueryString();
                // An empty query means nothing changed, so nothing is sent and the result is
                // success.
                if (query.Length == 0)
                {
                    return true;
                }

                // This is a plain substring test on the whole query, so the text timezone anywhere
                // in it triggers the clock resync.
                if (query.Contains(GeneralConfigNames.timezone.ToString()))
                {
                    flgChangeTimeZone = true;
                }

                if (HttpStatusCode.OK != _send_getStatusCode(_uri("setting"), query))
                {
                    throw new Exception();
                }

                if (flgChangeTimeZone)
                {
                    if (!SyncTimeUtc())
                    {
                        throw new Exception();
                    }
                }

                if (!FetchConfig())
                {
                    throw new Exception();
                }

                return true;
            }
            catch
            {
                // Drops the cached configuration as well as the session, since the player may have
                // applied part of the change.
                m_Configuration.Clear();
                Disconnect();
                return false;
            }
        }



        /// <summary>
        /// Refreshes part of the status. Common reads the device time, reloads the configuration
        /// and sets the configurable flag from the firmware version. Storage mounts and reloads the
        /// recursive file list. AllStatus does both. Any failed step logs out and returns false.
        /// </summary>
        public override bool FetchStatus(StatusType Type)
        {
            if (!Connect())
            {
                return false;
            }



            try
            {
                if ((Type == StatusType.Common) || (Type == StatusType.AllStatus))
                {
                    if (!_action_getime())
                    {
                        throw new Exception();
                    }

                    if (!FetchConfig())
                    {
                        throw new Exception();
                    }

                    // These checks only ever set Configurable to Available; they never set it
                    // back.
                    if ((m_Information.Type == DeviceType.NMP) && (m_Information.FirmwareVersion >= m_NMPConfigurableVer))
                    {
                        m_Status.Configurable = State.Available;
                    }

                    if ((m_Information.Type == DeviceType.HMP) && (m_Information.FirmwareVersion >= m_HMPConfigurableVer))
                    {
                        m_Status.Configurable = State.Available;
                    }
                }

                if ((Type == StatusType.Storage) || (Type == StatusType.AllStatus))
                {
                    if (!_action_mount())
                    {
                        throw new Exception();
                    }

                    if (!_action_filelist())
                    {
                        throw new Exception();
                    }
                }
            }
            catch
            {
                Disconnect();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks in the cached file list for a file matching the local file by name and byte size.
        /// The name is compared case-insensitively, and the directory is not compared. When
        /// devicefile is given, its FileName is used instead of the local name. Returns the first
        /// match, or null on no match or on any I/O error, such as a missing local file.
        /// </summary>
        public override DeviceFile FindFile(string LocalFilePath, DeviceFile devicefile)
        {
            try
            {
                using (FileStream fileStream = File.Open(LocalFilePath, FileMode.Open, FileAccess.Read))
                {
                    String FileName = Path.GetFileName(LocalFilePath);

                    if (devicefile != null)
                    {
                        FileName = devicefile.FileName;
                    }
                    long FileSize = fileStream.Length;
                    DateTime LastModifyTime = File.GetLastWriteTimeUtc(LocalFilePath);
                    foreach (DeviceFile f in Status.Storage.FileList)
                    {
                        if ((f.Type == FileType.File) && f.FileName.Equals(FileName, StringComparison.OrdinalIgnoreCase) && (f.Size == FileSize))
                        {
                            return f;
                        }
                    }
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Fills DeleteFiles with every cached entry, directories included, that is not kept. An
        /// entry is kept when its name starts with playlist or fw_error, ignoring case, or equals
        /// some content's FileName or ShortFileName exactly. Because the keep test sits inside the
        /// content loop, a schedule with no contents keeps nothing.
        /// </summary>
        public override bool GetDeleteList(Schedule ScheduleObject, List<DeviceFile> DeleteFiles)
        {
            try
            {
                DeleteFiles.Clear();
                foreach (DeviceFile f in m_Status.Storage.FileList)
                {
                    bool flgMatch = false;
                    foreach (KeyValuePair<string, Content> kvpContent in ScheduleObject.ContentInfo.GetAllContents())
                    {
                        if (f.FileName.StartsWith("playlist", StringComparison.OrdinalIgnoreCase)
                            || f.FileName.StartsWith("fw_error", StringComparison.OrdinalIgnoreCase)
                            || f.FileName == kvpContent.Value.FileName || (f.FileName == kvpContent.Value.ShortFileName))
                        {
                            flgMatch = true;
                            break;
                        }
                    }

                    if (!flgMatch)
                    {
                        DeleteFiles.Add(f);
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the map from local path to device target for a schedule. It exports playlist
        /// files into TemporaryFolder under fresh GUID names and adds the error image for
        /// non-looping schedules. It then adds each content file that FindFile does not already see
        /// on the device. Any exception, such as a duplicate local path rejected by Dictionary.Add,
        /// clears the map and returns false.
        /// </summary>
        public override bool GetUploadList(Schedule ScheduleObject, string TemporaryFolder, Dictionary<string, DeviceFile> UploadFiles)
        {
            try
            {
                UploadFiles.Clear();

                ZennoLix.Panda.Translator.ScheduleTranslator PlaylistFactory = new ZennoLix.Panda.Translator.ScheduleTranslator(ScheduleObject);
                PlaylistFactory.initilize_translator();

                // A looping schedule uploads only the playlists: PLAYLIST from index 0 on an NMP,
                // and PLAYLIST.0 to PLAYLIST.3 from indices 0 to 3 on any other type.
                if (ScheduleObject.GetMetaValue("_shceduleMode").ToLower().Equals("looping"))
                {
                    if (m_Information.Type == DeviceType.NMP)
                    {
                        PlaylistFactory.GeneratePlaylist("NMP");

                        String TemporaryPlaylistPath = Path.Combine(TemporaryFolder, Guid.NewGuid().ToString());
                        PlaylistFactory.ExportPlaylist(0, TemporaryPlaylistPath);
                        DeviceFile PlaylistDevice = new DeviceFile();
                        PlaylistDevice.FileName = "PLAYLIST";
                        PlaylistDevice.Directory = "/";
                        UploadFiles.Add(TemporaryPlaylistPath, PlaylistDevice);
                    }
                    else
                    {
                        PlaylistFactory.GeneratePlaylist("HMP");

                        for (int i = 0; i < 4; ++i)
                        {
                            String TemporaryPlaylistPath = Path.Combine(TemporaryFolder, Guid.NewGuid().ToString());
                            PlaylistFactory.ExportPlaylist(i, TemporaryPlaylistPath);
                            DeviceFile PlaylistDevice = new DeviceFile();
                            PlaylistDevice.FileName = "PLAYLIST." + i;
                            PlaylistDevice.Directory = "/";
                            UploadFiles.Add(TemporaryPlaylistPath, PlaylistDevice);
                        }
                    }
                }
                else
                {

                    // Other schedules upload two files per playlist. For an NMP these are a
                    // feature-check file named PLAYLIST that is given PLAYLIST.0 and fw_error.jpg,
                    // plus the real playlist as PLAYLIST.0.
                    if (m_Information.Type == DeviceType.NMP)
                    {
                        PlaylistFactory.GeneratePlaylist("NMP");

                        String TemporaryPlaylistPath = Path.Combine(TemporaryFolder, Guid.NewGuid().ToString());
                        PlaylistFactory.ExportFeatureCheckPlaylist(TemporaryPlaylistPath, "PLAYLIST.0", "fw_error.jpg");
                        DeviceFile PlaylistDevice = new DeviceFile();
                        PlaylistDevice.FileName = "PLAYLIST";
                        PlaylistDevice.Directory = "/";
                        UploadFiles.Add(TemporaryPlaylistPath, PlaylistDevice);

                        TemporaryPlaylistPath = Path.Combine(TemporaryFolder, Guid.NewGuid().ToString());
                        PlaylistFactory.ExportPlaylist(0, TemporaryPlaylistPath);
                        PlaylistDevice = new DeviceFile();
                        PlaylistDevice.FileName = "PLAYLIST.0";
                        PlaylistDevice.Directory = "/";
                        UploadFiles.Add(TemporaryPlaylistPath, PlaylistDevice);
                    }
                    else
                    {
                        PlaylistFactory.GeneratePlaylist("HMP");

                        for (int i = 0; i < 4; ++i)
                        {

                            String TemporaryPlaylistPath = Path.Combine(TemporaryFolder, Guid.NewGuid().ToString());
                            // For each of the four indices, the feature-check file PLAYLIST.i is
                            // given PLAYLIST.i.0. Only index 0 is given fw_error.jpg; the others
                            // get an empty name.
                            PlaylistFactory.ExportFeatureCheckPlaylist(TemporaryPlaylistPath, "PLAYLIST." + i + ".0", i == 0 ? "fw_error.jpg" : string.Empty);
                            DeviceFile PlaylistDevice = new DeviceFile();
                            PlaylistDevice.FileName = "PLAYLIST." + i;
                            PlaylistDevice.Directory = "/";
                            UploadFiles.Add(TemporaryPlaylistPath, PlaylistDevice);

                            TemporaryPlaylistPath = Path.Combine(TemporaryFolder, Guid.NewGuid().ToString());
                            PlaylistFactory.ExportPlaylist(i, TemporaryPlaylistPath);
                            PlaylistDevice = new DeviceFile();
                            PlaylistDevice.FileName = "PLAYLIST." + i + ".0";
                            PlaylistDevice.Directory = "/";
                            UploadFiles.Add(TemporaryPlaylistPath, PlaylistDevice);
                        }
                    }


                    //add error image
                    DeviceFile deviceFile = new DeviceFile();
                    deviceFile.FileName = "fw_error.jpg";
                    deviceFile.Directory = "/media";

                    // The error image is read from AppData\images under the application's base
                    // directory and goes into /media on the device.
                    UploadFiles.Add(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppData\\images\\fw_error.jpg"), deviceFile);
                }

                foreach (var kvpContent in ScheduleObject.ContentInfo.GetAllContents())
                {
                    DeviceFile matchContentFile = null;

                    string localPath = kvpContent.Value.FilePath;
                    // Contents without a local path are skipped.
                    if (localPath.Length == 0)
                    {
                        continue;
                    }

                    // On an NMP the device copy is looked up and stored under ShortFileName; on
                    // other types the local file name is used for the lookup and FileName for the
                    // upload.
                    if (m_Information.Type == DeviceType.NMP)
                    {
                        DeviceFile deviceFile = new DeviceFile();
                        deviceFile.FileName = kvpContent.Value.ShortFileName;
                        deviceFile.Directory = "/media";
                        matchContentFile = FindFile(localPath, deviceFile);
                    }
                    else
                    {
                        matchContentFile = FindFile(localPath, null);
                    }

                    if (matchContentFile == null)
                    {
                        matchContentFile = new DeviceFile();

                        if (m_Information.Type == DeviceType.NMP)
                        {
                            matchContentFile.FileName = kvpContent.Value.ShortFileName;
                        }
                        else
                        {
                            matchContentFile.FileName = kvpContent.Value.FileName;
                        }

                        matchContentFile.Directory = "/media";
                        UploadFiles.Add(localPath, matchContentFile);
                    }
                }

                return true;
            }
            catch
            {
                UploadFiles.Clear();
                return false;
            }
        }

        /// <summary>
        /// Checks reachability with up to three ping requests, each limited to 2000 ms with a 2000
        /// ms pause after every failed try, including the third. The worst case is about 12 s. Ping
        /// needs no session id, so it works before login.
        /// </summary>
        public override bool Ping()
        {
            int HttpWebRequestTimeout_Backup = m_HttpWebRequestTimeout;
            int retry_number = 3;
            m_HttpWebRequestTimeout = m_ActionPingTimeout;
            try
            {
                HttpStatusCode status = HttpStatusCode.BadRequest;

                for (int i = 0; i < retry_number; ++i)
                {
                    status = _send_getStatusCode(_uri("ping"));
                    if (status == HttpStatusCode.OK)
                    {
                        break;
                    }

                    if (i < retry_number)
                    {
                        Thread.Sleep(m_ActionPingTimeout);
                    }
                }

                m_HttpWebRequestTimeout = HttpWebRequestTimeout_Backup;
                return status == HttpStatusCode.OK;
            }
            catch
            {
                m_HttpWebRequestTimeout = HttpWebRequestTimeout_Backup;
                Disconnect();
                return false;
            }
        }

        /// <summary>
        /// NMP players get no request and always report success. Other types are asked to reload
        /// with force=1.
        /// </summary>
        public override bool Play()
        {
            if (Information.Type == DeviceType.NMP)
            {
                return true;
            }

            if (!Connect())
            {
                return false;
            }

            try
            {
                HttpStatusCode status = HttpStatusCode.BadRequest;
                status = _send_getStatusCode(_uri("reload", "force=1"));
                if (status == HttpStatusCode.OK)
                {
                    return true;
                }
                else
                {
                    throw new Exception();
                }
            }
            catch
            {
                Disconnect();
                return false;
            }
        }

        /// <summary>
        /// Unmounts storage with umount on an NMP and umount2 otherwise. The accessible flag is
        /// cleared before the request, so it stays cleared even if the unmount fails.
        /// </summary>
        public override bool PostAccessStorage()
        {
            string ActionString = Information.Type == DeviceType.NMP ? "umount" : "umount2";
            m_Status.StorageAccessible = State.NotAvailable;

            try
            {
                int HttpWebRequestTimeout_Backup = m_HttpWebRequestTimeout;
                if (HttpWebRequestTimeout_Backup < m_ActionMountTimeout)
                {
                    m_HttpWebRequestTimeout = m_ActionMountTimeout;
                }

                HttpStatusCode status = HttpStatusCode.BadRequest;
                status = _send_getStatusCode(_uri(ActionString));

                m_HttpWebRequestTimeout = HttpWebRequestTimeout_Backup;

                return status == HttpStatusCode.OK;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the current UTC time with the tzcode and timezone values from a fresh
        /// configuration read. The time is month/day/year hour:minute:second without zero padding,
        /// so 9 minutes 5 seconds past the hour appears as 9:5.
        /// </summary>
        public override bool SyncTimeUtc()
        {
            if (!Connect())
            {
                return false;
            }

            if (!FetchConfig())
            {
                return false;
            }

            String postString = String.Empty;


            DateTime now = DateTime.Now.ToUniversalTime();

            postString = "time=" + now.Month + "/" + now.Day + "/" + now.Year + " " + now.Hour + ":" + now.Minute + ":" + now.Second + "&tzcode=" + m_Configuration.Get(GeneralConfigNames.tzcode) + "&timezone=" + m_Configuration.Get(GeneralConfigNames.timezone);
            if (_send_getStatusCode(_uri("locale"), postString) == HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                Disconnect();
                return false;
            }
        }

        /// <summary>
        /// Uploads one file after storage setup. If the first attempt fails, a resumable upload is
        /// tried when the caller asked for it and the probe found upload2 working; otherwise plain
        /// retries are tried. A final failure unmounts and logs out.
        /// </summary>
        public override bool Upload(string SourceFilePath, DeviceFile DestinationFile, bool Resumable)
        {
            if (!BeginAccessStorage())
            {
                return false;
            }

            bool bUploadResult = false;

            bUploadResult = _upload(SourceFilePath, DestinationFile);

            if (!bUploadResult)
            {
                if (Resumable && (m_Status.UploadResumable == State.Available))
                {
                    bUploadResult = _continue_upload(SourceFilePath, DestinationFile);
                }
                else
                {
                    bUploadResult = _tryagain_upload(SourceFilePath, DestinationFile);
                }
            }

            if (!bUploadResult)
            {
                PostAccessStorage();
                Disconnect();
            }

            return bUploadResult;
        }

        /// <summary>
        /// Polls after a reboot at 10 s, 20 s, 30 s and so on from the start, for up to 99 slots,
        /// and returns the result of Connect once a ping succeeds. A slot whose time has already
        /// passed is skipped. For example, MaxSeconds 45 allows a failed ping at 50 s and then
        /// returns false, because 50 exceeds 45.
        /// </summary>
        public override bool WaitReboot(int MaxSeconds)
        {
            DateTime StartTime = DateTime.Now;
            for (int iRetry = 1; iRetry < 100; ++iRetry)
            {
                DateTime Delay = StartTime + new TimeSpan(0, 0, 10 * iRetry);
                TimeSpan RemainingTime = Delay - DateTime.Now;
                if (RemainingTime >= TimeSpan.Zero)
                {
                    Thread.Sleep(RemainingTime);
                    if (Ping())
                    {
                        return Connect();
                    }

                    if ((Delay - StartTime).TotalSeconds > MaxSeconds)
                    {
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the firmware version from the unauthenticated login page; no other field is filled
        /// here.
        /// </summary>
        public override bool FetchInformation()
        {
            try
            {
                {
                    String responseBody = String.Empty;
                    HttpStatusCode responseStatus = 0;
                    if (_send_request("http://" + m_Information.Host + ":" + m_Information.Port + "/login.html", String.Empty, "GET", ref responseBody, ref responseStatus))
                    {
                        // Captures the table cell after firmware: containing at least three dots,
                        // e.g. 1.5.6.r6 from <TD>1.5.6.r6</TD>. A missing match counts as failure.
                        string reg = "<TR><TH>firmware:<\\/TH><TD>(.*\\..*\\..*\\..*)<\\/TD><\\/TR>";
                        Match m = Regex.Match(responseBody, reg);
                        if (m.Success)
                        {
                            m_Information.FirmwareVersion = new DeviceVersion(m.Groups[1].Value);
                        }
                        else
                        {
                            throw new Exception();
                        }
                    }
                    else
                    {
                        throw new Exception();
                    }

                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        private HttpStatusCode _send_getStatusCode(String URI)
        {
            return _send_getStatusCode(URI, String.Empty);
        }

        /// <summary>
        /// Null becomes an empty value; everything else is percent-escaped for the form body.
        /// </summary>
        private static string _form_value(string value)
        {
            return value == null ? String.Empty : Uri.EscapeDataString(value);
        }

        private String _uri(String action)
        {
            return _uri(action, String.Empty);
        }

        private String _uri(String action, string arg)
        {
            String uri = "http://" + m_Information.Host + ":" + m_Information.Port + "/action/" + action;

            switch (action)
            {
                case "login":
                case "ping":
                    {
                        break;
                    }

                default:
                    {
                        uri += "?session_id=" + m_SessionId;
                        if (arg.Length > 0)
                        {
                            uri += "&";
                        }
                        break;
                    }
            }


            if (arg.Length > 0)
            {
                uri += arg;
            }

            return uri;
        }


        /// <summary>
        /// Posts postString and returns only the status code. The response body is not read because
        /// response starts as null. When no response arrives at all, the result stays BadRequest,
        /// so callers treat anything but OK as failure.
        /// </summary>
        private HttpStatusCode _send_getStatusCode(String URI, String postString)
        {
            HttpStatusCode status = HttpStatusCode.BadRequest;
            String response = null;
            _send_request(URI, postString, "POST", ref response, ref status);
            return status;
        }

        /// <summary>
        /// Sends one form request over HTTP/1.0 with keep-alive and the proxy off, using the
        /// current timeout field. By convention a response_body of null means the caller does not
        /// want the body. A status of 0 means the caller does not want the code, except on a
        /// WebException that carries a response. Returns true only when a response arrived without
        /// an exception, so a 404 yields false together with its status code.
        /// </summary>
        private bool _send_request(string URI, string post_string, string method, ref string response_body, ref HttpStatusCode response_status_code)
        {
            bool flgResult = false;
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            byte[] post_data = null;

            try
            {
                request = (HttpWebRequest)WebRequest.Create(URI);
                request.Proxy = null;
                request.Timeout = m_HttpWebRequestTimeout;
                request.Method = method;
                request.ContentType = "application/x-www-form-urlencoded";
                request.KeepAlive = false;
                request.ProtocolVersion = HttpVersion.Version10;

                // An empty post string sends no body and no Content-Length.
                if (post_string.Length > 0)
                {
                    post_data = Encoding.UTF8.GetBytes(post_string);
                }

                if (post_data != null)
                {
                    request.ContentLength = post_data.Length;
                    using (Stream send_stream = request.GetRequestStream())
                    {
                        send_stream.Write(post_data, 0, post_data.Length);
                    }
                }

                response = (HttpWebResponse)request.GetResponse();
                if (response_status_code != 0)
                {
                    response_status_code = response.StatusCode;
                }

                if (response_body != null)
                {
                    using (Stream receive_stream = response.GetResponseStream())
                    {
                        using (StreamReader responseReader = new StreamReader(receive_stream, Encoding.UTF8))
                        {
                            response_body = responseReader.ReadToEnd();
                        }
                    }
                }

                flgResult = true;
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    // Error replies such as 404 surface here as WebException, so their code is
                    // reported even when the caller passed 0.
                    response_status_code = ((HttpWebResponse)ex.Response).StatusCode;
                }

                flgResult = false;
            }
            catch
            {
                flgResult = false;
            }
            finally
            {
                // Cleanup errors are swallowed so they cannot replace the result.
                try
                {
                    if (response != null)
                    {
                        response.Close();
                        response = null;
                    }

                    if (request != null)
                    {
                        request.Abort();
                        request = null;
                    }
                }
                catch
                { }
            }

            return flgResult;
        }

        private bool _action_upload(String uploadfile, String url, String targetfilename)
        {
            return _action_upload(uploadfile, url, targetfilename, 0);
        }

        /// <summary>
        /// Streams a local file, from append_pos to its end, as one multipart part named file0.
        /// When append_pos is positive, append=1 is added to the URL. Returns true only on a 200
        /// answer. Failures during the request are caught and give false, while an error opening
        /// the local file reaches the caller.
        /// </summary>
        private bool _action_upload(String uploadfile, String url, String targetfilename, long append_pos)
        {
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;
            if (append_pos < 0)
            {
                append_pos = 0;
            }


            using (FileStream fileStram = new FileStream(uploadfile, FileMode.Open,
                               FileAccess.Read))
            {
                long filePos = fileStram.Length;
                long realWrittenCount = filePos - append_pos;
                // Nothing is left to send once append_pos reaches the end of a non-empty file. An
                // empty file still goes out as a part with no data, which is how the resumable
                // probe works.
                if ((realWrittenCount < 1) && (filePos > 0))
                {
                    return true;
                }

                if (append_pos > 0)
                {
                    url = url + "&append=1";
                }

                String boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Proxy = null;
                // The response may take up to one day; stalled writes are limited separately by
                // ReadWriteTimeout and by the timer in _stream_beginwrite.
                request.Timeout = 1000 * 60 * 60 * 24; // One Day
                request.ReadWriteTimeout = m_HttpWebRequestTimeout;
                // Buffering is off, so Content-Length must equal the exact sum of header,
                // remaining file bytes and trailer. For example, a 20 000-byte file resumed at 12
                // 000 declares 8000 plus both boundary parts.
                request.AllowWriteStreamBuffering = false;
                request.ContentType = "multipart/form-data, boundary=" + boundary;
                request.Method = "POST";
                request.KeepAlive = false;
                request.ProtocolVersion = HttpVersion.Version10;

                string front_boundary = "--" + boundary + "\r\n";
                string end_boundary = "\r\n--" + boundary + "--";
                string template = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n";
                string header = string.Format(template, "file0", targetfilename);
                byte[] headerByte = Encoding.UTF8.GetBytes(front_boundary + header);
                byte[] endByte = Encoding.UTF8.GetBytes(end_boundary);

                request.ContentLength = realWrittenCount + headerByte.Length + endByte.Length;
                HttpWebResponse res = null;

                // The buffer holds at most 8192 bytes and shrinks to the remaining size for
                // smaller sends, down to zero for an empty file.
                byte[] themeBuffer = new byte[realWrittenCount > 8192 ? 8192 : realWrittenCount];
                int len;
                long totalWrittenBytes = 0;

                try
                {

                    Stream postStream = request.GetRequestStream();

                    try
                    {
                        _stream_beginwrite(postStream, headerByte, 0, headerByte.Length);


                        // Seeks past the bytes the player already has, so only the tail is sent
                        // when resuming.
                        fileStram.Position = append_pos;

                        do
                        {
                            len = fileStram.Read(themeBuffer, 0, themeBuffer.Length);
                            if (len != 0)
                            {
                                _stream_beginwrite(postStream, themeBuffer, 0, len);
                                totalWrittenBytes += len;
                            }

                        }
                        while (len != 0);

                        _stream_beginwrite(postStream, endByte, 0, endByte.Length);

                        postStream.Flush();
                    }
                    finally
                    {
                        if (postStream != null)
                        {
                            postStream.Dispose();
                        }
                    }

                    res = (HttpWebResponse)request.GetResponse();
                    statusCode = res.StatusCode;
                }
                catch
                {
                    statusCode = HttpStatusCode.BadRequest;
                }
                finally
                {
                    if (res != null)
                    {
                        res.Close();
                        res = null;
                    }

                    if (request != null)
                    {
                        request.Abort();
                        request = null;
                    }
                }
            }

            return statusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Written by the write callback and the timer threads and polled by _stream_beginwrite.
        /// They are per instance, so two writes on one instance must not overlap.
        /// </summary>
        private volatile bool m_flgWritingTimeout = false;
        private volatile bool m_flgWritingCompleted = false;

        private void _stream_write_ontimer_event(Object source, ElapsedEventArgs e)
        {
            m_flgWritingTimeout = true;
        }

        private void _stream_write_completed_callback(IAsyncResult ar)
        {
            m_flgWritingCompleted = true;
        }

        /// <summary>
        /// Writes one buffer asynchronously and polls every millisecond until the write completes
        /// or a timer set to the current timeout fires. A timeout throws WebException with status
        /// Timeout. Otherwise EndWrite finishes the call and passes on any write error.
        /// </summary>
        private void _stream_beginwrite(Stream stream, byte[] buffer, int offset, int count)
        {
            m_flgWritingCompleted = false;
            m_flgWritingTimeout = false;

            IAsyncResult iar = stream.BeginWrite(buffer, offset, count, new AsyncCallback(_stream_write_completed_callback), null);
            using (System.Timers.Timer timer = new System.Timers.Timer(m_HttpWebRequestTimeout))
            {
                timer.Elapsed += new System.Timers.ElapsedEventHandler(_stream_write_ontimer_event);
                timer.Start();
                do
                {
                    if (m_flgWritingTimeout)
                    {
                        break;
                    }

                    if (m_flgWritingCompleted)
                    {
                        break;
                    }

                    iar.AsyncWaitHandle.WaitOne(1);
                }
                while (true);

                timer.Stop();
            }

            if (m_flgWritingTimeout && !m_flgWritingCompleted)
            {
                throw new WebException("Custom beginwrite timeout", WebExceptionStatus.Timeout);
            }
            stream.EndWrite(iar);
        }

        /// <summary>
        /// Rebuilds the cached file list breadth-first from /, using the list as a queue: the head
        /// is taken and subdirectories are appended. A directory whose request fails adds nothing,
        /// and traversal continues with the rest. A parse error returns false and leaves the list
        /// partly filled.
        /// </summary>
        private bool _action_filelist()
        {
            m_Status.Storage.FileList.Clear();


            List<string> directoryStack = new List<string>();

            try
            {
                directoryStack.Add("/");
                do
                {
                    string d = directoryStack[0];
                    directoryStack.RemoveAt(0);

                    string xml_filelistresponse = string.Empty;
                    HttpStatusCode status = HttpStatusCode.BadRequest;


                    // The directory is prefixed with another slash, so the root is requested as
                    // dir=// and media as dir=//media.
                    if (_send_request(this._uri("filelist", "dir=/" + d), String.Empty, "POST", ref xml_filelistresponse, ref status))
                    {

                        // Records are read while the text --- still appears past index 1. Each
                        // record is a name line followed by a type character, a separator and the
                        // size.
                        while (xml_filelistresponse.IndexOf("---") > 1)
                        {
                            DeviceFile deviceFile = new DeviceFile();
                            string FileName = String.Empty;
                            string temp_filepart = String.Empty;
                            long FileSize = 0;

                            int sou_pos = xml_filelistresponse.IndexOf("\n");
                            FileName = xml_filelistresponse.Substring(0, sou_pos);
                            xml_filelistresponse = xml_filelistresponse.Substring(sou_pos + 1);


                            sou_pos = xml_filelistresponse.IndexOf("\n");
                            temp_filepart = xml_filelistresponse.Substring(0, 1);
                            // Example: for the line F 1234 with its newline at index 6,
                            // Substring(2, 5) is 1234 plus the newline. Int64.Parse accepts the
                            // newline as trailing white space.
                            FileSize = Int64.Parse(xml_filelistresponse.Substring(2, sou_pos - 1));
                            xml_filelistresponse = xml_filelistresponse.Substring(sou_pos + 1);

                            if (temp_filepart == "D")
                            {
                                // Path.Combine inserts the platform separator unless d already
                                // ends with one, e.g. / and media give /media; directories are
                                // stored with size 0.
                                directoryStack.Add(Path.Combine(d, FileName));
                                deviceFile.FileName = FileName;
                                deviceFile.Size = 0;
                                deviceFile.Directory = d;
                                deviceFile.Type = FileType.Directory;
                            }
                            else
                            {
                                deviceFile.FileName = FileName;
                                deviceFile.Size = FileSize;
                                deviceFile.Directory = d;
                                deviceFile.Type = FileType.File;
                            }

                            m_Status.Storage.FileList.Add(deviceFile);
                        }
                    }
                }
                while (directoryStack.Count > 0);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Mounts storage with scandisk=1 under a timeout of at least 15 s, and sets the accessible
        /// flag only on success. A 404 fails at once. On an NMP any other non-200 answer triggers a
        /// format request, but the method still returns false either way.
        /// </summary>
        private bool _action_mount()
        {
            try
            {
                HttpStatusCode statusCode = HttpStatusCode.BadRequest;


                int HttpWebRequestTimeout_Backup = m_HttpWebRequestTimeout;
                string sArgument = "scandisk=1";
                if (HttpWebRequestTimeout_Backup < m_ActionMountTimeout)
                {
                    m_HttpWebRequestTimeout = m_ActionMountTimeout;
                }


                statusCode = _send_getStatusCode(_uri("mount", sArgument));

                m_HttpWebRequestTimeout = HttpWebRequestTimeout_Backup;

                if (statusCode == HttpStatusCode.NotFound)
                {
                    throw new Exception(); // Player doesn't support action, but don't make player down.
                }

                if (statusCode != HttpStatusCode.OK)
                {
                    if (m_Information.Type == DeviceType.NMP)
                    {
                        if (_action_format_nmp())
                        {
                            throw new Exception();
                        }
                    }
                    else
                    {
                        throw new Exception();
                    }
                }

                m_Status.StorageAccessible = State.Available;
                return statusCode == HttpStatusCode.OK;
            }
            catch
            {
                m_Status.StorageAccessible = State.NotAvailable;
                return false;
            }
        }

        /// <summary>
        /// Sends the format action with the timeout set to exactly 15 s, restoring the previous
        /// value afterwards, and reports whether it answered 200.
        /// </summary>
        private bool _action_format_nmp()
        {
            try
            {
                int HttpWebRequestTimeout_Backup = m_HttpWebRequestTimeout;
                m_HttpWebRequestTimeout = m_ActionFormatTimeout;

                HttpStatusCode statusCode = HttpStatusCode.BadRequest;
                statusCode = _send_getStatusCode(_uri("format"));

                m_HttpWebRequestTimeout = HttpWebRequestTimeout_Backup;

                return statusCode == HttpStatusCode.OK;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Waits for the player to answer a ping for up to 11 rounds, sleeping 30 s, then 10 s,
        /// then 5 s for each further round, since 10 / 3 = 3 is raised to 5. Once it answers, it
        /// reconnects and reopens storage.
        /// </summary>
        private bool _wait_reboot()
        {
            int delayTime = 30; // Initial delay time: seconds
            int retryTimes = 10;  // Retry times
            int i = 0;
            do
            {
                if (Ping())
                {
                    return (Connect() && BeginAccessStorage());
                }

                Thread.Sleep(delayTime * 1000);

                // Next delay time
                delayTime = delayTime / 3;
                if (delayTime < 5)
                {
                    delayTime = 5;
                }
            }
            while (i++ < retryTimes);

            return false;
        }

        /// <summary>
        /// Plain upload into the device directory given in the query; any exception, such as an
        /// unreadable local file, becomes false.
        /// </summary>
        private bool _upload(string local_file, DeviceFile device_file)
        {
            try
            {
                return _action_upload(local_file, _uri("upload", "dir=" + device_file.Directory), device_file.FileName);
            }
            catch (Exception ex)
            {
                String str = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Resumes through upload2. It refreshes the storage listing, takes the size of the partial
        /// file as the offset and appends from there. On HMP the partial file carries a .swp
        /// suffix. For example, clip.mp4.swp of 3 145 728 bytes in /media resumes clip.mp4 at that
        /// byte. Name and directory must match exactly; without a match the offset is 0.
        /// </summary>
        private bool _upload_r(string local_file, DeviceFile device_file)
        {
            bool result = false;
            long written_bytes = 0;

            if (!FetchStatus(StatusType.Storage))
            {
                return false;
            }

            string FindFileName = device_file.FileName;
            if (m_Information.Type == DeviceType.HMP)
            {
                FindFileName += ".swp";
            }

            foreach (DeviceFile f in m_Status.Storage.FileList)
            {
                if ((f.FileName == FindFileName) && (f.Directory == device_file.Directory))
                {
                    written_bytes = f.Size;
                    break;
                }
            }

            try
            {
                result = _action_upload(local_file, _uri("upload2", "dir=" + device_file.Directory), device_file.FileName, written_bytes);
            }
            catch (Exception ex)
            {
                String str = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Allows one attempt plus one more per 50 MiB of file size, with at most 10 extra. For
        /// example, 120 MiB gives 120 / 50 = 2 and so 3 attempts, and anything under 50 MiB gets
        /// one. Each attempt first waits for the player and gives up if it does not return.
        /// </summary>
        private bool _continue_upload(string local_file, DeviceFile device_file)
        {
            long retryTimes = (new System.IO.FileInfo(local_file).Length) / 50 / 1024 / 1024;
            if (retryTimes > 10)
            {
                retryTimes = 10;
            }

            int i = 0;
            do
            {
                if (!_wait_reboot())
                {
                    return false;
                }

                if (_upload_r(local_file, device_file))
                {
                    return true;
                }
            }
            while (i++ < retryTimes);

            return false;
        }

        /// <summary>
        /// Allows 10 MiB divided by the file size in attempts, at most 10. For example, 2 MiB gives
        /// 5 attempts and files of 1 MiB or less get 10. Files above 10 MiB get 0 attempts and
        /// return false at once, and a zero-length file makes the division throw here. Each attempt
        /// needs a successful ping first.
        /// </summary>
        private bool _tryagain_upload(string local_file, DeviceFile device_file)
        {
            long length = (new System.IO.FileInfo(local_file).Length);
            long retryTimes = (10 * 1024 * 1024) / length;
            if (retryTimes > 10)
            {
                retryTimes = 10;
            }

            for (int i = 0; i < retryTimes; ++i)
            {
                if (!Ping())
                {
                    return false;
                }

                if (_upload(local_file, device_file))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Probes resumable upload by sending an empty temporary file to / through _upload_r. Only
        /// success sets the flag, and the local temporary file is deleted either way.
        /// </summary>
        public bool _is_upload_resumable()
        {
            try
            {
                String local_file = Path.GetTempFileName();
                DeviceFile deviceFile = new DeviceFile();
                deviceFile.FileName = Path.GetFileName(local_file);
                deviceFile.Directory = "/";

                bool result = _upload_r(local_file, deviceFile);
                File.Delete(local_file);
                if (result)
                {
                    m_Status.UploadResumable = State.Available;
                }

                return result;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the device clock from the login page and parses it with en-US rules. A page
        /// without the time cell leaves the stored time unchanged and still returns true, while an
        /// unreachable page or an unparsable time returns false.
        /// </summary>
        public bool _action_getime()
        {
            string responseBody = string.Empty;
            HttpStatusCode responseStatus = 0;
            try
            {
                if (_send_request("http://" + m_Information.Host + ":" + m_Information.Port + "/login.html", String.Empty, "GET", ref responseBody, ref responseStatus))
                {
                    string reg = "_elmDeviceTime\">(.*)</TD></TR>";
                    Match m = Regex.Match(responseBody, reg);
                    if (m.Success)
                    {
                        m_Status.Time = DateTime.Parse(m.Groups[1].Value, new System.Globalization.CultureInfo("en-US"));
                    }
                }
                else
                {
                    throw new Exception();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
