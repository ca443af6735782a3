#region USING_DIRECTIVES

using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.IO;
using ZennoLix.Device;

#endregion

// Define Namespace
namespace ZennoLix.FenraRia.DeviceControlDriver
{
    ///
    /// T_XMPDeviceControl inherit DeviceControl
    /// V7 device control and information
    ///
    internal class T_XMPDeviceControl : DeviceControl
    {
        private DeviceInformation m_oInformation = new DeviceInformation();
        private DeviceStatus m_oStatus = new DeviceStatus();
        private DeviceConfiguration m_Configuration = new DeviceConfiguration();
        private string m_sSmilUri = string.Empty;                                               // smil SmilUri 

        #region CONNECTION_MGMT

        private const string m_sContentUriBase = "file:///user-data/";  // Content root path

        private const int m_iConnectionTimeOut = 5000;                  // Wait for connection
        private const int m_iGetFileInfoTimeOut = 10000;                // Wait for get file
        private const int m_iMediaControlTimeOut = 10000;               // Wait for media control
        private const int m_iDevControlTimeOut = 5000;                  // Wait for device control
        private const int m_iWritePacketTimeOut = 5000;                 // Wait for writing a packet

        // For upload, the stream API would block the thread, so writing is observed by a timer.
        private volatile Boolean m_flgWritingCompleted = false;
        private volatile Boolean m_flgWritingTimeout = false;

        #endregion

        #region DATA_MEMBER_DEFINITION
        public override DeviceInformation Information
        {
            get
            {
                return m_oInformation;
            }
        }

        public override DeviceStatus Status
        {
            get
            {
                return m_oStatus;
            }
        }

        public override DeviceConfiguration Configuration
        {
            get
            {
                return this.m_Configuration;
            }
        }

        public override DeviceVersion RequiredConfigurableVersion
        {
            get
            {
                return new DeviceVersion("9999.0.0.0");  // X can't use configure, it over than max version.
            }
        }

        #region MEMBER_STATIC

        const string m_SessionService = "/adapi-1.0/control/urn:britedex-org:serviceId:Session";       // Session service in order to login/logout
        const string m_MediaService = "/adapi-1.0/control/urn:britedex-org:serviceId:MediaControl";    // Media service in order to play content
        const string m_ContenetService = "/adapi-1.0/control/urn:britedex-org:serviceId:ContentManager";// Content service in order to edit/query content
        #endregion

        #region MEMBER
        Session m_oSession;                     // XMP Session operation
        MediaControl m_oMediaControl;           // XMP MediaControl operation
        ContentManager m_oContentMgr;           // XMP ContentMgr operation
        CookieContainer m_oCookieContainer;     // Store cookies
        NetworkCredential m_oCredential;        // For secure connection
        CredentialCache m_oCreCache;            // For secure connection
        List<ZennoLix.FenraRia.DeviceControlDriver.ObjectFilter> m_oFilter;        // Content filter for ContentService
        ObjectFilter[] m_oContiFilter;          // Output filter from ContentService
        #endregion
        #endregion

        #region CONSTRUCTOR

