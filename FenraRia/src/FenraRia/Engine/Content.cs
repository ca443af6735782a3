/*
 * Keeps the media files of a schedule. Each Content pairs a file with a GUID and a table of text
 * metadata, and a ContentLibrary holds the contents keyed by bare file name. Adding a path that is
 * already held returns the stored entry, while a different file with the same name is refused.
 * Lookups accept a UUID, a full path or a file name, and removal is refused while any file
 * playitem in the owner's playlists still points at the path.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenraRia.Engine
{
    public class Content
    {
        public string UUID { get { return this.m_GUID.ToString(); } }

        private Guid m_GUID;
        private System.IO.FileInfo m_File;
        public string FilePath { get { return (m_File == null ? string.Empty : this.m_File.FullName); } }
        public long FileSize { get { return (m_File == null || !this.m_File.Exists) ? 0 : this.m_File.Length; } }
        public string FileName { get { return (m_File == null) ? string.Empty : this.m_File.Name; } }
        /// <summary>
        /// The first eight hex digits of the GUID, the group before its first hyphen, followed by
        /// ".dsa"; empty when there is no file.
        /// </summary>
        public string ShortFileName { get { return (m_File == null) ? string.Empty : this.m_GUID.ToString().Substring(0,8)+".dsa"; } }

        private Dictionary<string, string> m_Meta = new Dictionary<string, string>();

        public Content(string filePathName)
        {
            m_File = new System.IO.FileInfo(filePathName);
            m_GUID = Guid.NewGuid();
        }

        public Content(string uuid, string filePathName)
        {
             // A string that is not a GUID throws here, which the library's AddContent turns into
             // null.
             m_GUID = new Guid(uuid);
             m_File = new System.IO.FileInfo(filePathName);
        }

        public void SetMetaValue(string name, string value)
        {
            // The indexer adds a name that is not yet present and replaces the value of one that
            // is.
            try { this.m_Meta[name] = value; }
            catch { this.m_Meta.Add(name, value); }
        }

        public string GetMetaValue(string name)
        {
            // A name that was never set reads as the empty string, the same as one that was set to
            // empty.
            try { return this.m_Meta[name]; }
            catch { return string.Empty; }
        }

        public Dictionary<string, string> GetMetas()
        {
            // This is the live table, not a copy, so changes made through it go straight into this
            // content.
            return this.m_Meta;
        }
    }

    public class ContentLibrary
    {
        #region Public Properties
        private Schedule m_Owner;
        public Schedule Owner { get { return m_Owner; } }

        #endregion
        #region Private Members

        /// <summary>
        /// Keyed by file name without its folder, so C:\a\clip.mp4 and D:\b\clip.mp4 cannot both be
        /// held.
        /// </summary>
        private Dictionary<string, Content> m_ContentMap = new Dictionary<string, Content>();
 
        #endregion

        #region Public Methods

        public ContentLibrary(Schedule owner)
        {
            m_Owner = owner;
        }

        public Dictionary<string, Content> GetAllContents()
        {
            return m_ContentMap;
        }

        public Content AddContent(string contentPathName)
        {
            try
            {
                Content addContent = new Content(contentPathName);
                // Same name and same full path returns the entry already held, with its own UUID.
                // Same name under another folder returns null and adds nothing.
                if (m_ContentMap.ContainsKey(addContent.FileName))
                    if (m_ContentMap[addContent.FileName].FilePath == addContent.FilePath)
                        return m_ContentMap[addContent.FileName];
                    else
                        return null;
                m_ContentMap.Add(addContent.FileName, addContent);
                return addContent;
            }
            catch
            {
                // A bad path makes the FileInfo constructor throw, and any failure here gives null
                // instead of an exception.
                return null;
            }
        }

        public Content AddContent(string uuid, string contentPathName)
        {
            try
            {
                Content addContent = new Content(uuid, contentPathName);
                // The given UUID is used only for a new entry. When the path is already held, the
                // stored entry comes back with its existing UUID.
                if (m_ContentMap.ContainsKey(addContent.FileName))
                    if (m_ContentMap[addContent.FileName].FilePath == addContent.FilePath)
                        return m_ContentMap[addContent.FileName];
                    else
                        return null;
                m_ContentMap.Add(addContent.FileName, addContent);
                return addContent;
            }
            catch
            {
                return null;
            }
        }

        public Content GetContent(string uuid_or_src)
        {
            foreach (var itr in m_ContentMap)
            {
                // Each entry is tested by UUID, then by full path, before the argument is tried as
                // a file-name key.
                if (itr.Value.UUID == uuid_or_src)
                    return itr.Value;
                if (itr.Value.FilePath == uuid_or_src)
                    return itr.Value;
            }
            if (m_ContentMap.ContainsKey(uuid_or_src))
                return m_ContentMap[uuid_or_src];
            return null;
        }

        public long GetTotalSize()
        {
            long totalSize = 0;
            foreach (var itr in m_ContentMap)
                totalSize += itr.Value.FileSize;
            return totalSize;
        }

        public bool RemoveContent(Content delContent)
        {
            // Any file playitem in any playlist whose content has the same full path keeps the
            // entry, and the method returns false.
            foreach (Playlist playlist in m_Owner.PlaylistPool.PlaylistsCopy)
            {
                foreach (Playitem pi in playlist.PlayitemsCopy)
                {
                    if (pi.IsFilePlayitem)
                    {
                        FilePlayitem fpi = (FilePlayitem)pi;
                        if (fpi.Content != null && fpi.Content.FilePath == delContent.FilePath)
                            return false;
                    }
                }
            }
            try { this.m_ContentMap.Remove(delContent.FileName); }
            catch { return false; }
            return true;
        }

        #endregion 
    }
}
