/*
 * Holds the known state of one player device identified by a Guid, plus a static registry that
 * maps that Guid and a model string to a DeviceType and its minimum versions. AddPlayerProfile
 * fills the registry, and the Type property resolves against it on every read. Profiles should
 * therefore be registered before Type, ExportRequiredVersion or ConfigureRequiredVersion are used.
 * Instance data such as name, host, online and job state, settings and status are written through
 * internal setters and the Mutable accessors, and read back through public getters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZennoLix.Collections;
using ZennoLix.Device;
using System.Globalization;

namespace ZennoLix.Panda
{
    public class PlayerStatus
    {
        #region static method
        
        /// <summary>
        /// A Guid prefix used as a registry key; only its first prefixByteCount bytes take part in
        /// matching.
        /// </summary>
        internal class PrefixUuid
        {
            private Guid m_Uuid;

            private int m_PrefixByteCount;

            public PrefixUuid(Guid uuid, int prefixByteCount)
            {
                // Zeroes every byte at index prefixByteCount and beyond, so two Guids sharing a
                // prefix produce equal keys. With a count of 4, only bytes 0 to 3 survive; a zero
                // or negative count zeroes every byte.
                byte[] bytes = uuid.ToByteArray();
                for (int i = 0; i < bytes.Length; i++)
                {
                    if (i > prefixByteCount - 1)
                    {
                        bytes[i] = 0;
                    }
                }
                m_Uuid = new Guid(bytes);
                m_PrefixByteCount = prefixByteCount;
            }

            public bool IsPartOf(Guid uuid)
            {
                // Compares only the prefix bytes against the given Guid and ignores the rest of
                // either Guid.
                return _guid_byte_compare(m_Uuid, uuid, m_PrefixByteCount);
            }

            private static bool _guid_byte_compare(Guid a, Guid b, int bytecount)
            {
                // The count is clamped to 0..16 because a Guid has 16 bytes. With a count of 0 the
                // loop does not run and the result stays false, so such a prefix matches nothing.
                if (bytecount < 0)
                {
                    bytecount = 0;
                }
                if (bytecount > 16)
                {
                    bytecount = 16;
                }
                bool isSame = false;
                byte[] bytesA = a.ToByteArray();
                byte[] bytesB = b.ToByteArray();
                for (int i = 0; i < bytecount; i++)
                {
                    if (bytesA[i].Equals(bytesB[i]))
                    {
                        isSame = true;
                    }
                    else
                    {
                        isSame = false;
                        break;
                    }
                }
                return isSame;
            }

            /// <summary>
            /// Equality uses the masked Guid and the count together, so the same prefix registered
            /// with different lengths gives separate registry entries. GetHashCode combines the
            /// same two fields to stay consistent with it.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                // If parameter cannot be cast to PrefixUuid return false.
                PrefixUuid me = obj as PrefixUuid;
                if ((object)me == null)
                {
                    return false;
                }

                // Return true if the fields match:
                return me.m_Uuid == this.m_Uuid && me.m_PrefixByteCount == this.m_PrefixByteCount;
            }

            public override int GetHashCode()
            {
                return this.m_Uuid.GetHashCode() ^ this.m_PrefixByteCount.GetHashCode();
            }
        }

        /// <summary>
        /// Registry from a Guid prefix to a model-to-type table, in which the model key "default"
        /// serves any model not listed.
        /// </summary>
        internal static Dictionary<PlayerStatus.PrefixUuid, Dictionary<string, DeviceType>> c_PlayerProfileMap = new Dictionary<PrefixUuid, Dictionary<string, DeviceType>>();

        internal static Dictionary<DeviceType, DeviceVersion> c_MinimumVersionExport = new Dictionary<DeviceType, DeviceVersion>();
        internal static Dictionary<DeviceType, DeviceVersion> c_MinimumVersionConfigure = new Dictionary<DeviceType, DeviceVersion>();

        /// <summary>
        /// Walks the registry in dictionary enumeration order and returns from the first prefix
        /// that matches and has either the exact model or a "default" entry. A matching prefix with
        /// neither is skipped, so a later prefix can still match; with no hit the result is
        /// DeviceType.Unknown.
        /// </summary>
        private static DeviceType _uuid_model_to_type(Guid uuid, string model)
        {
            foreach (KeyValuePair<PlayerStatus.PrefixUuid, Dictionary<string, DeviceType>> pair in c_PlayerProfileMap)
            {
                if (pair.Key.IsPartOf(uuid))
                {
                    if (pair.Value.ContainsKey(model))
                    {
                        return pair.Value[model];
                    }
                    else if (pair.Value.ContainsKey("default"))
                    {
                        return pair.Value["default"];
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    continue;
                }
            }
            return DeviceType.Unknown;
        }

        #endregion

        #region member field

        /// <summary>
        /// Set only by the constructor; Type and Mac are both derived from it on each read.
        /// </summary>
        private Guid m_Uuid;
        private string m_Name = string.Empty;
        private string m_Model = string.Empty;
        private string m_ModelDescription = string.Empty;
        private string m_Version = string.Empty;
        private string m_Host = string.Empty;
        /// <summary>
        /// Port defaults to 80 until set.
        /// </summary>
        private int m_Port = 80;
        private string m_Password = string.Empty;

        /// <summary>
        /// DateTime.MinValue in the timestamps below means the event has not happened yet, and
        /// LocalTime relies on this for m_LastGetSettingsTime.
        /// </summary>
        private OnlineState m_OnlineState = OnlineState.Missing;
        private DateTime m_LastOnlineTime = DateTime.MinValue;
        private DateTime m_LastMoniterTime = DateTime.MinValue;
        private DateTime m_LastGetSettingsTime = DateTime.MinValue;

        private JobState m_JobState;
        private string m_JobStateMessage = string.Empty;
        private int m_JobProgressPercentage;
        private SmartDictionary<string, string> m_JobProperty = new SmartDictionary<string, string>();
        private StringBuilder m_Log = new StringBuilder();

        private Dictionary<string, string> m_Settings = new Dictionary<string, string>();
        //在取得這些資料時要先 SyncGetStatus 才有下面的資料可取用
        private SmartDictionary<string, string> m_Status = new SmartDictionary<string, string>();

        #endregion

        #region public property

        public Guid Uuid
        {
            get { return m_Uuid; }
        }

        public DeviceType Type
        {
            get { return _uuid_model_to_type(m_Uuid, m_Model); }
        }

        public string Mac
        {
            get { return _get_mac(); }
        }

        public string Name
        {
            get { return m_Name; }
            internal set { m_Name = value; }
        }

        public string Model
        {
            get { return m_Model; }
            internal set { m_Model = value; }
        }

        public string ModelDescription
        {
            get { return m_ModelDescription; }
            internal set { m_ModelDescription = value; }
        }

        public bool IsWhitebox
        {
            // True when the model is empty, contains "-generic", or the description equals one of
            // two fixed descriptions. The empty and description checks ignore case, while the
            // "-generic" check is case-sensitive.
            get { return m_Model.Equals(string.Empty, StringComparison.OrdinalIgnoreCase) || m_Model.Contains("-generic") || m_ModelDescription.Equals("Full HD Open API Player", StringComparison.OrdinalIgnoreCase) || m_ModelDescription.Equals("Open API Player", StringComparison.OrdinalIgnoreCase); }
        }

        public string Version
        {
            get { return m_Version; }
            internal set { m_Version = value; }
        }

        public string Host
        {
            get { return m_Host; }
            internal set { m_Host = value; }
        }

        public int Port
        {
            get { return m_Port; }
            internal set { m_Port = value; }
        }

        public string Password
        {
            get { return m_Password; }
            internal set { m_Password = value; }
        }

        public DateTime LocalTime
        {
            get
            {
                DateTime localtime = DateTime.MinValue;
                // Parses the "localtime" status value and advances it by the time elapsed since
                // the last settings fetch, so a reported 10:00 fetched five minutes ago reads as
                // 10:05. If no fetch time was recorded, the reported value is returned unchanged;
                // an absent or unparsable value gives DateTime.MinValue.
                if (m_Status.ContainsKey("localtime") && DateTime.TryParse(m_Status["localtime"], out localtime))
                {
                    return localtime + ((m_LastGetSettingsTime == DateTime.MinValue) ? (TimeSpan.Zero) : (DateTime.Now - m_LastGetSettingsTime));
                }
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Flattens the settings into alternating key and value entries, in dictionary enumeration
        /// order: {name: A, volume: 5} gives [name, A, volume, 5].
        /// </summary>
        public string[] Settigns
        {
            get
            {
                List<string> list = new List<string>();
                foreach (KeyValuePair<string, string> pair in m_Settings)
                {
                    list.Add(pair.Key);
                    list.Add(pair.Value);
                }
                return list.ToArray();
            }
        }
        /// <summary>
        /// Returns the live dictionary, not a copy, so assembly code that fills it changes what
        /// GetSettingValue and Settigns return.
        /// </summary>
        internal Dictionary<string, string> MutableSettings
        {
            get { return m_Settings; }
        }
        internal SmartDictionary<string, string> MutableStatus
        {
            get { return m_Status; }
        }

        public OnlineState OnlineState
        {
            get { return m_OnlineState; }
            internal set { m_OnlineState = value; }
        }
        public DateTime LastMoniterTime
        {
            get { return m_LastMoniterTime; }
            internal set { m_LastMoniterTime = value; }
        }
        public DateTime LastOnlineTime
        {
            get { return m_LastOnlineTime; }
            internal set { m_LastOnlineTime = value; }
        }
        public DateTime LastGetSettingsTime
        {
            get { return m_LastGetSettingsTime; }
            internal set { m_LastGetSettingsTime = value; }
        }

        public JobState JobState
        {
            get { return m_JobState; }
            internal set { m_JobState = value; }
        }
        public string JobStateMessage
        {
            get { return m_JobStateMessage; }
            internal set { m_JobStateMessage = value; }
        }
        public int JobProgressPercentage
        {
            get { return m_JobProgressPercentage; }
            internal set { m_JobProgressPercentage = value; }
        }
        internal SmartDictionary<string, string> MutableJobProperty
        {
            get { return m_JobProperty; }
        }
        public string Log
        {
            get { return m_Log.ToString(); }
        }
        internal StringBuilder MutableLog
        {
            get { return m_Log; }
        }

        #endregion

        internal PlayerStatus(Guid uuid)
        {
            m_Uuid = uuid;
        }

        /// <summary>
        /// 可得到數值:  name, deviceid, version, audio, brightness, volume, tcpport, inittime, enablepanel, ipaddress, netmask, gateway, primarydns, secondarydns, sizew, sizeh, ddcctl, pandanetdecoder, ntpserverip, timezone, daylightsaving
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetSettingValue(string name)
        {
            // A missing name yields an empty string instead of throwing, so callers cannot tell an
            // absent setting from an empty one.
            if (m_Settings.ContainsKey(name))
            {
                return m_Settings[name];
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 可得到數值:  localtime, freestore, panelinfo
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetStatusValue(string name)
        {
            if (m_Status.ContainsKey(name))
            {
                return m_Status[name];
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Registers one device type for a Guid prefix and its model names, creating the prefix's
        /// table on first use. A model already present keeps the type it was first given, whereas
        /// each call replaces the type's minimum versions with its own values.
        /// </summary>
        internal static void AddPlayerProfile(DeviceType type, Guid uuid, int prefixByteCount, List<string> models, DeviceVersion minExport, DeviceVersion minConfigure)
        {
            Dictionary<string, DeviceType> dic_model_type;
            PlayerStatus.PrefixUuid id = new PlayerStatus.PrefixUuid(uuid, prefixByteCount);
            if (!c_PlayerProfileMap.ContainsKey(id))
            {
                c_PlayerProfileMap.Add(id, new Dictionary<string, DeviceType>());
            }
            dic_model_type = c_PlayerProfileMap[id];

            foreach (string model in models)
            {
                if (!dic_model_type.ContainsKey(model))
                {
                    dic_model_type.Add(model, type);
                }
            }

            if (c_MinimumVersionExport.ContainsKey(type))
            {
                c_MinimumVersionExport.Remove(type);
            }
            c_MinimumVersionExport.Add(type, minExport);

            if (c_MinimumVersionConfigure.ContainsKey(type))
            {
                c_MinimumVersionConfigure.Remove(type);
            }
            c_MinimumVersionConfigure.Add(type, minConfigure);
        }

        /// <summary>
        /// A type with no registered profile gets DeviceVersion.Empty rather than an exception, and
        /// ConfigureRequiredVersion follows the same rule.
        /// </summary>
        internal static DeviceVersion ExportRequiredVersion(DeviceType type)
        {
            if (c_MinimumVersionExport.ContainsKey(type))
            {
                return c_MinimumVersionExport[type];
            }
            else
            {
                return DeviceVersion.Empty;
            }
        }

        internal static DeviceVersion ConfigureRequiredVersion(DeviceType type)
        {
            if (c_MinimumVersionConfigure.ContainsKey(type))
            {
                return c_MinimumVersionConfigure[type];
            }
            else
            {
                return DeviceVersion.Empty;
            }
        }

        /// <summary>
        /// Formats Guid bytes 10 to 15 as uppercase two-digit hex joined by colons.
        /// Guid.ToByteArray keeps these bytes in string order, so the result equals the last twelve
        /// hex digits of the Guid string: bytes 00 1A 2B 3C 4D 5E give "00:1A:2B:3C:4D:5E".
        /// </summary>
        private string _get_mac()
        {
            byte[] bytes = m_Uuid.ToByteArray();
            StringBuilder sb = new StringBuilder();
            for (int i = 10; i < 16; i++)
            {
                sb.Append(bytes[i].ToString("X2", CultureInfo.GetCultureInfo("en-US")));
                if (i < 15)
                {
                    sb.Append(':');
                }
            }
            return sb.ToString();
        }
    }
}