        public T_XMPDeviceControl()
        {
            // Instance each API
            this.m_oSession = new Session();
            this.m_oMediaControl = new MediaControl();
            this.m_oContentMgr = new ContentManager();
            this.m_oCredential = new NetworkCredential();
            this.m_oCookieContainer = new CookieContainer();

            // Customize API
            //     - Prevent writing data to .NET buffer
            //     - Provide effiect upload method
            this.m_oSession.IsCustomSoapHttpClientProtocol();
            this.m_oMediaControl.IsCustomSoapHttpClientProtocol();
            this.m_oContentMgr.IsCustomSoapHttpClientProtocol();      

            // Assign Timeout to each API
            // V5 not support session method, due to always all connection, so that we reduce the timeout to avoid link device too long time.
            // This also make device tasktimer block the thread very short slot.  
            this.m_oSession.Timeout = m_iConnectionTimeOut;
            this.m_oContentMgr.Timeout = m_iGetFileInfoTimeOut;
            this.m_oMediaControl.Timeout = m_iGetFileInfoTimeOut;

            // Assign cookieContainer to each API due to
            // Session is under Login(), MediaControl is under Play() Content is SetNowPlayingInContainer() to MediaControl operation.
            // So that those APIs need cookies to conserve session while link.
            // One cookieContainer is enough, due to get cookie from session per connection.
            this.m_oSession.CookieContainer = this.m_oCookieContainer;
            this.m_oMediaControl.CookieContainer = this.m_oCookieContainer;
            this.m_oContentMgr.CookieContainer = this.m_oCookieContainer;

            // Get file status filter
            this.m_oFilter = new List<ObjectFilter>();
            this.m_oFilter.Clear();

            ObjectFilter oFilter_ID = new ObjectFilter();
            oFilter_ID.type = FindFilterType.ID;
            oFilter_ID.value = string.Empty;
            this.m_oFilter.Add(oFilter_ID);

            ObjectFilter oFilter_URI = new ObjectFilter();
            oFilter_URI.type = FindFilterType.URI;
            oFilter_URI.value = string.Empty;
            this.m_oFilter.Add(oFilter_URI);

            ObjectFilter oFilter_PROTOCOL = new ObjectFilter();
            oFilter_PROTOCOL.type = FindFilterType.PROTOCOL;
            oFilter_PROTOCOL.value = string.Empty;
            this.m_oFilter.Add(oFilter_PROTOCOL);

            ObjectFilter oFilter_HOST = new ObjectFilter();
            oFilter_HOST.type = FindFilterType.HOST;
            oFilter_HOST.value = string.Empty;
            this.m_oFilter.Add(oFilter_HOST);

            ObjectFilter oFilter_TYPE = new ObjectFilter();
            oFilter_TYPE.type = FindFilterType.TYPE;
            oFilter_TYPE.value = string.Empty;
            this.m_oFilter.Add(oFilter_TYPE);

            ObjectFilter oFilter_STATE = new ObjectFilter();
            oFilter_STATE.type = FindFilterType.STATE;
            oFilter_STATE.value = string.Empty;
            this.m_oFilter.Add(oFilter_STATE);

            ObjectFilter oFilter_IS = new ObjectFilter();
            oFilter_IS.type = FindFilterType.IS;
            oFilter_IS.value = string.Empty;
            this.m_oFilter.Add(oFilter_IS);

            ObjectFilter oFilter_AFTER = new ObjectFilter();
            oFilter_AFTER.type = FindFilterType.AFTER;
            oFilter_AFTER.value = string.Empty;
            this.m_oFilter.Add(oFilter_AFTER);

            ObjectFilter oFilter_BEFORE = new ObjectFilter();
            oFilter_BEFORE.type = FindFilterType.BEFORE;
            oFilter_BEFORE.value = string.Empty;
            this.m_oFilter.Add(oFilter_BEFORE);

            ObjectFilter oFilter_ID2 = new ObjectFilter();
            oFilter_ID2.type = FindFilterType.ID;
            oFilter_ID2.value = string.Empty;
            this.m_oFilter.Add(oFilter_ID2);

            ObjectFilter oFilter_NOT = new ObjectFilter();
            oFilter_NOT.type = FindFilterType.NOT;
            oFilter_NOT.value = string.Empty;
            this.m_oFilter.Add(oFilter_NOT);

            ObjectFilter oFilter_AND = new ObjectFilter();
            oFilter_AND.type = FindFilterType.AND;
            oFilter_AND.value = string.Empty;
            this.m_oFilter.Add(oFilter_AND);

            ObjectFilter oFilter_OR = new ObjectFilter();
            oFilter_OR.type = FindFilterType.OR;
            oFilter_OR.value = string.Empty;
            this.m_oFilter.Add(oFilter_OR);

            ObjectFilter oFilter_CON = new ObjectFilter();
            oFilter_CON.type = FindFilterType.CONTINUE;
            oFilter_CON.value = string.Empty;
            this.m_oFilter.Add(oFilter_CON);
        }
        #endregion

        #region CONNECTION_MGMT


