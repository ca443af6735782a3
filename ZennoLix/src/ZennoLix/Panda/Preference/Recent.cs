/*
 * Keeps lists of recent task files, recent content files, exported content file UUIDs and model
 * selection times in memory, and stores them in one XML file. The constructor reads the file once.
 * Each change stays in memory until Save rewrites the whole file. After construction, every public
 * method takes m_Lock, and the getters return copies. The task and content lists are kept newest
 * first, with case-insensitive duplicates removed, and are capped at the limits given to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace ZennoLix.Panda.Preference
{
    /// <summary>
    /// What the user used lately, kept in one XML file across runs: task files and content files
    /// (newest first), the UUID each exported content file goes by on players, and when each model
    /// was last selected.
    /// </summary>
    public sealed class Recent
    {
        private FileInfo m_File;
        /// <summary>
        /// These limits trim a list only when _add_front runs, so lists loaded from the file keep
        /// every entry until the next add.
        /// </summary>
        private int m_MaxTask;
        private int m_MaxContent;
        private List<string> m_Tasks = new List<string>();
        private List<string> m_Contents = new List<string>();
        /// <summary>
        /// Maps a content file path to its UUID. Unlike the two path lists, keys compare
        /// case-sensitively, so paths that differ only in case are separate entries.
        /// </summary>
        private Dictionary<string, string> m_DeviceFiles = new Dictionary<string, string>();
        /// <summary>
        /// One entry per model holds the UtcNow time of its latest selection; a new selection
        /// replaces the old time.
        /// </summary>
        private Dictionary<DeviceType, DateTime> m_ModelSelections = new Dictionary<DeviceType, DateTime>();
        /// <summary>
        /// Guards every list and map in each public method; the constructor fills them without
        /// taking it.
        /// </summary>
        private object m_Lock = new object();

        /// <summary>
        /// Loads the store when it exists; a missing or damaged store starts empty.
        /// </summary>
        public Recent(string file, int maxTask, int maxContent)
        {
            m_File = new FileInfo(file);
            m_MaxTask = maxTask;
            m_MaxContent = maxContent;
            if (!m_File.Exists)
                return;

            XmlDocument doc = new XmlDocument();
            // With no resolver, loading fetches no external DTD or entity.
            doc.XmlResolver = null;
            // Only malformed XML leaves the store empty; I/O errors, such as an unreadable file,
            // still propagate out of the constructor.
            try
            {
                doc.Load(m_File.FullName);
            }
            catch (XmlException)
            {
                return;
            }
            // Elements are read in file order, so the newest-first order Save wrote is restored;
            // elements with unknown names are skipped.
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                // Text, comment and whitespace nodes carry no attributes and are skipped.
                if (node.Attributes == null)
                    continue;
                XmlAttribute path = node.Attributes["path"];
                switch (node.Name)
                {
                    case "task":
                        if (path != null) m_Tasks.Add(path.Value);
                        break;
                    case "content":
                        if (path != null) m_Contents.Add(path.Value);
                        break;
                    case "deviceFile":
                        // A later deviceFile element with the same path overwrites the earlier
                        // one.
                        if (path != null && node.Attributes["uuid"] != null) m_DeviceFiles[path.Value] = node.Attributes["uuid"].Value;
                        break;
                    case "model":
                        DateTime utc;
                        // Save writes the time ending in Z. AssumeUniversal reads a value with no
                        // offset as UTC and AdjustToUniversal converts one with an offset, so the
                        // stored time is UTC. A time that fails to parse drops the entry.
                        if (node.Attributes["type"] != null && node.Attributes["utc"] != null &&
                            DateTime.TryParse(node.Attributes["utc"].Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out utc))
                            m_ModelSelections[DeviceTypeUtility.Parse(node.Attributes["type"].Value)] = utc;
                        break;
                }
            }
        }

        public void Save()
        {
            lock (m_Lock)
            {
                // Creates any missing folders on the path; an existing folder is left as it is.
                m_File.Directory.Create();
                // Replaces the file with the current state, so anything added since construction
                // or the last Save exists only in memory until this runs.
                using (XmlTextWriter x = new XmlTextWriter(m_File.FullName, System.Text.Encoding.UTF8))
                {
                    x.Formatting = Formatting.Indented;
                    x.WriteStartDocument();
                    x.WriteStartElement("recent");
                    foreach (string task in m_Tasks)
                    {
                        x.WriteStartElement("task");
                        x.WriteAttributeString("path", task);
                        x.WriteEndElement();
                    }
                    foreach (string content in m_Contents)
                    {
                        x.WriteStartElement("content");
                        x.WriteAttributeString("path", content);
                        x.WriteEndElement();
                    }
                    foreach (KeyValuePair<string, string> file in m_DeviceFiles)
                    {
                        x.WriteStartElement("deviceFile");
                        x.WriteAttributeString("path", file.Key);
                        x.WriteAttributeString("uuid", file.Value);
                        x.WriteEndElement();
                    }
                    foreach (KeyValuePair<DeviceType, DateTime> model in m_ModelSelections)
                    {
                        x.WriteStartElement("model");
                        x.WriteAttributeString("type", model.Key.ToString());
                        // The round-trip format keeps full precision and the UTC marker, so the
                        // constructor reads back the same instant.
                        x.WriteAttributeString("utc", model.Value.ToString("o", CultureInfo.InvariantCulture));
                        x.WriteEndElement();
                    }
                    x.WriteEndElement();
                    x.WriteEndDocument();
                }
            }
        }

        public string[] GetTaskFiles()
        {
            // Returns a copy, so later adds and removes do not change an array a caller already
            // holds.
            lock (m_Lock) return m_Tasks.ToArray();
        }

        /// <summary>
        /// Moves the file to the front; the oldest ones past the limit drop out.
        /// </summary>
        public void AddTaskFile(string file)
        {
            lock (m_Lock) _add_front(m_Tasks, file, m_MaxTask);
        }

        public void RemoveTaskFile(string file)
        {
            // Removes every case-insensitive match; a path that is not in the list changes
            // nothing.
            lock (m_Lock) m_Tasks.RemoveAll(t => string.Equals(t, file, StringComparison.OrdinalIgnoreCase));
        }

        public string[] GetContentFiles()
        {
            lock (m_Lock) return m_Contents.ToArray();
        }

        public void AddContentFile(string file)
        {
            lock (m_Lock) _add_front(m_Contents, file, m_MaxContent);
        }

        public void RemoveContentFile(string file)
        {
            lock (m_Lock) m_Contents.RemoveAll(t => string.Equals(t, file, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Empty for a file that was never exported.
        /// </summary>
        public string GetDeviceFileUUID(string file)
        {
            lock (m_Lock)
            {
                string uuid;
                return m_DeviceFiles.TryGetValue(file, out uuid) ? uuid : string.Empty;
            }
        }

        public void AddDeviceFile(string file, string uuid)
        {
            lock (m_Lock) m_DeviceFiles[file] = uuid;
        }

        /// <summary>
        /// DateTime.MaxValue for a model never selected.
        /// </summary>
        public DateTime GetModelSelectionLruUtc(DeviceType model)
        {
            lock (m_Lock)
            {
                DateTime utc;
                // MaxValue compares later than any recorded time, so a model never selected sorts
                // after every selected one when ordered ascending by this value.
                return m_ModelSelections.TryGetValue(model, out utc) ? utc : DateTime.MaxValue;
            }
        }

        public void AddModelSelection(DeviceType model)
        {
            lock (m_Lock) m_ModelSelections[model] = DateTime.UtcNow;
        }

        /// <summary>
        /// For [a, B, c] with max 3, adding "b" removes "B" and gives [b, a, c]. Adding "d" then
        /// gives [d, b, a, c], whose fourth entry is cut, leaving [d, b, a].
        /// </summary>
        private static void _add_front(List<string> list, string file, int max)
        {
            list.RemoveAll(t => string.Equals(t, file, StringComparison.OrdinalIgnoreCase));
            list.Insert(0, file);
            // With max 0 the list ends empty, and a negative max makes RemoveRange throw.
            if (list.Count > max)
                list.RemoveRange(max, list.Count - max);
        }
    }
}
