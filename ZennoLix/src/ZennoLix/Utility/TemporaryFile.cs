using System;
using System.Collections.Generic;
using System.IO;

namespace ZennoLix.Utility
{
    /// <summary>
    /// A file that is deleted when the object is disposed.
    /// </summary>
    public class TemporaryFile : IDisposable
    {
        private string m_FullName;

        public TemporaryFile()
            : this(Path.GetTempFileName())
        {
        }

        public TemporaryFile(string fullName)
        {
            m_FullName = fullName;
        }

        public string FullName
        {
            get { return m_FullName; }
        }

        public FileStream Open(FileMode mode)
        {
            return new FileStream(m_FullName, mode);
        }

        public void Dispose()
        {
            try
            {
                System.IO.File.Delete(m_FullName);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Hands out temporary files in one folder and deletes them all when it is emptied, for files
    /// that must outlive the code that made them (e.g. config files copied later).
    /// </summary>
    public class RecycleBin : IDisposable
    {
        private string m_Folder;
        private List<TemporaryFile> m_Files = new List<TemporaryFile>();

        public RecycleBin(string folder)
        {
            m_Folder = folder;
        }

        /// <summary>
        /// Each call gives a new file, even for the same name.
        /// </summary>
        public TemporaryFile AutoCreateTempFile(string name)
        {
            Directory.CreateDirectory(m_Folder);
            TemporaryFile file = new TemporaryFile(Path.Combine(m_Folder, Guid.NewGuid().ToString("N") + "." + name));
            lock (m_Files)
            {
                m_Files.Add(file);
            }
            return file;
        }

        public void Dispose()
        {
            lock (m_Files)
            {
                foreach (TemporaryFile file in m_Files)
                {
                    file.Dispose();
                }
                m_Files.Clear();
            }
        }
    }
}
