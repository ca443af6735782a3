/*
 * Holds two string maps. Fixed settings are registered once and never change; variable settings
 * have defaults and are what SetValue, ResetValue, Load and Save work on. A subclass calls
 * InitFixSettings, then InitVarSettings, then SetVarSettingsFile, then Load. GetValue looks in the
 * fixed map first, and InitVarSettings skips a name that is already fixed. The file is XML with a
 * "settings" root and one child element per variable, named after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Text;

namespace ZennoLix.Settings
{
    public class SettingsBase
    {
        private FileInfo m_VarSettingsFile;
        private Dictionary<string, string> m_FixSettings = new Dictionary<string, string>();
        private Dictionary<string, string> m_VarSettings = new Dictionary<string, string>();
        /// <summary>
        /// Defaults of both kinds. ResetValue reads it for variables only.
        /// </summary>
        private Dictionary<string, string> m_DefaultValue = new Dictionary<string, string>();
        /// <summary>
        /// Taken only by Save; reads and writes of values do not lock.
        /// </summary>
        private object m_Lock = new object();

        protected SettingsBase() { }

        /// <summary>
        /// Runs only while both maps are empty, so a second call, or a call after InitVarSettings,
        /// does nothing. Pairs are read two at a time: an empty name is skipped, a final name with
        /// no value is skipped, and a repeated name keeps its first value. For
        /// {"a","1","a","2","b"} only a = "1" is added.
        /// </summary>
        protected void InitFixSettings(string[] nameDefaultValueArray)
        {
            if (m_FixSettings.Count == 0 && m_VarSettings.Count == 0)
            {
                for (int i = 0; i < nameDefaultValueArray.Length; i += 2)
                {
                    // Index fixed.
                    if (nameDefaultValueArray[i].Length == 0) continue;

                    // Value default.
                    if (nameDefaultValueArray.Length <= i + 1) continue;

                    // Pass if present.
                    if (m_FixSettings.ContainsKey(nameDefaultValueArray[i])) continue;

                    m_DefaultValue.Add(nameDefaultValueArray[i], nameDefaultValueArray[i + 1]);
                    m_FixSettings.Add(nameDefaultValueArray[i], nameDefaultValueArray[i + 1]);
                }
            }
        }

        /// <summary>
        /// Runs only while no variables exist. Apart from also skipping names already fixed, it
        /// applies the same pairing rules.
        /// </summary>
        protected void InitVarSettings(string[] nameDefaultValueArray)
        {
            if (m_VarSettings.Count == 0)
            {
                for (int i = 0; i < nameDefaultValueArray.Length; i += 2)
                {
                    // Index fixed.
                    if (nameDefaultValueArray[i].Length == 0) continue;

                    // Value default.
                    if (nameDefaultValueArray.Length <= i + 1) continue;

                    // Pass if present.
                    if (m_VarSettings.ContainsKey(nameDefaultValueArray[i])) continue;
                    if (m_FixSettings.ContainsKey(nameDefaultValueArray[i])) continue;

                    m_DefaultValue.Add(nameDefaultValueArray[i], nameDefaultValueArray[i + 1]);
                    m_VarSettings.Add(nameDefaultValueArray[i], nameDefaultValueArray[i + 1]);
                }
            }
        }

        protected void SetVarSettingsFile(string file)
        {
            m_VarSettingsFile = new FileInfo(file);
        }

        /// <summary>
        /// An unknown name gives the empty string, not null.
        /// </summary>
        protected string GetValue(string name)
        {
            if (m_FixSettings.ContainsKey(name))
            {
                return m_FixSettings[name];
            }
            if (m_VarSettings.ContainsKey(name))
            {
                return m_VarSettings[name];
            }
            return String.Empty;
        }

        /// <summary>
        /// Changes only variables. It returns false for a fixed or unknown name, and that value is
        /// left as it was.
        /// </summary>
        protected Boolean SetValue(string name, string value)
        {
            if (m_VarSettings.ContainsKey(name))
            {
                m_VarSettings[name] = value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fixed and unknown names are ignored.
        /// </summary>
        protected void ResetValue(string name)
        {
            if (m_VarSettings.ContainsKey(name))
            {
                m_VarSettings[name] = m_DefaultValue[name];
            }
        }

        /// <summary>
        /// Does nothing until a file is set. If the file cannot be opened because of an IO or
        /// access error, nothing is saved and no error is raised. Every variable is written with
        /// its current value, using its name as the element name, so names must be valid XML names.
        /// </summary>
        protected void Save()
        {
            if (m_VarSettingsFile != null)
            {
                XmlTextWriter x = null;
                lock (m_Lock)
                {
                    try
                    {
                        x = new XmlTextWriter(m_VarSettingsFile.FullName, Encoding.UTF8);
                    }
                    catch (IOException)
                    {
                        return;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        return;
                    }
                    x.Formatting = Formatting.Indented;
                    x.Indentation = 2;
                    x.WriteStartDocument();
                    x.WriteStartElement("settings");
                    foreach (KeyValuePair<string, string> kvp in m_VarSettings)
                    {
                        x.WriteStartElement(kvp.Key);
                        x.WriteString(kvp.Value);
                        x.WriteEndElement();
                    }
                    x.WriteEndElement();
                    x.WriteEndDocument();
                    x.Close();
                }
            }
        }

        protected void Load()
        {
            // A missing file keeps the current values, and so does a file that is not well-formed
            // XML.
            if (m_VarSettingsFile != null && m_VarSettingsFile.Exists)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                try
                {
                    doc.Load(m_VarSettingsFile.FullName);
                }
                catch (XmlException)
                {
                    return;
                }
                // Only registered names are read, so extra elements in the file are ignored and a
                // missing element keeps the default. The path is relative to the document, so the
                // root must be "settings".
                foreach (string key in new List<string>(m_VarSettings.Keys))
                {
                    XmlNode node = doc.SelectSingleNode("settings/" + key);
                    if (node != null)
                    {
                        m_VarSettings[key] = node.InnerText;
                    }
                }
            }
        }
    }
}