        /// <summary>Connect: Function provide connect X-model device.</summary>
        /// <returns>TRUE/FALSE</returns>
        public override bool Connect()
        {
            try
            {
                #region TO_SET_URL
                // assign URL to each API
                this.m_oSession.Url = "http://" + this.m_oInformation.Host + ":" + this.m_oInformation.Port + m_SessionService;
                this.m_oMediaControl.Url = "http://" + this.m_oInformation.Host + ":" + this.m_oInformation.Port + m_MediaService;
                this.m_oContentMgr.Url = "http://" + this.m_oInformation.Host + ":" + this.m_oInformation.Port + m_ContenetService;
                #endregion

                #region TO_ASSIGN_ACCOUNT_N_AUTHEN
                // assign authen to each API
                this.m_oCredential = new NetworkCredential(this.m_oInformation.Account, this.m_oInformation.Password);
                this.m_oCreCache = new CredentialCache();
                this.m_oCreCache.Add(new Uri("http://" + this.m_oInformation.Host + ":" + this.m_oInformation.Port), "Basic", this.m_oCredential);
                this.m_oSession.Credentials = this.m_oCreCache;
                #endregion            

                // TO_LOGIN_BRITEDEX V6 need login to update context.
                this.m_oSession.Login();
                return true;
            }
            catch (Exception e)
            {
                Utilities.Debug.Output("XMPAPI :: CONNECT :: " + e.ToString() + Environment.NewLine);
                return false;
            }
        }
        #endregion

        #region DEVICE_LIBRARY
        /// <summary>FetchConfig: Function fetch Device Configuration, responsor to DeviceConfiguration()</summary>
        /// <returns>TRUE/FALSE</returns>
        public override bool FetchConfig()
        {
            return true;
        }

        ///<summary>SubmitConfig: Function submit Device Configuration, response submit new configuration to device</summary>
        /// <returns>TRUE/FALSE</returns>
        public override bool SubmitConfig(DeviceConfiguration Config)
        {
            return true;
        }

        /// <summary>_fetchStorage: Function fetch storage</summary>
        /// <returns>N/A</returns>
        private void _fetchStorage()
        {
            this.m_oStatus.Storage.FileList.Clear();

            DeviceReport report = m_oContentMgr.FindObject(this.m_oFilter.ToArray(), 0, out m_oContiFilter);
            for (int player_pos = 0; player_pos < report.player.GetLength(0); player_pos++)
            {
                // A player holding no content reports no objectInfo at all.
                if (report.player[player_pos].contentDirectory == null || report.player[player_pos].contentDirectory.objectInfo == null)
                {
                    continue;
                }
                for (int object_pos = 0; object_pos < report.player[player_pos].contentDirectory.objectInfo.GetLength(0); object_pos++)
                {
                    DeviceFile file = new DeviceFile();
                    ObjectInfo objectInfo = report.player[player_pos].contentDirectory.objectInfo[object_pos];

                    string sResourceUri = objectInfo.resourceURI;
                    string sId = objectInfo.id;

                    // root file is index.smil, other files in media folder.
                    // using m_sContentUriBase to filter out no-use files.
                    if (sResourceUri.StartsWith(m_sContentUriBase))
                    {
                        string sResource = sResourceUri.Substring(m_sContentUriBase.Length);                    
                            string sDestShortPath = Path.GetDirectoryName(sResource);
                            long lFileSize = (long)objectInfo.transferLength;
                            DateTime dtModifiedTime = DateTime.MinValue;
                            if (0 < objectInfo.lastModified.Length)
                            {
                                dtModifiedTime = DateTime.Parse(objectInfo.lastModified, new System.Globalization.CultureInfo("en-US"));
                            }

                            file.FileName = Path.GetFileName(sResource);
                            file.Directory = sDestShortPath;
                            file.Size = lFileSize;
                            file.MTime = dtModifiedTime;
                            m_oStatus.Storage.FileList.Add(file);                        
                    }
                }
            }
        }

        /// <summary>FetchStatus: Function fetch device storage and summary status.</summary>
        /// <returns>TRUE/FALSE</returns>
        public override bool FetchStatus(StatusType Type)
        {
            try
            {
                switch (Type)
                {
                    case StatusType.Storage:
                        this._fetchStorage();
                        break;
                    default:
                        break;
                }

                return true;
            }
            catch (Exception e)
            {
                Utilities.Debug.Output("XMPAPI :: FETCHSTATUS :: " + e.ToString() + Environment.NewLine);
                return false;
            }
        }

        /// <summary>BeginAccessStorage:</summary>
        /// <returns>N/A</returns>
        public override bool BeginAccessStorage()
        {
            return true;
        }

