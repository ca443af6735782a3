/*
 * Product settings built on SettingsBase. The constructor registers fixed values (folders derived
 * from the product profile and runtime, the install time and limits) and user variables with their
 * defaults. It then points the variable file at "settings" inside DataDir and loads it. Properties
 * read a fixed value, a variable, or the ProductProfile entry for the product code. Variable
 * setters change memory only, and Save writes all variables to the file. Numbers, flags and enums
 * are kept as strings and converted on every read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Net;

namespace ZennoLix.Panda.Preference
{
    using Configuration;
    using ZennoLix.Settings;
    using System.Globalization;

    public sealed class AMSettings : SettingsBase
    {
        public enum LastUserTaskFromType { Unknown = 0, Unsaved, Recent }
        /// <summary>
        /// The getter never returns Unknown, and the setter stores Unknown as "rtl".
        /// </summary>
        public enum TextDirectionType { LeftToRight = 0, RightToLeft, Unknown }
        /// <summary>
        /// The getter never returns Unknown, and the setter stores Unknown as "h:mm tt".
        /// </summary>
        public enum TimeFormatType { Hour12 = 0, Hour24, Unknown }

        private string m_ProductCode;
        private ProductProfile m_ProductProfile;

        public AMSettings(string productCode, ProductProfile productProfile)
        {
            m_ProductCode = productCode;
            m_ProductProfile = productProfile;

            // Name/value pairs. dataDir is LocalApplicationData\manufacturer\name and dataDir2 is
            // LocalApplicationData\name, so manufacturer "M" and name "N" give ...\M\N and ...\N.
            // installedTimeUtc is the executing assembly file's last write time in the "u" pattern
            // yyyy-MM-dd HH:mm:ssZ. shelfLife is a day count.
            string[] fixNameDefaultValueArray =
            {
                "dataDir", System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + productProfile.GetValue(m_ProductCode, ("manufacturer")), productProfile.GetValue(m_ProductCode, ("name"))),
                "dataDir2", System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), productProfile.GetValue(m_ProductCode, ("name"))),
                "allUserDataDir", System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), productProfile.GetValue(m_ProductCode, ("name"))),
                "programDir", Application.StartupPath,
                "internalContentDir", System.IO.Path.Combine(Application.StartupPath, @"AppData\content"),
                "installedTimeUtc",
                    new FileInfo(Assembly.GetExecutingAssembly().Location).LastWriteTimeUtc.ToString("u"),
                "shelfLife", "30",
                "maxRecentTask", "20",
                "maxRecentMediaOnUI", "20",
                "maxRecentMediaInXml", "512",
                "maxEachTypePlayer", "50"
            };
            // Fixed values are set only here. SetValue and Load never change them, so their
            // numeric strings always stay as written above.
            base.InitFixSettings(fixNameDefaultValueArray);

            // Variable defaults. These are the only names SetValue and Load accept, and
            // lastUserLanguage starts as the culture current at construction.
            string[] varNameDefaultValueArray =
            {
                "lastUserExportMode", "LAN",
                "lastUserTaskFrom", string.Empty,
                "lastUserExportFolder", string.Empty,
                "lastUserLanguage", CultureInfo.CurrentCulture.Name,
                "lastProcessId", string.Empty,
                "colorDialogCustoms", string.Empty,
                "notShowYNewsCond", "0",
                "notShowWidgetNotSupported", "0",
                "textDirection", "ltr",
                "timeFormat", "h:mm tt",
                "discoveryTargets", string.Empty,
                "updateServer", string.Empty
            };
            base.InitVarSettings(varNameDefaultValueArray);

            // Must follow InitFixSettings, because DataDir reads the dataDir value. When the
            // dataDir folder does not exist, the file goes under dataDir2.
            base.SetVarSettingsFile(System.IO.Path.Combine(DataDir, ("settings")));

            // Load fills only names already registered, so it must come after InitVarSettings and
            // SetVarSettingsFile.
            base.Load();
        }

        /// <summary>
        /// Public entry to the protected base save. It writes only the variable settings.
        /// </summary>
        public void Save()
        {
            base.Save();
        }

        public string ProductCode
        {
            get { return m_ProductCode; }
        }

        public string ProductId
        {
            get { return m_ProductProfile.GetValue(m_ProductCode, ("productId")); }
        }

        public string Manufacturer
        {
            get { return m_ProductProfile.GetValue(m_ProductCode, ("manufacturer")); }
        }

        public string ProductName
        {
            get { return m_ProductProfile.GetValue(m_ProductCode, ("name")); }
        }

        public string ProductNickname
        {
            get
            {
                // An empty nickname falls back to ProductName.
                string n = m_ProductProfile.GetValue(m_ProductCode, ("nickname"));
                if (n.Length > 0) return n;
                return this.ProductName;
            }
        }

        /// <summary>
        /// Taken from the executing assembly, not from the product profile.
        /// </summary>
        public Version ProductVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        public Player[] ProductModels
        {
            get
            {
                return m_ProductProfile.GetPlayerList(m_ProductCode);
            }
        }

        /// <summary>
        /// Returns the name of the first player of that type in the profile's list, or "Unknown"
        /// when none matches.
        /// </summary>
        public string ProductModelName(DeviceType m)
        {
            foreach (Player item in m_ProductProfile.GetPlayerList(m_ProductCode))
            {
                if (item.Type == m) { return item.Name; }
            }
            return "Unknown";
        }

        /// <summary>
        /// The address of the update document: the variable setting updateServer when it is set
        /// (e.g. "http://127.0.0.1:8090/update.xml", a stand-in), else the product's.
        /// </summary>
        public string UpdateServer
        {
            get
            {
                string server = base.GetValue("updateServer");
                // A value made only of spaces counts as unset. A set value is returned untrimmed.
                if (server.Trim().Length > 0) return server;
                return m_ProductProfile.GetValue(m_ProductCode, ("updateServer"));
            }
        }

        public Uri LicenseServer
        {
            get
            {
                try
                {
                    // Any exception from the Uri constructor, such as a missing or malformed
                    // value, gives null.
                    return new Uri(m_ProductProfile.GetValue(m_ProductCode, ("licenseServer")));
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public int PlayerDefaultServicePortNumber
        {
            get 
            {
                int port;
                // A non-numeric value gives 80. Numbers are not range-checked.
                if (Int32.TryParse(m_ProductProfile.GetValue(m_ProductCode, ("defaultPlayerServicePortNumber")), out port)) {
                    return port;
                }
                return 80;
            }
        }

        public string ProgramDir
        {
            get { return base.GetValue("programDir"); }
        }

        public string DataDir
        {
            get
            {
                // Checked on every read. dataDir is used only while that folder exists; otherwise
                // dataDir2 is returned whether or not it exists.
                string f = base.GetValue("dataDir");
                if (Directory.Exists(f))
                {
                    return f;
                }
                else
                {
                    return base.GetValue("dataDir2");
                }
            }
        }

        public string AllUserDataDir
        {
            get { return base.GetValue("allUserDataDir"); }
        }

        public string TempDir
        {
            get 
            {
                // Normally "Tmp" under DataDir; the system temp path only when DataDir is empty.
                if (this.DataDir.Length == 0) return Path.GetTempPath();
                return Path.Combine(this.DataDir, "Tmp");
            }
        }

        public string InternalContentDir
        {
            get { return base.GetValue("internalContentDir"); }
        }

        public string PlayerDefaultPassword
        {
            get { return m_ProductProfile.GetValue(m_ProductCode, ("defaultPassword")); }
        }

        public int MaxRecentTask
        {
            // Int32.Parse throws on a non-number. This and the next limits read fixed values,
            // which stay "20", "20", "512" and "50".
            get { return Int32.Parse(GetValue("maxRecentTask"), CultureInfo.InvariantCulture); }
        }

        public int MaxRecentMediaOnUI
        {
            get { return Int32.Parse(GetValue("maxRecentMediaOnUI"), CultureInfo.InvariantCulture); }
        }

        public int MaxRecentMediaInXml
        {
            get { return Int32.Parse(GetValue("maxRecentMediaInXml"), CultureInfo.InvariantCulture); }
        }


        public int MaxEachTypePlayer
        {
            get { return Int32.Parse(GetValue("maxEachTypePlayer"), CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// The end of the trial period. If shelfLife parses as a date, that date is the result.
        /// Otherwise it is read as a day count added to the install time, so a count of 30 gives
        /// the install time plus 30 days. An unparsable install time counts as DateTime.MinValue,
        /// and a value that is neither form gives DateTime.MinValue.
        /// </summary>
        public DateTime ShelfLife
        {
            get
            {
                DateTime installedTime = DateTime.MinValue;
                DateTime shelfLife = DateTime.MinValue;

                // Parsed with the current culture; the trailing Z of the "u" pattern marks the
                // value as UTC.
                if (!DateTime.TryParse(GetValue("installedTimeUtc"), out installedTime))
                {
                    installedTime = DateTime.MinValue;
                }

                string shv = GetValue("shelfLife");
                if (!DateTime.TryParse(shv, CultureInfo.InvariantCulture, DateTimeStyles.None, out shelfLife))
                {
                    int days = 0;
                    if (Int32.TryParse(shv, NumberStyles.Integer, CultureInfo.InvariantCulture, out days))
                    {
                        shelfLife = installedTime + new TimeSpan(days, 0, 0, 0);
                    }
                    else
                    {
                        shelfLife = DateTime.MinValue;
                    }
                }

                // Converted to local time just before returning.
                return shelfLife.ToLocalTime();
            }
        }

        public FileInfo UnsavedTask
        {
            // A file named "unsave" in DataDir, which is read on every call.
            get { return new FileInfo(Path.Combine(this.DataDir, ("unsave"))); }
        }

        /// <summary>
        /// Kept in memory only; it is not a stored setting and Save does not write it.
        /// </summary>
        public Boolean Restart
        {
            get;
            set;
        }

        public string LastUserExportMode
        {
            get { return base.GetValue("lastUserExportMode"); }
            set { base.SetValue("lastUserExportMode", value); }
        }

        public LastUserTaskFromType LastUserTaskFrom
        {
            get
            {
                // Any other stored string, including the empty default, reads as Unknown. The
                // setter stores Unknown as "", so values round-trip.
                switch (base.GetValue("lastUserTaskFrom"))
                {
                    case ("unsave"):
                        {
                            return LastUserTaskFromType.Unsaved;
                        }
                    case ("recent"):
                        {
                            return LastUserTaskFromType.Recent;
                        }
                    default:
                        {
                            return LastUserTaskFromType.Unknown;
                        }
                }
            }
            set
            {
                string s = string.Empty;
                switch (value)
                {
                    case (LastUserTaskFromType.Unsaved):
	                    {
                            s = "unsave";
                            break;
	                    }
                    case (LastUserTaskFromType.Recent):
                        {
                            s = "recent";
                            break;
                        }
                    default:
                        {
                            s = string.Empty;
                            break;
                        }
                }
                base.SetValue("lastUserTaskFrom", s);
            }
        }

        public string LastUserExportFolder
        {
            get { return base.GetValue("lastUserExportFolder"); }
            set { base.SetValue("lastUserExportFolder", value); }
        }

        public string LastUserLanguage
        {
            get { return base.GetValue("lastUserLanguage"); }
            set { base.SetValue("lastUserLanguage", value); }
        }

        public string LastProcessId
        {
            get { return base.GetValue("lastProcessId"); }
            set { base.SetValue("lastProcessId", value); }
        }

        /// <summary>
        /// Stored as comma-separated integers. Entries that do not parse are dropped, so "1,x,3"
        /// reads as {1, 3} and an empty value reads as an empty array.
        /// </summary>
        public int[] ColorDialogCustoms
        {
            get
            {
                try
                {
                    List<int> list = new List<int>();
                    string customs = GetValue("colorDialogCustoms");
                    foreach (string item in customs.Split(new char[] { ',' }))
                    {
                        int color;
                        if (Int32.TryParse(item, out color))
                        {
                            list.Add(color);
                        }
                    }
                    return list.ToArray();
                }
                catch { }
                return new int[0];
            }
            set
            {
                StringBuilder sb = new StringBuilder();
                foreach (int color in value)
                {
                    if (sb.Length > 0) { sb.Append(","); }
                    // Written with the invariant culture, e.g. {1, 3} is stored as "1,3".
                    sb.Append(color.ToString(CultureInfo.InvariantCulture));
                }
                base.SetValue("colorDialogCustoms", sb.ToString());
            }
        }

        public Boolean NotShowYahooNewsTermsConditions
        {
            // Only the exact string "1" reads as true; the setter writes "1" or "0".
            get { return base.GetValue("notShowYNewsCond").Equals("1"); }
            set { base.SetValue("notShowYNewsCond", value ? "1" : "0"); }
        }

        public Boolean NotShowWidgetNotSupported
        {
            // Same "1"/"0" encoding as the flag above.
            get { return base.GetValue("notShowWidgetNotSupported").Equals("1"); }
            set { base.SetValue("notShowWidgetNotSupported", value ? "1" : "0"); }
        }

        public TextDirectionType TextDirection
        {
            get
            {
                // Only the exact string "ltr" means left to right. Anything else, including "rtl"
                // or an empty string, reads as right to left.
                if (base.GetValue("textDirection").Equals("ltr"))
                {
                    return TextDirectionType.LeftToRight;
                }
                return TextDirectionType.RightToLeft;
            }
            set
            {
                base.SetValue("textDirection", value == TextDirectionType.LeftToRight ? "ltr" : "rtl");
            }
        }

        /// <summary>
        /// Where the player search (PlayerManager.AutoDetect) sends its SSDP M-SEARCH: "address:port"
        /// entries separated by ';', ',' or spaces, e.g. "127.0.0.1:1900". Empty, the default, gives
        /// null: the search then goes where UpnpDiscover has always sent it (255.255.255.255,
        /// 239.255.255.250 and every interface's subnet broadcast, port 1900). Entries that do not
        /// parse are dropped, so a value with none left searches nowhere.
        /// </summary>
        public IPEndPoint[] DiscoveryTargets
        {
            get
            {
                string targets = GetValue("discoveryTargets");
                if (targets.Trim().Length == 0)
                {
                    return null;
                }
                List<IPEndPoint> list = new List<IPEndPoint>();
                foreach (string item in targets.Split(new char[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    IPAddress address;
                    int port;
                    int colon = item.LastIndexOf(':');
                    if (colon > 0 &&
                        IPAddress.TryParse(item.Substring(0, colon), out address) &&
                        Int32.TryParse(item.Substring(colon + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out port) &&
                        port > 0 && port < 65536)
                    {
                        list.Add(new IPEndPoint(address, port));
                    }
                }
                return list.ToArray();
            }
        }

        public TimeFormatType TimeFormat
        {
            get
            {
                // Only the exact string "HH:mm" is 24-hour. The default "h:mm tt" and any other
                // value read as 12-hour.
                if (base.GetValue("timeFormat").Equals("HH:mm"))
                {
                    return TimeFormatType.Hour24;
                }
                return TimeFormatType.Hour12;
            }
            set
            {
                base.SetValue("timeFormat", value == TimeFormatType.Hour24 ? "HH:mm" : "h:mm tt");
            }
        }
    }
}
