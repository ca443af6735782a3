/*
 * Keeps a schedule's content items in a map keyed by file name, and supports adding, looking up,
 * totalling and removing them. Adding reuses an entry whose name and path both match, and refuses
 * one whose name is already taken by another path. Removal first checks the owner schedule's
 * playlists, so content still used by a file play item is kept.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace ZennoLix.Panda.Task
{
    public class ContentLibrary
    {
        #region Properties

        Schedule m_Owner;
        public Schedule Owner
        {
            get { return m_Owner; }
        }

        Dictionary<String, Content> m_ContentMap = new Dictionary<string, Content>();

        #endregion

        #region Construction

        public ContentLibrary(Schedule owner)
        {
            m_Owner = owner;
        }

        #endregion

        #region Functions

        public Dictionary<String, Content> GetAllContents()
        {
            return m_ContentMap;
        }

        public Content AddContent(String contentPathName)
        {
            // An empty uuid sends the call to the Content.Create overload that takes only the
            // path.
            return this.AddContent(String.Empty, contentPathName);
        }

        public Content AddContent(String uuid, String contentPathName)
        {
            // 1) Avoid the duplication, the already existing one will be returned
            // 2) Return null if there is no such content path

            Content newContent = uuid == String.Empty ?
                Content.Create(contentPathName) :
                Content.Create(uuid, contentPathName);

            if (newContent == null)
                return null;

            // Keys are FileName values, so a second content with the same FileName but a different
            // FilePath is refused with null rather than replacing the first.
            if (m_ContentMap.ContainsKey(newContent.FileName))
            {
                // The path maybe point to another file
                if (m_ContentMap[newContent.FileName].FilePath == newContent.FilePath)
                    return m_ContentMap[newContent.FileName];
                return null;
            }

            m_ContentMap.Add(newContent.FileName, newContent);
            return newContent; 
        }

        public Content GetContent(String uuid_or_src)
        {
            // Each entry is checked by UUID and then by FilePath, and the first entry in map order
            // that matches either one wins.
            foreach (var item in m_ContentMap)
            {
                if (item.Value.UUID == uuid_or_src)
                    return item.Value;
                if (item.Value.FilePath == uuid_or_src)
                    return item.Value;
            }

            // For legacy stuffs
            if (m_ContentMap.ContainsKey(uuid_or_src))
                return m_ContentMap[uuid_or_src];

            return null; 
        }

        public long GetTotalSize()
        {
            // Sums FileSize over every entry, so an empty library gives 0.
            long result = 0L;
            foreach (var item in m_ContentMap)
            {
                result += item.Value.FileSize;
            }

            return result; 
        }

        public bool RemoveContent(Content delContent)
        {
            // Make sure it won't be used in any FilePlayitem of the playlists
            foreach (var pl in m_Owner.PlaylistPool.PlaylistsCopy)
            {
                // Both loops walk copies of the playlist and item lists. Any file play item whose
                // content has the same FilePath blocks removal and returns false.
                foreach (var item in pl.PlayitemsCopy)
                {
                    if (item.IsFilePlayitem)
                    {
                        FilePlayitem fpItem = (FilePlayitem)item;
                        if (fpItem.Content != null && fpItem.Content.FilePath == delContent.FilePath)
                            return false; 
                    }
                }
            }

            try
            {
                // Removal uses the FileName key, the same key AddContent stored the entry under.
                m_ContentMap.Remove(delContent.FileName);
            }
            catch
            {
                return false;
            }

            return true; 
        }

        #endregion
    }
}