        /// <summary>ChangePassword: Function provide password change</summary>
        /// <returns>TRUE/FALSE</returns>
        public override bool ChangePassword(string NewPassword)
        {
            return false;
        }

        /// <summary>FetchInformation: Function fetch device infomation.</summary>
        /// <returns>TRUE/FALSE</returns>
        public override bool FetchInformation()
        {
            return true;
        }


        /// <summary>Upload: Function provide upload file</summary>
        /// <returns>TRUE/FALSE</returns>
        public override bool Upload(string SourceFilePath, DeviceFile DestinationFile, bool Resumable)
        {
            if (_upload(SourceFilePath, DestinationFile) == true)
            {
                return true;
            }
            else
            {
                return this._tryagain_upload(SourceFilePath, DestinationFile);
            }
        }

        /// <summary>DeleteFiles: Function provide delete files(FileInfoList) in device storage</summary>
        /// <returns>TRUE/FALSE</returns>
        public override bool DeleteFiles(List<DeviceFile> Files)
        {
            try
            {
                foreach (DeviceFile file in Files)
                {
                    string sResourceUri = m_sContentUriBase;
                    if (0 < file.Directory.Length)
                    {
                        // media folder
                        sResourceUri += file.Directory + "/";
                    }
                    sResourceUri += file.FileName;

                    this.m_oContentMgr.RemoveResource(sResourceUri);
                }
                return true;
            }
            catch (Exception e)
            {
                Utilities.Debug.Output("XMPAPI :: DELETEFILES :: " + e.ToString() + Environment.NewLine);
                return false;
            }
        }

        /// <summary>PostAccessStorage: Function sync buffer cache to file system.</summary>
        /// <returns>TRUE/FALSE</returns>
        public override bool PostAccessStorage()
        {
            // Not APP no need to support.
            return true;
        }

