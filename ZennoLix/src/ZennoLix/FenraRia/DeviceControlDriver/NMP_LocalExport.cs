/*
 * Prepares a local export of a schedule to removable media for an NMP or HMP player. It decides
 * which items to delete from the media, and builds maps from local source paths to destination
 * paths on the media for content, playlists, password or configuration files and firmware.
 * Generated files such as password.txt, HMP.conf, playlists and config files are first written to
 * TemporaryFolder under fixed or GUID names, and the caller performs the copies. Properties must
 * be set in order (Device, then MediaType, then MediaRoot, and NullPassword before Password)
 * because each setter validates against the earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using ZennoLix.Panda;
using ZennoLix.Panda.Task;
using ZennoLix.Panda.Translator;
using ZennoLix.Device;
using ZennoLix.Utilities;

#region NameSpace ZennoLix.FenraRia.DeviceControlDriver
namespace ZennoLix.FenraRia.DeviceControlDriver
{
    /* ************************************
     * NMP Local Export
     */
    public class NMP_LocalExport : LocalExport
    {
        #region Definitions

        /// <summary>
        /// Unknown until Device is set; while it is Unknown, MediaType assignments are dropped
        /// without error.
        /// </summary>
        private DeviceType m_DeviceType = DeviceType.Unknown;
        private ExportMedia m_ExportMedia = ExportMedia.Unknown;
        private string m_TemporaryFolder = String.Empty;

        /// <summary>
        /// Derived in the MediaRoot setter and never assigned anywhere else.
        /// </summary>
        private string m_MediaPath = String.Empty;
        private string m_Root = String.Empty;
        /// <summary>
        /// Starts true, so an NMP exports without a password unless NullPassword is set to false;
        /// choosing HMP forces it to false.
        /// </summary>
        private bool m_NullPassword = true;
        private string m_Password = String.Empty;        

        #endregion

        #region Public Properties
        public override DeviceType Device { 
            get {
                return m_DeviceType;
            }            
            set { 
                // Only NMP and HMP are accepted; setting HMP also turns NullPassword off, since
                // HMP exports always write an admin password.
                if (value != DeviceType.NMP && value != DeviceType.HMP) {
                    throw new Exception("Supprt HMP and NMP only");
                }
                m_DeviceType = value;
                if (value == DeviceType.HMP) {
                    m_NullPassword = false;
                }
            }
        }

        public override string MediaRoot { 
            get {
                return m_Root;
            }
            set {
                // For USB media the content lives in a Sync subfolder: root "E:\" gives MediaPath
                // "E:\Sync"; other media use the root itself. MediaPath is computed only here, so
                // changing MediaType afterwards leaves it stale until MediaRoot is set again.
                if (m_ExportMedia == ExportMedia.Unknown) {
                    throw new Exception("Set MediaType first");
                }
                m_Root = value;
                if (m_ExportMedia == ExportMedia.USB) {
                    m_MediaPath = System.IO.Path.Combine(m_Root, "Sync");
                }
                else {
                    m_MediaPath = m_Root;
                }
            }
        }

        public override string MediaPath { 
            get {
                return m_MediaPath;
            }
        }

        public override ExportMedia MediaType {
            get {
                return m_ExportMedia;
            }
            set {
                // An NMP accepts any media value, an HMP accepts only USB and throws otherwise,
                // and with no device chosen the value is dropped and MediaType stays Unknown.
                if (m_DeviceType == DeviceType.NMP) {
                    m_ExportMedia = value;
                    return;
                }

                if (m_DeviceType == DeviceType.HMP) {
                    if (value == ExportMedia.USB) {
                        m_ExportMedia = value;
                        return;
                    }
                    throw new Exception("HMP not support " + value.ToString());
                }

            }
        }

        public override string TemporaryFolder { 
            get {
                return m_TemporaryFolder;
            }
            set {
                m_TemporaryFolder = value;
            }
        }

        public override bool NullPassword {
            get {
                return m_NullPassword;
            }
            set {
                // The checks use the current Device and MediaType, so the NMP compact-flash rule
                // applies only if MediaType was set before this call.
                if (m_DeviceType == DeviceType.HMP) {
                    if (value == true) {
                        throw new Exception("HMP need password");
                    }
                }
                if (m_DeviceType == DeviceType.NMP && m_ExportMedia == ExportMedia.CompactFlash) {
                    if (value == false) {                        
                        throw new Exception("NMP CF is not need password"); 
                    }
                    
                }
                m_NullPassword = value;
            }
        }

        public override string Password {
            get {
                return m_Password;
            }
            set {
                // Throws while NullPassword is true, so an NMP needs NullPassword set to false
                // before a password can be stored.
                if (m_NullPassword == true) {
                    throw new Exception("Null password");
                }
                m_Password = value;
            }
        }
        #endregion

        /***
         * \brief Get delete list from local
         */
        public override bool GetDeleteList(Dictionary<string, FileType> DeleteList)
        {
            // Builds the set of items to remove before a new export: named files directly in the
            // root (including those GetExportList and the NMP firmware export put there),
            // PLAYLIST.* in MediaPath, and the media folder as a directory. Folders that do not
            // exist are skipped. For USB with root E:\, playlists are looked for in E:\Sync and
            // E:\Sync\media is listed. Any exception empties DeleteList and returns false.
            List<string> deleteList = null;
       
            try {
                DeleteList.Clear();
                deleteList = new List<string>();

                if (System.IO.Directory.Exists(m_Root)) {
                    // GetFiles searches only the top level of the folder, so matching files in
                    // subfolders are not listed.
                    deleteList.AddRange(System.IO.Directory.GetFiles(m_Root, "password.txt"));
                    deleteList.AddRange(System.IO.Directory.GetFiles(m_Root, "HMP.conf"));
                    deleteList.AddRange(System.IO.Directory.GetFiles(m_Root, "bank30.rom.generic.eng"));
                    deleteList.AddRange(System.IO.Directory.GetFiles(m_Root, "checksum.s"));
                    deleteList.AddRange(System.IO.Directory.GetFiles(m_Root, "maintenance.sh"));
                    deleteList.AddRange(System.IO.Directory.GetFiles(m_Root, "rootfs.jffs2.pad"));
                    deleteList.AddRange(System.IO.Directory.GetFiles(m_Root, "updater.sign"));
                    deleteList.AddRange(System.IO.Directory.GetFiles(m_Root, "*-UPGRADE-*"));
                }
                if (System.IO.Directory.Exists(m_MediaPath)) {
                    deleteList.AddRange(System.IO.Directory.GetFiles(m_MediaPath, "PLAYLIST.*"));
                }

                foreach (string str in deleteList) {
                    DeleteList.Add(str, FileType.File);
                }
                if (System.IO.Directory.Exists(System.IO.Path.Combine(m_MediaPath, "media"))) {
                    DeleteList.Add(System.IO.Path.Combine(m_MediaPath, "media"), FileType.Directory);
                }
                        
                return true;
            }
            catch {
                DeleteList.Clear();
                return false;
            }
        }

        /***
         * \brief Get the export files from program
         */
        public override bool GetExportList(Schedule ScheduleObject, Dictionary<string, string> CopyList)
        {
            // Fills CopyList with source-to-destination pairs and writes the generated files into
            // TemporaryFolder as it goes. On any exception it returns false without clearing
            // CopyList, so pairs added before the failure remain, and temporary files already
            // written stay on disk.
            try {
                CopyList.Clear();

                string temporayFile = String.Empty;
                string mediaFile = String.Empty;

                // An NMP with a password gets password.txt in the root holding the password as
                // ASCII bytes, with non-ASCII characters encoded as '?'; an NMP without a password
                // gets no file here.
                if (m_DeviceType == DeviceType.NMP && m_NullPassword == false) {
                    temporayFile = System.IO.Path.Combine(m_TemporaryFolder, "password.txt");
                    mediaFile = System.IO.Path.Combine(m_Root, "password.txt");
                    using (System.IO.FileStream fs = System.IO.File.Create(temporayFile)) {
                        byte[] info = new System.Text.ASCIIEncoding().GetBytes(m_Password);
                        fs.Write(info, 0, info.Length);
                    }
                    CopyList.Add(temporayFile, mediaFile);
                }
                //
                //HMP set for conf and password
                //
                else if (m_DeviceType == DeviceType.HMP) {
                    temporayFile = System.IO.Path.Combine(m_TemporaryFolder, "HMP.conf");
                    mediaFile = System.IO.Path.Combine(m_Root, "HMP.conf");
                    using (System.IO.FileStream fs = System.IO.File.Create(temporayFile)) {
                        string parms = "admin_password='" + m_Password + "'\r\n";
                        foreach (Layout layout in ScheduleObject.LayoutPool.Layouts) {
                            // Only the first layout decides the ratio, because both paths break
                            // out of the loop. 800×600 gives exactly 4/3 and writes '4 3';
                            // 1920×1080 writes '16 9'. Exact equality holds for any true 4:3 size
                            // because both divisions round to the same double; a zero height
                            // yields infinity or NaN and falls to '16 9'. With no layouts no
                            // aspect_ratio line is written.
                            if ((double)layout.Size.Width / layout.Size.Height == 4.0/3.0) {
                                parms = parms + "aspect_ratio='4 3'\r\n";
                                break;
                            }
                            parms = parms + "aspect_ratio='16 9'\r\n";
                            break;
                        }
                        
                        
                        byte[] info = new System.Text.ASCIIEncoding().GetBytes(parms);
                        fs.Write(info, 0, info.Length);
                    }
                    CopyList.Add(temporayFile, mediaFile);
                }

                //
                // Create Play list
                //
                ZennoLix.Panda.Translator.ScheduleTranslator Translator = new ZennoLix.Panda.Translator.ScheduleTranslator(ScheduleObject);
                // The translator is initialised before any playlist is generated or exported from
                // it.
                Translator.initilize_translator();

                // Looping mode copies the playlists directly; any other mode puts a feature-check
                // playlist under each playlist name that refers to the real playlist and, where
                // given, to fw_error.jpg.
                if (ScheduleObject.GetMetaValue("_shceduleMode").ToLower().Equals("looping")) {
               
                    if (m_DeviceType == DeviceType.NMP) {
                        //write PLAYLIST
                        Translator.GeneratePlaylist("NMP");
                        // Temporary names are fresh GUIDs, so each generated playlist has its own
                        // source key and the Add calls do not collide with one another.
                        temporayFile = System.IO.Path.Combine(TemporaryFolder, Guid.NewGuid().ToString());
                        Translator.ExportPlaylist(0, temporayFile);
                        mediaFile = System.IO.Path.Combine(m_MediaPath, "PLAYLIST");
                        CopyList.Add(temporayFile, mediaFile);
                    }//write playlist.x
                    else {
                        Translator.GeneratePlaylist("HMP");

                        // HMP always gets four playlists, indexes 0 to 3, copied as PLAYLIST.0 to
                        // PLAYLIST.3.
                        for (int index = 0; index < 4; index++) {
                            temporayFile = System.IO.Path.Combine(TemporaryFolder, Guid.NewGuid().ToString());
                            Translator.ExportPlaylist(index, temporayFile);
                            DeviceFile File = new DeviceFile();
                            mediaFile = System.IO.Path.Combine(m_MediaPath, "PLAYLIST." + index);
                            CopyList.Add(temporayFile, mediaFile);
                        }
                    }

                }
                else {
                
                    if (m_DeviceType == DeviceType.NMP) {
                        //write PLAYLIST
                        Translator.GeneratePlaylist("NMP");
                        temporayFile = System.IO.Path.Combine(TemporaryFolder, Guid.NewGuid().ToString());
                        // The file copied to PLAYLIST is the feature-check playlist referring to
                        // PLAYLIST.0, and the real playlist for index 0 is copied to PLAYLIST.0.
                        Translator.ExportFeatureCheckPlaylist(temporayFile, "PLAYLIST.0", "fw_error.jpg");
                        mediaFile = System.IO.Path.Combine(m_MediaPath, "PLAYLIST");
                        CopyList.Add(temporayFile, mediaFile);
                        temporayFile = System.IO.Path.Combine(TemporaryFolder, Guid.NewGuid().ToString());                        
                        Translator.ExportPlaylist(0, temporayFile);
                        mediaFile = System.IO.Path.Combine(m_MediaPath, "PLAYLIST.0");
                        CopyList.Add(temporayFile, mediaFile);
                    }//write playlist.x
                    else {
                        Translator.GeneratePlaylist("HMP");
                        
                        for (int index = 0; index < 4; index++) {
                            temporayFile = System.IO.Path.Combine(TemporaryFolder, Guid.NewGuid().ToString());
                            // For index 2, PLAYLIST.2 is the check playlist pointing to
                            // PLAYLIST.2.0, which holds the real playlist; only index 0 names
                            // fw_error.jpg, the others pass an empty string.
                            Translator.ExportFeatureCheckPlaylist(temporayFile, "PLAYLIST." + index + ".0", index == 0 ? "fw_error.jpg" : String.Empty);
                            mediaFile = System.IO.Path.Combine(m_MediaPath, "PLAYLIST." + index);
                            CopyList.Add(temporayFile, mediaFile);
                            temporayFile = System.IO.Path.Combine(TemporaryFolder, Guid.NewGuid().ToString());
                            Translator.ExportPlaylist(index, temporayFile);
                            DeviceFile File = new DeviceFile();
                            mediaFile = System.IO.Path.Combine(m_MediaPath, "PLAYLIST." + index + ".0");
                            CopyList.Add(temporayFile, mediaFile);
                        }
                    }
                    //write default error picture
                    temporayFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppData\\images\\fw_error.jpg");                    
                    // The error image comes from AppData\images under the application base
                    // directory and goes to media/fw_error.jpg, the name the check playlists refer
                    // to; it is added only for non-looping schedules.
                    mediaFile = System.IO.Path.Combine(m_MediaPath, "media/fw_error.jpg");
                    CopyList.Add(temporayFile, mediaFile);
                }
                
                //
                // Copy media File
                //
                foreach (KeyValuePair<string, Content> _pair in ScheduleObject.ContentInfo.GetAllContents()) {
                    Content cur_content = _pair.Value;
                    temporayFile = cur_content.FilePath;
                    // Contents without a file path are skipped. NMP destinations use ShortFileName
                    // and HMP uses FileName, all under MediaPath\media. Two contents with the same
                    // FilePath make Add throw, and the method returns false.
                    if (temporayFile.Length > 0) {
                        string filename = m_DeviceType == DeviceType.NMP ? cur_content.ShortFileName : cur_content.FileName;
                        mediaFile = System.IO.Path.Combine(m_MediaPath, System.IO.Path.Combine("media", filename));
                        CopyList.Add(temporayFile, mediaFile);
                    }
                }

                return true;
            }
            catch {
                return false;
            }
        }

        /***
         * \brief Get the firmware files
         */
        public override bool GetExportFirmwareList(string FilePath, Dictionary<string, string> CopyList)
        {
            // Cleared before the try and again in the catch, so a false result always leaves
            // CopyList empty. Only HMP with USB and NMP with compact flash are handled; any other
            // combination throws inside the try and returns false.
            CopyList.Clear();

            try {
                //
                //Remote update need to write password and HMP.conf to root
                //Copy the firmware package
                if (m_DeviceType == DeviceType.HMP && m_ExportMedia == ExportMedia.USB) {                    
                    if (System.IO.File.Exists(FilePath)) {
                        // The package is copied to the root under its own file name, which is also
                        // the firmware_upgrade value written into HMP.conf below.
                        CopyList.Add(FilePath, System.IO.Path.Combine(m_Root, System.IO.Path.GetFileName(FilePath)));
                    }
                    else {
                        throw new Exception();
                    }
                    //Config
                    DeviceConfiguration config = new DeviceConfiguration();
                    // For a firmware update HMP.conf carries the admin password and the package
                    // name, e.g. admin_password='abc' and firmware_upgrade='pkg.bin' when FilePath
                    // ends in pkg.bin.
                    config.SetCustom("admin_password", m_Password);
                    config.SetCustom("firmware_upgrade", System.IO.Path.GetFileName(FilePath));
                    string filePath = _get_config_file(config);
                    if (filePath == String.Empty) {
                        throw new Exception();
                    }
                    CopyList.Add(filePath, System.IO.Path.Combine(m_Root, "HMP.conf"));
                }
                //
                //Local Update need to copy the decompress firmware package to root
                //exclud password
                else if (m_DeviceType == DeviceType.NMP && m_ExportMedia == ExportMedia.CompactFlash) {
                    //clean temporary Folder
                    System.IO.DirectoryInfo tempFolder = new System.IO.DirectoryInfo(System.IO.Path.Combine(m_TemporaryFolder, "firmware"));
                    // The firmware folder under TemporaryFolder is deleted and recreated so files
                    // left from an earlier unzip are not copied along.
                    if (tempFolder.Exists) {
                        tempFolder.Delete(true);
                    }
                    tempFolder.Create();
                    //unzip the file
                    if (FileSystem.Unzip(FilePath, tempFolder.FullName)) {
                        //Copy local file
                        if (tempFolder.GetFiles("bank30.rom.generic.eng").GetLength(0) > 0 &&
                            tempFolder.GetFiles("checksum.s").GetLength(0) > 0 &&
                            tempFolder.GetFiles("maintenance.sh").GetLength(0) > 0 &&
                            tempFolder.GetFiles("updater.sign").GetLength(0) > 0 &&
                            tempFolder.GetFiles("rootfs.jffs2.pad").GetLength(0) > 0 
                            ) {
                            // Only once all five required files exist at the top level of the
                            // unzipped folder is every top-level file copied to the root;
                            // subfolders are not copied, and no password file is added on this
                            // path.
                            foreach (System.IO.FileInfo file in tempFolder.GetFiles()) {
                                CopyList.Add(file.FullName, System.IO.Path.Combine(m_Root, file.Name));
                            }
                        }
                        else {
                            throw new Exception();
                        }
                    }
                    else {
                        throw new Exception();
                    }
                }
                else {
                    throw new Exception();
                }
                return true;
            }
            catch {
                CopyList.Clear();
                return false;
            }
            
        }

        /// <summary>
        /// Configuration export is not offered by this class; every call throws
        /// NotSupportedException.
        /// </summary>
        public override bool GetExportConfigList(DeviceConfiguration Config)
        {
            throw new NotSupportedException();
        }


        /***
         * Make Config file
         */
        private string _get_config_file(DeviceConfiguration config)
        {
            try {
                // Writes each configuration pair as a key='value' line ended by
                // Environment.NewLine into a GUID-named file in TemporaryFolder and returns its
                // path, or String.Empty on any failure, which GetExportFirmwareList checks before
                // adding HMP.conf.
                string temporayFile = System.IO.Path.Combine(m_TemporaryFolder, Guid.NewGuid().ToString());
                Dictionary<string, string> configList = config.ToDictionary();
                string info = String.Empty;
                foreach (KeyValuePair<string, string> pair in configList) {
                    info += pair.Key + "='" + pair.Value + "'" + Environment.NewLine;
                }
                using (System.IO.FileStream fs = System.IO.File.Create(temporayFile)) {
                    byte[] data = new System.Text.ASCIIEncoding().GetBytes(info);
                    fs.Write(data, 0, data.Length);
                }
                return temporayFile;
            }
            catch {
                return String.Empty;
            }
        }
    }
}
#endregion
