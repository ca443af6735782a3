/*
 * Serves per-device-type schedule profiles from a cache built once when the class is first used,
 * and exposes the shared AccessInfos table. It also reads a model's video resolutions from the
 * AMConfig.xml resource embedded in the assembly. Both static tables are filled from
 * ManagerService.Settings.ProductModels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace FenraRia.UI
{
    #region ProfileAdapter class
    public class ProfileAdapter
    {
        /// <summary>
        /// Static initializers run in textual order on first use of the class, so
        /// ManagerService.Settings must be ready by then. An exception thrown here surfaces as
        /// TypeInitializationException.
        /// </summary>
        private static Dictionary<ZennoLix.Panda.DeviceType, ScheduleInfo> ScheduleInfos = LoadScheduleInfo();
        public static AccessInfos AccessInfo = new AccessInfos();

        #region class constructor
        public ProfileAdapter()
        {
        }
        #endregion


        #region private static Dictionary<DeviceType, ScheduleInfo> LoadScheduleInfo()
        private static Dictionary<ZennoLix.Panda.DeviceType, ScheduleInfo> LoadScheduleInfo()
        {
            Dictionary<ZennoLix.Panda.DeviceType, ScheduleInfo> map = new Dictionary<ZennoLix.Panda.DeviceType, ScheduleInfo>();
 
            foreach (ZennoLix.Panda.Configuration.Player p in ManagerService.Settings.ProductModels)
            {
                // Builds one ScheduleInfo per distinct DeviceType; later players of the same type
                // are skipped, since ScheduleInfo reads the profile by type anyway.
                if (map.ContainsKey(p.Type) == false)
                    map.Add(p.Type, new ScheduleInfo(p.Type));
            }
            return map;
        }
        #endregion


        #region public static ScheduleInfo GetScheduleProfile(DeviceType type)
        /// <summary>
        /// An unknown type gets a fresh, empty ScheduleInfo that is not cached, so each such call
        /// returns a new object with no layouts and all support flags false.
        /// </summary>
        public static ScheduleInfo GetScheduleProfile(ZennoLix.Panda.DeviceType type)
        {
            if (ScheduleInfos.ContainsKey(type)) return ScheduleInfos[type];
            return new ScheduleInfo();
        }
        #endregion



        #region AMConfig.xml related
        /// <summary>
        /// Reloads and parses the embedded XML on every call. It collects the id-to-value pairs of
        /// every child of each configuration entry with id "video_format", under each device whose
        /// id matches realModel.
        /// </summary>
        public static Dictionary<string, string> GetAllResolution(string realModel)
        {
            Dictionary<string, string> ResolutionList = new Dictionary<string, string>();

            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream stream = assembly.GetManifestResourceStream("FenraRia.AMConfig.xml");

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, the loader does not fetch external DTDs or entities referenced by
            // the document.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(stream);

            string ns = "urn:schemas-britedex-org:fenraria-conf-1-0";
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
            nsmgr.AddNamespace("ad", ns);

            XmlNode deviceList = xmlDoc.SelectSingleNode("//ad:deviceList", nsmgr);
            foreach (XmlNode xNode in deviceList)
            {
                // The id match ignores case, so "abc" and "ABC" select the same device.
                if (xNode.Attributes["id"].Value.ToLower() == realModel.ToLower())
                {
                    XmlNode configurationList = xNode.SelectSingleNode(".//ad:configuration", nsmgr);
                    foreach (XmlNode subNode in configurationList)
                    {
                        if (subNode.Attributes["id"].Value == "video_format")
                        {
                            foreach (XmlNode videoNodeList in subNode)
                            {
                                // Dictionary.Add throws ArgumentException if the same resolution
                                // id appears twice, including across several matching devices.
                                ResolutionList.Add(videoNodeList.Attributes["id"].Value, videoNodeList.Attributes["value"].Value);
                            }
                        }
                    }
                }
            }
            return ResolutionList;
        }
        #endregion
    }
    #endregion
}