        /// <summary>Ping: Function test ping device via its http port</summary>
        /// <returns>TRUE/FALSE</returns>
        public override bool Ping()
        {
            try
            {
                WebRequest req = WebRequest.Create("http://" + this.m_oInformation.Host + ":" + this.m_oInformation.Port);
                req.Timeout = 2000;
                WebResponse resp;
                int topPos = 3;
                for (int pos = 0; pos < topPos; pos++)
                {
                    try
                    {
                        resp = req.GetResponse();
                        resp.Close();
                        return true;
                    }
                    catch
                    {
                        if (pos < topPos)
                            Thread.Sleep(2000);
                        req = WebRequest.Create(req.RequestUri);
                        req.Timeout = 2000;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Play: Function start play content playlist. This act like playlist.</summary>
        /// <returns>TRUE/FALSE</returns>
        public override bool Play()
        {
            try
            {                
                if (m_sSmilUri.ToLower().Contains(".smil") == true)
                {
                    m_oMediaControl.Play("display:0", m_sSmilUri, string.Empty);
                }
                else
                {
                    m_oMediaControl.Play("display:0", "file:///user-data/index.smil", string.Empty);                    
                }                

                return true;
            }
            catch (Exception e)
            {
                Utilities.Debug.Output("XMPAPI :: CONNECT :: " + e.ToString() + Environment.NewLine);
                return false;
            }
        }



        /// <summary>Disconnect: Function provide disconnect with device.</summary>
        /// <returns>TRUE/FALSE</returns>
        public override bool Disconnect()
        {
            try
            {
                this.m_oSession.Logout();
                return true;
            }
            catch (Exception e)
            {
                Utilities.Debug.Output("XMPAPI :: DISCONNECT :: " + e.ToString() + Environment.NewLine);
                return false;
            }
        }
        #endregion

        #region PROGRAM_LIBRARY
        /// <summary>GetUploadList: Function return all must be upload files.</summary>
        /// <returns>TRUE/FALSE</returns>
        public override bool GetUploadList(ZennoLix.Panda.Task.Schedule ScheduleObject,
                                           string TemporaryFolder,
                                           Dictionary<string, ZennoLix.Device.DeviceFile> UploadFiles)
        {
            //-------------------------------
            // INITIAL
            string Temporary = string.Empty;
            DeviceFile tempDeviceFile = null;
            try
            {
                // Clear upload list
                UploadFiles.Clear();

                #region TO_GET_SMIL_COMPOSE_FILES
                // Set smil temporary
                Temporary = System.IO.Path.Combine(TemporaryFolder, System.Guid.NewGuid().ToString());

                // Translate Smil
                ZennoLix.Panda.Translator.ScheduleTranslator oXMLTranslator = new ZennoLix.Panda.Translator.ScheduleTranslator(ScheduleObject);
                oXMLTranslator.initilize_translator();
                oXMLTranslator.ExportSMIL(0, Temporary);

                // Add smil to upload list

                tempDeviceFile = new DeviceFile();
                tempDeviceFile.FileName = "index.smil";
                tempDeviceFile.MTime = System.IO.File.GetLastWriteTimeUtc(Temporary);
                tempDeviceFile.Directory = string.Empty;
                this.m_sSmilUri = m_sContentUriBase + tempDeviceFile.FileName;
                UploadFiles.Add(Temporary, tempDeviceFile);

                // Add media to upload list
                foreach (KeyValuePair<string, ZennoLix.Panda.Task.Content> oContent in ScheduleObject.ContentInfo.GetAllContents())
                {
                    Temporary = oContent.Value.FilePath;
                    if (Temporary.Length == 0)
                    {
                        continue;
                    }

                    tempDeviceFile = this.FindFile(Temporary, null);
                    if (tempDeviceFile == null)
                    {
                        tempDeviceFile = new DeviceFile();
                        tempDeviceFile.FileName = System.IO.Path.GetFileName(Temporary);
                        tempDeviceFile.Directory = "media";
                        tempDeviceFile.MTime = System.IO.File.GetLastWriteTimeUtc(Temporary);
                        UploadFiles.Add(Temporary, tempDeviceFile);
                    }
                }
                #endregion

                return true;
            }
            catch (Exception e)
            {
                Utilities.Debug.Output("XMPAPI :: GETUPLOADFILES :: " + e.ToString() + Environment.NewLine);
                UploadFiles.Clear();
                return false;
            }
        }

        /// <summary>GetDeleteList: Function return all must be delete files.</summary>
        /// <returns>TRUE/FALSE</returns>
        public override bool GetDeleteList(ZennoLix.Panda.Task.Schedule ScheduleObject,
                                           List<ZennoLix.Device.DeviceFile> DeleteFiles)
        {
            try
            {
                // Clear upload list
                DeleteFiles.Clear();

                #region TO_GET_DELETE_FILES
                bool flgDeleted;
                foreach (DeviceFile file in this.m_oStatus.Storage.FileList)
                {
                    flgDeleted = true;
                    foreach (KeyValuePair<string, ZennoLix.Panda.Task.Content> oContent in 
                        ScheduleObject.ContentInfo.GetAllContents())
                    {
                        if (file.FileName.EndsWith("smil", StringComparison.Ordinal) == true ||
                            file.FileName.Equals(Path.GetFileName(oContent.Value.FilePath), StringComparison.Ordinal) == true)
                        {
                            flgDeleted = false;
                            break;
                        }
                    }
                    if (flgDeleted == true)
                    {
                        DeleteFiles.Add(file);
                    }
                }
                #endregion

                return true;
            }
            catch (Exception e)
            {
                Utilities.Debug.Output("XMPAPI :: GETDELETEFILES :: " + e.ToString() + Environment.NewLine);
                return false;
            }
        }

        /// <summary>FindSameFiles: Function return the same DeviceFile depend on parameter oOlderFile which exsited in device storage.</summary>
        /// <returns>DeviceFile or null</returns>
        public override DeviceFile FindFile(string LocalFilePath, DeviceFile oOldDevFile)
        {
            try
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(LocalFilePath);
                string sFileName = fileInfo.Name;
                long lFileSize = fileInfo.Length;
                DateTime dtModifiedTime = fileInfo.LastWriteTimeUtc;
                if (oOldDevFile != null)
                {
                    sFileName = oOldDevFile.FileName;
                }

                foreach (DeviceFile file in this.Status.Storage.FileList)
                {
                    if (file.Type != ZennoLix.Device.FileType.File)
                    {
                        // like smil or log file
                        continue;
                    }

                    if ((oOldDevFile != null) &&
                        (oOldDevFile.Directory != file.Directory))
                    {
                        continue;
                    }

                    if (file.FileName.Equals(sFileName, StringComparison.Ordinal) == true &&
                        file.Size == lFileSize &&
                        file.MTime.ToUniversalTime().Year == dtModifiedTime.Year &&
                        file.MTime.ToUniversalTime().Month == dtModifiedTime.Month &&
                        file.MTime.ToUniversalTime().Day == dtModifiedTime.Day &&
                        file.MTime.ToUniversalTime().Hour == dtModifiedTime.Hour &&
                        file.MTime.ToUniversalTime().Minute == dtModifiedTime.Minute &&
                        file.MTime.ToUniversalTime().Second == dtModifiedTime.Second)
                    {
                        return file;
                    }
                }

                return null;
            }
            catch (Exception e)
            {
                Utilities.Debug.Output("XMPAPI :: FINDFILES :: " + e.ToString() + Environment.NewLine);
                return null;
            }
        }
        #endregion



        /// <summary>Reboot: Function reboot device.</summary>
        /// <returns>TRUE:REBOOTING/FALSE</returns>
        public override bool Reboot()
        {
            // X doesn't have reboot protocol, due to that we just return false.
            return false;
        }

        /// <summary>WaitReboot: Function waiting device reboot completed</summary>
        /// <returns>TRUE/FALSE</returns>
        public override bool WaitReboot(int MaxSeconds)
        {
            // X doesn't have reboot protocol, due to that we just return false.
            return false;
        }

        /// <summary>SyncTimeUtc: Function syncronize time</summary>
        /// <returns>TRUE/FALSE</returns>
        public override bool SyncTimeUtc()
        {
            return true;
        }

        /// <summary>FirmwareUpgrade: Function update device firmware</summary>
        /// <returns>TRUE/FALSE</returns>
        public override bool FirmwareUpgrade(string Firmware)
        {
            // X butter doesn't support upgrade firmware.
            return false;
        }

        #region CUSTOMIZED_BY_T_XMPDeviceControl
        #region C_XMP_PROTOCOL_FUNCTION

        /// <summary>_upload_tryagain: Function mo[ke for error _upload if _upload is unsuccessfully, we re-try x times by file size(large size small try time)]</summary>
        /// <returns>TRUE/FALSE</returns>
        private bool _tryagain_upload(string SourceFilePath,
                                       DeviceFile DestinationFile)
        {
            // V7 'S try times by file size
            long lSourceLength = new System.IO.FileInfo(SourceFilePath).Length;
            long _trytime = (0 < lSourceLength) ? 104857600 /*100MB*/ / lSourceLength : 1;
            if (10 < _trytime)
            {
                _trytime = 10;
            }
            if (0 == _trytime)
            {
                _trytime = 1;
            }
            // V8 'S try times
            int _v8trytimes = 0;
            while (_v8trytimes++ < _trytime)
            {
                // Connect first by device status.
                if (this.Connect() == false)
                {
                    return false;
                }

                // Delay 3 sec after connecting.
                Thread.Sleep(3000);

                if (_upload(SourceFilePath, DestinationFile) == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>_upload: Function for upload operation</summary>
        /// <returns>TRUE/FALSE</returns>
        private bool  _upload(string SourceFilePath,
                              DeviceFile DestinationFile)
        {
            string sResourceUri = string.Empty;
            string contentType = string.Empty;
            string uploadUrl = string.Empty;

            HttpWebRequest putRequest = null;
            HttpWebResponse putResponse = null;
            HttpStatusCode putStatus = HttpStatusCode.BadRequest;

            // need 100MB(Butter), we have 256k buffer. 
            // It gondo transfer 500000 buffer
            // Due to suspect timeout so that we set avg to 8192
            byte[] buffer = new byte[8192];
            int count = 0;

            // Format URI
            sResourceUri = !(DestinationFile.Directory.Equals(string.Empty)) ? DestinationFile.Directory + "/" + DestinationFile.FileName : DestinationFile.FileName;

            try
            {
                // Get File Length from destd device.
                FileInfo oFileInfo = new System.IO.FileInfo(SourceFilePath);

                // Start Content request uploader.
                ulong pullPacketSize = 0;
                this.m_oContentMgr.CreateObject(m_sContentUriBase + sResourceUri,
                                                contentType,
                                                (ulong)oFileInfo.Length,
                                                oFileInfo.LastWriteTimeUtc,
                                                string.Empty,
                                                string.Empty,
                                                DigestAlgorithm.NONE,
                                                pullPacketSize,
                                                null,
                                                out uploadUrl);
                
                // Build new URL.
                // API will provide uri only.(Due to multicast)
                // Due to that , we have to add device ip and port at prefix
                uploadUrl = "http://" + this.m_oInformation.Host + ":"
                                      + this.m_oInformation.Port
                                      + uploadUrl;

                #region CUSTOM_WEBREQUEST_UPLOAD
                putRequest = (HttpWebRequest)HttpWebRequest.Create(uploadUrl);
                putRequest.Proxy = null;

                // Rule PUT method must assing connection-length before send.
                // AllowWriteStreamBuffering must set false due to not test.
                // KeepAlive must set false due to Hexa's LightHttp not support persisten-session, 
                // if set true, upload request would be hang on...
                putRequest.Timeout = 24 * 60 * 60 * 1000; // 24 hrs per webrequest before open, resoonsible by const
                putRequest.ReadWriteTimeout = m_iWritePacketTimeOut; // 5 sec per buffer, responsible by customstream
                putRequest.AllowWriteStreamBuffering = false; // do not write data to .Net buffer, custom API would do that.
                putRequest.KeepAlive = false; // NEED WORK PROPERLY!!!!
                putRequest.ProtocolVersion = HttpVersion.Version10; // NEED WORK PROPERLY!!!!
                putRequest.Method = "PUT";
                putRequest.ContentType = contentType;
                putRequest.ContentLength = oFileInfo.Length;
                putRequest.CookieContainer = this.m_oSession.CookieContainer;

                // It can save local memroy avoid request packet timeout.
                // Using native API to send data.
                using (FileStream fileStream = oFileInfo.OpenRead())
                {                    
                    using (Stream putStream = putRequest.GetRequestStream())
                    {
                        fileStream.Position = 0;
                        while (0 < (count = fileStream.Read(buffer, 0, buffer.Length)))
                        {
                            _stream_beginwrite(putStream, buffer, 0, count);
                        }
                        putStream.Flush();
                    }
                }

                using (putResponse = (HttpWebResponse)putRequest.GetResponse())
                {
                    putStatus = putResponse.StatusCode;
                }                
                #endregion
            }
            catch (Exception e)
            {
                Utilities.Debug.Output("XMPAPI :: _UPLOAD :: " + e.ToString() + Environment.NewLine);
                putStatus = HttpStatusCode.BadRequest;
            }
            finally 
            {
                if (putResponse != null)
                {
                    putResponse.Close();
                    putResponse = null;
                }

                if (putRequest != null)
                {
                    putRequest.Abort();
                    putRequest = null;
                }
            }

            return (putStatus == HttpStatusCode.OK);
        }
        #endregion
        #endregion

        #region CUSTOMIZED_COMMON_FUNCTION

        #region C_STREAM_FUNCTION_BEGIN_WRITE
        private void _stream_write_ontimer_event(object source, System.Timers.ElapsedEventArgs e)
        {
            this.m_flgWritingTimeout = true;
        }
        private void _stream_write_completed_callback(IAsyncResult ar)
        {
            try
            {
                Stream tempStram = (Stream)ar.AsyncState;
                tempStram.EndWrite(ar);
                this.m_flgWritingCompleted = true;
            }
            catch
            {
                this.m_flgWritingCompleted = false;
            }
        }
        private void _stream_beginwrite(Stream stream, byte[] buffer, int offset, int count)
        {
            this.m_flgWritingCompleted = false;
            this.m_flgWritingTimeout = false;
            IAsyncResult iar = stream.BeginWrite(buffer, offset, count, _stream_write_completed_callback, stream);
            using(System.Timers.Timer observer = new System.Timers.Timer(m_iConnectionTimeOut))
            {
                observer.Elapsed += new System.Timers.ElapsedEventHandler(this._stream_write_ontimer_event);
                observer.Start();
                // thread lock until get field,completed/timeout
                while (this.m_flgWritingTimeout == false && this.m_flgWritingCompleted == false) iar.AsyncWaitHandle.WaitOne(1);
                observer.Stop();
            }

            if (this.m_flgWritingTimeout == true && this.m_flgWritingCompleted == false)
            {
                throw new WebException("Custom beginwrite timeout", WebExceptionStatus.Timeout);
            }
        }
        #endregion

        #endregion
    }
}
