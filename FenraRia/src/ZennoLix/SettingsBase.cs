/*
 * Base for settings classes, with two kinds of named string values. Fixed settings are set once
 * and are read-only. Variable settings start from defaults, can be read from an XML file, and are
 * written back to it on every change. A subclass is expected to call InitFixSettings first, then
 * InitVarSettings, then SetVarSettingsFile and Load. GetValue looks in the fixed settings first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;

namespace ZennoLix
{
    public class SettingsBase
    {
        protected SettingsBase() { }

        private System.IO.FileInfo m_VarSettingsFile = null;
        private Dictionary<string, string> m_FixSettings = new Dictionary<string, string>();
        private Dictionary<string, string> m_VarSettings = new Dictionary<string, string>();
        /// <summary>
        /// Start values for both kinds of setting; ResetValue uses them to restore a variable
        /// setting.
        /// </summary>
        private Dictionary<string, string> m_DefaultValue = new Dictionary<string, string>();
        private Object m_Lock = new Object();

        /// <summary>
        /// Takes pairs of name and value, for example {"a","1","b","2"}. It runs only while both
        /// tables are empty. Entries with an empty name, a repeated name or a trailing name with no
        /// value are skipped, so the first value given for a name is kept.
        /// </summary>
        protected void InitFixSettings(string[] nameDefaultValueArray)
        {
            if (m_FixSettings.Count == 0 && m_VarSettings.Count == 0)
            {
                for (int i = 0; i < nameDefaultValueArray.Length; i += 2)
                {
                    if (nameDefaultValueArray[i].Length > 0 &&
                        nameDefaultValueArray.Length > (i + 1) &&
                        !m_FixSettings.ContainsKey(nameDefaultValueArray[i]))
                    {
                        m_DefaultValue.Add(nameDefaultValueArray[i], nameDefaultValueArray[i + 1]);
                        m_FixSettings.Add(nameDefaultValueArray[i], nameDefaultValueArray[i + 1]);
                    }
                }
            }
        }

        /// <summary>
        /// Runs only while no variable settings exist. Names already used as fixed settings are
        /// skipped, so a fixed value cannot be changed through SetValue.
        /// </summary>
        protected void InitVarSettings(string[] nameDefaultValueArray)
        {
            if (m_VarSettings.Count == 0)
            {
                for (int i = 0; i < nameDefaultValueArray.Length; i += 2)
                {
                    if (nameDefaultValueArray[i].Length > 0 &&
                        nameDefaultValueArray.Length > (i + 1) &&
                        !m_VarSettings.ContainsKey(nameDefaultValueArray[i]) &&
                        !m_FixSettings.ContainsKey(nameDefaultValueArray[i]))
                    {
                        m_DefaultValue.Add(nameDefaultValueArray[i], nameDefaultValueArray[i + 1]);
                        m_VarSettings.Add(nameDefaultValueArray[i], nameDefaultValueArray[i + 1]);
                    }
                }
            }
        }

        protected void SetVarSettingsFile(string file) { m_VarSettingsFile = new System.IO.FileInfo(file); }

        /// <summary>
        /// Unknown names return string.Empty and are not told apart from a setting whose value is
        /// empty.
        /// </summary>
        protected string GetValue(string name)
        {
            if (m_FixSettings.ContainsKey(name))
            {
                return m_FixSettings[name];
            }
            else if (m_VarSettings.ContainsKey(name))
            {
                return m_VarSettings[name];
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Only variable settings can be changed. Each accepted change rewrites the whole file at
        /// once, and false means the name is fixed or unknown.
        /// </summary>
        protected bool SetValue(string name, string value)
        {
            if (m_VarSettings.ContainsKey(name))
            {
                m_VarSettings[name] = value;
                _save();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Restores the default in memory only; nothing is saved until the next SetValue.
        /// </summary>
        protected void ResetValue(string name)
        {
            if (m_VarSettings.ContainsKey(name))
            {
                m_VarSettings[name] = m_DefaultValue[name];
            }
        }

        /// <summary>
        /// Writes every variable setting as a child element of &lt;settings&gt;, in UTF-8 with
        /// two-space indentation. The lock keeps two saves from writing the file at the same time,
        /// and nothing is written if no file has been set.
        /// </summary>
        private void _save()
        {
            System.Text.Encoding encoding = System.Text.Encoding.UTF8;
            if (m_VarSettingsFile != null)
            {
                lock (m_Lock)
                {
                    XmlTextWriter textWriter = new XmlTextWriter(m_VarSettingsFile.FullName, encoding);
                    textWriter.Formatting = Formatting.Indented;
                    textWriter.Indentation = 2;
                    textWriter.WriteStartDocument();
                    textWriter.WriteStartElement("settings");

                    foreach (KeyValuePair<string, string> setting in m_VarSettings)
                    {
                        textWriter.WriteStartElement(setting.Key);
                        textWriter.WriteString(setting.Value);
                        textWriter.WriteEndElement();
                    }

                    textWriter.WriteEndElement();
                    textWriter.WriteEndDocument();
                    textWriter.Close();
                }
            }
        }

        /// <summary>
        /// Overwrites only the variable settings that have a matching element in the file. A
        /// missing file, a file that cannot be parsed, or a missing element leaves the current
        /// values unchanged.
        /// </summary>
        protected void Load()
        {
            if (m_VarSettingsFile != null && m_VarSettingsFile.Exists)
            {
                XmlDocument xmlDocument = new XmlDocument();
                // With no resolver, external resources referenced by the file are not loaded.
                xmlDocument.XmlResolver = null;
                try
                {
                    xmlDocument.Load(m_VarSettingsFile.FullName);
                }
                catch (XmlException)
                {
                    return;
                }

                // The keys are copied first because the loop assigns into the same dictionary it
                // goes through.
                foreach (string name in new List<string>(m_VarSettings.Keys))
                {
                    XmlNode node = xmlDocument.SelectSingleNode("settings/" + name);
                    if (node != null)
                    {
                        m_VarSettings[name] = node.InnerText;
                    }
                }
            }
        }
    }
}
