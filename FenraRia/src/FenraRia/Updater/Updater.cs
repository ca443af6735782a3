/*
 * Checks a remote update description on a background worker and, if it names a newer version for
 * the given product, offers the update. An MSI package is downloaded into a temporary folder and
 * launched; any other file is shown as a link in a dialog. CheckUpdateAsync starts the check, and
 * the worker stores the package address and version in fields that the completion handler reads
 * afterwards. For an MSI the user is asked first, the download runs while a modal progress dialog
 * is shown, and a successful download starts the installer and closes the owner window. UpdateXml
 * loads the description file, requires a product element with the requested id and reads values
 * from its main module.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Xml;


namespace FenraRia.Updater
{
    public class Updater
    {
        #region Properties
        #region - UpdateNoticeMessage -
        /// <summary>
        /// When true, a check that finds no update shows nothing; CheckUpdateAsync overwrites it on
        /// every call.
        /// </summary>
        private bool m_SilentCheck = true;
        /// <summary>
        /// The texts below are write-only settings used by the prompts and dialogs shown after a
        /// check; the defaults are English.
        /// </summary>
        private string m_StrUpdateNoticeMessage = "An updated version is available. Would you like to update?";
        public string UpdateNoticeMessage
        {
            set { m_StrUpdateNoticeMessage = value; }
        }
        #endregion
        #region - UpdateNoticeTitle -
        private string m_StrUpdateNoticeTitle = "Updates available";
        public string UpdateNoticeTitle
        {
            set { m_StrUpdateNoticeTitle = value; }
        }
        #endregion
        #region - UpdateDownloadTitle -
        private string m_StrUpdateDownloadTitle = "Please wait";
        public string UpdateDownloadTitle
        {
            set { m_StrUpdateDownloadTitle = value; }
        }
        #endregion
        #region - StringCurrentVersion -
        private string m_StrCurrentVersion = "Current version";
        public string StringCurrentVersion
        {
            set { m_StrCurrentVersion = value; }
        }
        #endregion
        #region - StringNewVersion -
        private string m_StrNewVersion = "New version";
        public string StringNewVersion
        {
            set { m_StrNewVersion = value; }
        }
        #endregion
        #region - StringUpdateNoticeGoServer -
        private string m_StrUpdateNoticeGoServer = "A new version is available. Please go to following link to get it."; 
        public string StringUpdateNoticeGoServer
        {
            set { m_StrUpdateNoticeGoServer = value; }
        }
        #endregion
        #region - StringNoticeNoUpdate -
        private string m_StrNoticeNoUpdate = "No update available.";
        public string StringNoticeNoUpdate
        {
            set { m_StrNoticeNoUpdate = value; }
        }
        #endregion
        #endregion

        #region Initializer
        /// <summary>
        /// Creates the temporary folder if needed and deletes every .msi file already in it, so
        /// update.msi can only come from the current download. With a null folder it returns early
        /// and m_LocalMsi stays null.
        /// </summary>
        public Updater(Window owner, DirectoryInfo temp_dir)
        {
            this.m_Owner = owner;

            this.m_TemporaryDir = temp_dir;
            if (this.m_TemporaryDir == null) return;

            if(!m_TemporaryDir.Exists)
            {
                m_TemporaryDir.Create();
            }
            this.m_LocalMsi = new FileInfo(Path.Combine(this.m_TemporaryDir.FullName, "update.msi"));
            foreach(FileInfo fi in this.m_TemporaryDir.GetFiles("*.msi"))
            {
                fi.Delete();
            }
        }
        #endregion

        /// <summary>
        /// A call while a previous check is still running is ignored. The server and product id
        /// travel to the worker as an object array, while the current version and silent flag are
        /// stored in fields for the completion handler.
        /// </summary>
        public void CheckUpdateAsync(Uri server, Guid product_id, Version vs_version, bool silent)
        {
            if(m_CheckUpdateWorker != null && m_CheckUpdateWorker.IsBusy)
            {
                return;
            }
            this.m_CurrentVersion = vs_version;
            object[] args = new object[]{server, product_id};
            this.m_SilentCheck = silent;

            m_CheckUpdateWorker = new BackgroundWorker();
            m_CheckUpdateWorker.DoWork += this._do_work_checkupdate;
            m_CheckUpdateWorker.RunWorkerCompleted += this._completed_checkupdate;
            m_CheckUpdateWorker.RunWorkerAsync(args);
        }

        #region Fields
        private BackgroundWorker m_CheckUpdateWorker;
        private Window m_Owner;
        private Uri m_ServerMsi;
        private FileInfo m_LocalMsi;
        private DirectoryInfo m_TemporaryDir;
        private ProgressDialog m_DownloadDialog;
        private WebClient m_DownloadAgent;
        private Version m_CurrentVersion;
        private Version m_NewVersion;
        #endregion

        #region Methods
        /// <summary>
        /// Result stays false unless a strictly newer version is found and, for an MSI, the package
        /// answers with status 200.
        /// </summary>
        private void _do_work_checkupdate(object sender, DoWorkEventArgs e)
        {
            e.Result = false;
            object[] argArray = e.Argument as object[];
            Uri server_uri = (Uri)argArray[0];
            Guid guid = (Guid) argArray[1];


            UpdateXml up_info = null;
            // LoadFrom yields null for an unreadable file or one without the product, which ends
            // the check as 'no update'.
            up_info = UpdateXml.LoadFrom(server_uri, guid);

            if (up_info == null) return;
            if (up_info.Version <= this.m_CurrentVersion) return;

            // An absolute 'file' value is used as is. Otherwise it is resolved against the server
            // address, so 'pkg/setup.msi' lands relative to the description file's folder.
            if(!Uri.TryCreate(up_info.File, UriKind.Absolute, out m_ServerMsi))
                Uri.TryCreate(server_uri, up_info.File, out m_ServerMsi);

            // Only MSI addresses are probed for existence; a non-MSI address is accepted without a
            // request, since it is only shown as a link.
            if(_check_http_is_msi(m_ServerMsi)) if(!_check_http_exist(m_ServerMsi)) return;
            e.Result = true;
            m_NewVersion = up_info.Version;
        }

        /// <summary>
        /// The worker is disposed and cleared first, so a later CheckUpdateAsync can start a new
        /// one.
        /// </summary>
        private void _completed_checkupdate(object sender, RunWorkerCompletedEventArgs e)
        {
            m_CheckUpdateWorker.Dispose();
            m_CheckUpdateWorker = null;

            if ((bool)(e.Result) == false)
            {
                if(!this.m_SilentCheck) MessageBox.Show(m_StrNoticeNoUpdate);
                return;
            }

            // An MSI is offered for download with Cancel as the default button. Any other file
            // type is shown with both versions and a link for manual download.
            if (this._check_http_is_msi(m_ServerMsi))
            {
                if (MessageBoxResult.OK == MessageBox.Show(m_Owner, m_StrUpdateNoticeMessage,
                    m_StrUpdateNoticeTitle, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.Cancel))
                {
                    this.m_DownloadDialog = ProgressDialog.Create(m_Owner, m_StrUpdateDownloadTitle);
                    // The download starts from the dialog's Loaded handler, so progress updates
                    // have a visible dialog to write to; ShowDialog blocks until the dialog
                    // closes.
                    m_DownloadDialog.Loaded += this._download_update_async;
                    m_DownloadDialog.ShowDialog();
                }
            }
            else
            {
                StringBuilder sb = new StringBuilder(m_StrCurrentVersion + ":\t" + m_CurrentVersion);
                sb.AppendLine();
                sb.AppendLine(m_StrNewVersion + ":\t" + m_NewVersion);
                sb.AppendLine();
                sb.Append(m_StrUpdateNoticeGoServer);
                LinkDialog linkDialog = new LinkDialog()
                {
                    Owner = this.m_Owner,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ShowInTaskbar = false,
                    Topmost = true,
                    Title = m_StrUpdateNoticeTitle,
                    txtMessage = { Text = sb.ToString() },
                    lnkServer = { NavigateUri = m_ServerMsi },
                    lnkText = { Text = m_ServerMsi.ToString(), ToolTip = m_ServerMsi, }
                };
                linkDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Uses WebClient events for progress and completion, and hooks dialog closing so that
        /// closing the dialog cancels a running download.
        /// </summary>
        private void _download_update_async(object sender, RoutedEventArgs e)
        {
            m_DownloadAgent = new WebClient();
            m_DownloadAgent.DownloadProgressChanged += this._download_progress_changed;
            m_DownloadAgent.DownloadFileCompleted += this._download_completed;

            if(this.m_DownloadDialog != null)
            {
                m_DownloadDialog.Closing += this.m_DownloadDialog_Closing;
            }

            m_DownloadAgent.DownloadFileAsync(m_ServerMsi, m_LocalMsi.FullName);
        }


        /// <summary>
        /// Closing while the client is busy cancels the transfer; _download_completed then sees
        /// Cancelled and does nothing more.
        /// </summary>
        private void m_DownloadDialog_Closing(object sender, CancelEventArgs e)
        {
            if(this.m_DownloadAgent != null && this.m_DownloadAgent.IsBusy)
            {
                this.m_DownloadAgent.CancelAsync();
                this.m_DownloadDialog.DialogResult = false;
            }
        }

        private void _download_progress_changed(object sender, DownloadProgressChangedEventArgs e)
        {
            if(this.m_DownloadDialog != null)
                this.m_DownloadDialog.Progress = e.ProgressPercentage;
        }

        /// <summary>
        /// Only a download that finished without error or cancellation is started as a process for
        /// its file path, after which the dialog and the owner window close. An error just closes
        /// the dialog. A cancel needs nothing here, since the dialog is already closing.
        /// </summary>
        private void _download_completed(object sender,AsyncCompletedEventArgs e)
        {
            if(!e.Cancelled && e.Error == null)
            {
                Process.Start(this.m_LocalMsi.FullName);

                m_DownloadDialog.Close();
                m_Owner.Close();
            }
            else if(e.Error != null)
            {
                m_DownloadDialog.Close();
            }
        }

        /// <summary>
        /// Looks at the path part only, so a query string is ignored, and compares the extension
        /// case-insensitively: '/files/Setup.MSI?x=1' counts as MSI.
        /// </summary>
        private bool _check_http_is_msi(Uri uri)
        {
            if (uri == null) return false;
            return Path.GetExtension(uri.AbsolutePath).Equals(".msi", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Sends a request and treats only status 200 as existing. GetResponse throws for error
        /// statuses and network failures, and the catch turns those into false. Any response
        /// obtained is closed in the finally block.
        /// </summary>
        private bool _check_http_exist(Uri uri)
        {
            bool ret = false;
            HttpWebRequest req = null;
            HttpWebResponse res = null;
            try
            {
                req = (HttpWebRequest)WebRequest.Create(uri);
                res = (HttpWebResponse)req.GetResponse();
                ret = (res.StatusCode == HttpStatusCode.OK);
            }
            catch
            {
                ret = false;
            }
            finally
            {
                if (res != null) res.Close();
            }
            return ret;
        }
        #endregion
    }

    public class UpdateXml
    {
        /// <summary>
        /// Namespace bound to the 'ad' prefix used by every XPath query in this class.
        /// </summary>
        private string c_UpdateXmlNameSpace = "http://schemas.britedex.org/ame-update-1-0";

        /// <summary>
        /// Both overloads turn any load or parse failure, including a missing matching product,
        /// into null; the file overload also returns null for a file that does not exist.
        /// </summary>
        public static UpdateXml LoadFrom(Uri uri, Guid id)
        {
            try
            {
                return new UpdateXml(uri.OriginalString, id);
            }
            catch
            {
                return null;
            }
        }

        public static UpdateXml LoadFrom(FileInfo file, Guid id)
        {
            if (!file.Exists) return null;

            try
            {
                return new UpdateXml(file.FullName, id);
            }
            catch
            {
                return null;
            }
        }

        private XmlDocument m_XDoc;
        private XmlNamespaceManager m_XmlNs;

        private UpdateXml(string path, Guid id)
        {
            m_XDoc = new XmlDocument();
            XmlReaderSettings settings = new XmlReaderSettings();
            // DTDs are ignored rather than processed while reading the document from the given
            // path or address.
            settings.DtdProcessing = DtdProcessing.Ignore;
            using (XmlReader reader = XmlReader.Create(path, settings))
            {
                m_XDoc.Load(reader);
            }
            m_XmlNs = new XmlNamespaceManager(m_XDoc.NameTable);
            m_XmlNs.AddNamespace("ad", c_UpdateXmlNameSpace);

            // Each pass re-runs the product query and examines the first product in document
            // order, removing it when its id differs. An id that is not a valid GUID makes the
            // constructor throw.
            for (int i = 0; i < m_XDoc.SelectNodes("//ad:product", m_XmlNs).Count; )
            {
                XmlNode product = m_XDoc.SelectNodes("//ad:product", m_XmlNs)[0];
                if (new Guid(product.Attributes["id"].Value) != id)
                {
                    product.ParentNode.RemoveChild(product);
                    continue;
                }
                i++;
            }

            // Throws when no product with the requested id remains, which LoadFrom reports as
            // null.
            if (m_XDoc.SelectNodes("//ad:product", m_XmlNs).Count <= 0) throw new XmlException("No match product");
        }


        /// <summary>
        /// Falls back to Guid.Empty when the id attribute is missing or not a GUID.
        /// </summary>
        public Guid ProductId
        {
            get 
            {
                try
                {
                    return new Guid(_get_value("id"));
                }
                catch
                {
                    return Guid.Empty;
                }
            }
        }

        public string ProductName
        {
            get { return _get_value("productName"); }
        }

        public string Manufacturer
        {
            get { return _get_value("manufacturer"); }
        }

        public string File
        {
            get { return _get_value("file"); }
        }

        /// <summary>
        /// A missing or malformed version becomes 0.0.0.0.
        /// </summary>
        public Version Version
        {
            get 
            {
                try
                {
                    return new Version(_get_value("version"));
                }
                catch
                {
                    return new Version(0, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Reads 'id' from the first product's attribute, and productName or manufacturer from the
        /// first element with that name in the document. Every other name comes from the first
        /// 'main' module under a product update that has such a child element. Missing values and
        /// any exception give an empty string.
        /// </summary>
        private string _get_value(string name)
        {
            try
            {
                if(name.Equals("id", StringComparison.OrdinalIgnoreCase))
                {
                    return m_XDoc.SelectSingleNode("//ad:product", m_XmlNs).Attributes[name].Value;
                }
                else if (name.Equals("productName", StringComparison.OrdinalIgnoreCase) || name.Equals("manufacturer", StringComparison.OrdinalIgnoreCase))
                {
                    return m_XDoc.SelectSingleNode("//ad:product", m_XmlNs).SelectSingleNode("//ad:" + name, m_XmlNs).InnerText;
                }
                else
                {
                    foreach (XmlNode node in m_XDoc.SelectNodes("//ad:product/ad:update/ad:module", m_XmlNs))
                    {
                        if (node.Attributes["name"].Value.Equals("main", StringComparison.OrdinalIgnoreCase))
                        {
                            XmlNode target = node.SelectSingleNode("ad:" + name , m_XmlNs);
                            if (target != null) return target.InnerText;
                        }
                    }
                    return string.Empty;
                }
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
