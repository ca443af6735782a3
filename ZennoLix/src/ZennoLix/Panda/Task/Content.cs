/*
 * Represents one media file paired with a Guid identity and a string metadata table. Instances
 * come only from the Create factories, which either generate a new Guid or parse a given one, and
 * the file properties read the stored FileInfo on each access.
 */
using System;
using System.Collections.Generic;

namespace ZennoLix.Panda.Task
{
    public class Content
    {
        private Guid m_GUID;
        public string UUID
        {
            get { return m_GUID.ToString(); }
        }

        private System.IO.FileInfo m_File;
        public string FilePath
        {
            get { if (null == m_File) { return string.Empty; } else { return m_File.FullName; } }
        }
        public long FileSize
        {
            // A file that does not exist reports size 0 rather than throwing.
            get { if (null == m_File || !m_File.Exists) { return 0; } else { return m_File.Length; } }
        }
        public string FileName
        {
            get { if (null == m_File) { return string.Empty; } else { return m_File.Name; } }
        }
        public string ShortFileName
        {
            // Uses the first eight hex digits of the Guid, the part before its first hyphen, plus
            // ".dsa", regardless of the real file name.
            get { if (null == m_File) { return string.Empty; } else { return m_GUID.ToString().Substring(0, 8) + ".dsa"; } }
        }

        private Dictionary<string, string> m_Meta = new Dictionary<string, string>();

        public static Content Create(string filePathName)
        {
            return new Content(Guid.NewGuid(), filePathName);
        }
        /// <summary>
        /// An unparsable uuid string yields null instead of an exception, so callers must check the
        /// result.
        /// </summary>
        public static Content Create(string uuid, string filePathName)
        {
            try
            {
                return new Content(new System.Guid(uuid), filePathName);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private Content(Guid uuid, string filePathName)
        {
            m_GUID = uuid;
            m_File = new System.IO.FileInfo(filePathName);
        }

        public void SetMetaValue(string name, string value)
        {
            m_Meta[name] = value;
        }

        /// <summary>
        /// Returns the same dictionary SetMetaValue writes to, so changes made by a caller affect
        /// this content.
        /// </summary>
        public Dictionary<string, string> GetMetas()
        {
            return m_Meta;
        }
    }
}
