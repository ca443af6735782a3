/*
 * Reads layout templates from an XML resource embedded in the assembly and keeps them in a static
 * dictionary keyed by each template's uuid; this happens once, when the class is first used, and
 * all later lookups read from that dictionary. Each layoutTemplate element becomes a Layout with a
 * gpio mode, an audience mode and a background image, and each of its region elements becomes a
 * Region. Region position and size are given as percentages and stored as fractions. Any exception
 * while loading stops parsing, and the loader returns whatever templates it had finished so far.
 * The lookup methods either filter the templates by the ids in a LayoutSizeInfo or fetch one
 * template directly by uuid.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Reflection;

namespace FenraRia.UI.ProgramSchedule.Utilities
{
    class LayoutTemplates
    {
        public static List<Layout> LayoutList
        {
            get
            {
                if (_LayoutList == null)
                    return new List<Layout>();
                return _LayoutList;
            }
        }

        /// <summary>
        /// The static initializer runs the loader once. The loader catches its own failures, so a
        /// broken resource leaves this dictionary partly filled or empty rather than making the
        /// type fail to initialize.
        /// </summary>
        private static Dictionary<Guid, Layout> _TemplaetLayoutDic = LoadLayoutTemplates();

        private static List<Layout> _LayoutList = null;
        public static Dictionary<Guid, Layout> LoadLayoutTemplates()
        {
            Dictionary<Guid, Layout> layoutTemplates = new Dictionary<Guid, Layout>();
            try
            {
                XmlDocument settingDoc = new XmlDocument();

                // Load the resource of form here. Not load resource from file.
                Assembly ass = Assembly.GetExecutingAssembly();
                // The resource name must match the embedded manifest name exactly. If it does not,
                // the stream is null and Load throws inside the try, which leaves the dictionary
                // empty.
                using (Stream os2 = ass.GetManifestResourceStream("FenraRia.AMConfig.xml"))
                {
                    settingDoc.Load(os2);
                }
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(settingDoc.NameTable);
                // XPath 1.0 cannot match elements in a namespace by unprefixed names, so every
                // query below goes through the "ad" prefix bound here.
                nsmgr.AddNamespace("ad", "urn:schemas-britedex-org:fenraria-conf-1-0");
                // If the document has no layoutTemplateList element, this is null and the foreach
                // below throws. The catch then returns the empty dictionary.
                XmlNode layoutList = settingDoc.SelectSingleNode("//ad:layoutTemplateList", nsmgr);
                int templateCount = 0;
                foreach (XmlNode layoutTemplateNode in layoutList.SelectNodes("ad:layoutTemplate", nsmgr))
                {
                    // A template without a uuid attribute keeps Guid.Empty. A second template
                    // without a uuid then clashes at the dictionary Add, which ends loading.
                    Guid uuid = Guid.Empty;
                    string backgroundImagePATH = string.Empty;
                    GpioMode gpioMode = GpioMode.None;
                    GpioMode audience = GpioMode.None;
                    
                    foreach (XmlAttribute attr_layout in layoutTemplateNode.Attributes)
                    {
                        switch (attr_layout.Name)
                        {
                            case "uuid":
                                // A malformed uuid throws a FormatException here. That aborts the
                                // whole load, not just this template.
                                uuid = new Guid(attr_layout.Value);
                                break;
                            case "imagePath":
                                backgroundImagePATH = attr_layout.Value;
                                break;
                            case "gpio":
                                // Any unrecognised gpio value falls into default, which shares the
                                // "none" branch and gives GpioMode.None.
                                switch (attr_layout.Value)
                                {
                                    case "onceNoneInterruptible":
                                        gpioMode = GpioMode.OnceThenBackNonInterrupt;
                                        break;
                                    case "onceInterruptible":
                                        gpioMode = GpioMode.OnceThenBack;
                                        break;
                                    case "loop":
                                        gpioMode = GpioMode.LoopAndBreak;
                                        break;
                                    case "onceNoneInterruptibleTriggerWhenAudience":
                                        gpioMode = GpioMode.OnceThenBackNonInterruptTriggerWhenAudience;
                                        break;
                                    case "onceInterruptibleTriggerWhenAudience":
                                        gpioMode = GpioMode.OnceThenBackTriggerWhenAudience;
                                        break;
                                    default:
                                    case "none":
                                        gpioMode = GpioMode.None;
                                        break;
                                }
                                break;
                            case "audience":
                                // Only "loop" is recognised for audience. Every other value,
                                // including a misspelling, becomes None.
                                switch (attr_layout.Value)
                                {
                                    case "loop":
                                        audience = GpioMode.LoopAndBreak;
                                        break;
                                    default:
                                    case "none":
                                        audience = GpioMode.None;
                                        break;
                                }
                                break;
                        }
                    }
                    Layout templateLayout = new Layout(uuid);
                    templateLayout.ImagePATH = backgroundImagePATH;
                    templateLayout.GpioMode = gpioMode;
                    templateLayout.Audience = audience;

                    int layoutSum = 0;
                    foreach (XmlNode layoutRegion in layoutTemplateNode.SelectNodes("ad:region", nsmgr))
                    {
                        // These defaults apply when a region omits an attribute. A missing left,
                        // top, width or height therefore stays 0 and is not rejected.
                        string backgroundImagePATH2 = string.Empty;
                        string class2 = null;
                        double region_x = 0;
                        double region_y = 0;
                        double region_width = 0;
                        double region_height = 0;
                        int z_index = 0;
                        #region 解析Region属性
                        foreach (XmlAttribute attr_region in layoutRegion.Attributes)
                        {
                            switch (attr_region.Name)
                            {
                                case "class":
                                    class2 = attr_region.Value;
                                    break;
                                case "imagePath":
                                    backgroundImagePATH2 = attr_region.Value;
                                    break;
                                case "left":
                                    // A coordinate such as "25%" becomes 0.25. A value without the
                                    // percent sign, such as "25", comes back as -1.
                                    region_x = GetDouble_filter_out_Percentage(attr_region.Value);
                                    break;
                                case "top":
                                    region_y = GetDouble_filter_out_Percentage(attr_region.Value);
                                    break;
                                case "width":
                                    region_width = GetDouble_filter_out_Percentage(attr_region.Value);
                                    break;
                                case "height":
                                    region_height = GetDouble_filter_out_Percentage(attr_region.Value);
                                    break;
                                case "z-index":
                                    // Unlike the coordinates, a non-integer z-index is not
                                    // absorbed. int.Parse throws and ends the whole load.
                                    z_index = int.Parse(attr_region.Value);
                                    break;
                            }
                        }
                        Region layoutInfo = new Region(region_x, region_y,
                            region_width, region_height);
                        layoutInfo.ImagePATH = backgroundImagePATH2;
                        layoutInfo.Z_index = z_index;
                        layoutInfo.Class = class2;
                        #endregion
                        // Regions whose position or size reads negative are dropped without being
                        // added. For example, a width of "50" with no percent sign parses to -1
                        // and is the kind of value rejected here.
                        if (layoutInfo.Start_X < 0 || layoutInfo.Start_Y < 0 ||
                            layoutInfo.WidthRatio < 0 || layoutInfo.HeightRatio < 0)
                            continue;

                        foreach (XmlNode contentType in layoutRegion.SelectNodes("ad:contentType", nsmgr))
                        {
                            // Content type names are compared case-insensitively, so "Video" and
                            // "VIDEO" both set Video. Unknown names are ignored, and a repeated
                            // name just sets its flag again.
                            switch(contentType.InnerText.ToLowerInvariant())
                            {
                                case "audio":
                                    layoutInfo.ContentSupported.Audio = true;
                                    break;
                                case "video":
                                    layoutInfo.ContentSupported.Video = true;
                                    break;
                                case "image":
                                    layoutInfo.ContentSupported.Image = true;
                                    break;
                                case "text":
                                    layoutInfo.ContentSupported.Text = true;
                                    break;
                                case "widget":
                                    layoutInfo.ContentSupported.Widget = true;
                                    break;
                            }
                        }
                        templateLayout.AddRegion(layoutInfo);
                        layoutSum++;
                    }
                    // Sorting happens only after every region of the template has been added.
                    templateLayout.Sort();
                    // A duplicate uuid makes Add throw an ArgumentException. Templates added
                    // before it are kept, and no later ones are read.
                    layoutTemplates.Add(uuid, templateLayout);
                    templateCount++;
                }
                return layoutTemplates;
            }
            catch
            {
                // Whatever made it into the dictionary before the failure is returned as a partial
                // result.
                return layoutTemplates;
            }
        }
        private static double GetDouble_filter_out_Percentage(string str)
        {
            // A string without a trailing percent sign gets -1, and callers treat that negative
            // value as invalid.
            if (!str.EndsWith("%", StringComparison.OrdinalIgnoreCase))
                return -1;
            // Strips the trailing percent sign; for example "12.5%" becomes "12.5", which converts
            // to 12.5 / 100 = 0.125.
            str = str.Substring(0, str.Length - 1);

            try
            {
                // InvariantCulture keeps '.' as the decimal separator whatever the machine's
                // culture is. A bare "%" leaves an empty string, which fails to convert and
                // returns -1 below.
                return Convert.ToDouble(str, System.Globalization.CultureInfo.InvariantCulture) / 100;
            }
            catch (Exception)
            {
                return -1;
            }
        }
        //回傳教傳入ProLayout較能搭配的layout列表
        public static List<Layout> GetTemplateLayouts(LayoutSizeInfo info)
        {
            // The result follows the order of info.LayoutList. Ids with no loaded template are
            // skipped, and an id listed twice is added twice.
            List<Layout> aimLayouts = new List<Layout>();
            foreach (Guid layoutID in info.LayoutList)
            {
                if (_TemplaetLayoutDic.ContainsKey(layoutID))
                    aimLayouts.Add(_TemplaetLayoutDic[layoutID]);
            }
            return aimLayouts;
        }
        //回傳教傳入ProLayout較能搭配的layout
        public static Layout GetTemplateLayout(Layout myLayout, LayoutSizeInfo info)
        {
            // The first template that IsSame accepts wins, checked in the order of
            // info.LayoutList. If none matches, null is returned.
            List<Layout> layoutList = GetTemplateLayouts(info);
            foreach (Layout layout in layoutList)
                if (myLayout.IsSame(layout))
                    return layout;
            return null;
        }

        public static Layout GetTemplateLayout(Guid uuid)
        {
            // Returns null when the uuid was never loaded, including when loading failed before
            // reaching it.
            if (_TemplaetLayoutDic.ContainsKey(uuid))
                return _TemplaetLayoutDic[uuid];
            return null;
        }

    }
}
