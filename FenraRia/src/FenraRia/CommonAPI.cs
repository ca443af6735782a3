using System;
using FenraRia.UI.ProgramSchedule;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using FenraRia.UI;
using System.IO;
using Microsoft.Win32;
using System.Windows.Resources;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using ZennoLix.Panda;
using System.Reflection;
using System.Threading;
using System.Media;
using System.Xml;
using System.Security.Principal;

//Avoid duplication of system's Timer.
using Timer = System.Timers.Timer;

namespace FenraRia
{
    class CommonAPI
    {
        #region Older player screens
        /// <summary>
        /// The device history of the older player finder (UI/UPnP): a file in the data folder
        /// with one "device" element per listed player (type, mac, ip, model, password and, once
        /// the player has been found, uuid). Reads and writes go under c_DeviceHistoryLock, since
        /// the finder's detect threads save it too.
        /// </summary>
        static string DeviceHistoryPath
        {
            get { return System.IO.Path.Combine(Global.Settings.DataDir, "devicehistory.xml"); }
        }
        static Object c_DeviceHistoryLock = new Object();

        /// <summary>
        /// A missing or unreadable file gives an empty history.
        /// </summary>
        static XmlDocument LoadDeviceHistoryDocument()
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                if (File.Exists(DeviceHistoryPath))
                    doc.Load(DeviceHistoryPath);
            }
            catch (XmlException)
            {
                doc = new XmlDocument();
            }
            if (doc.DocumentElement == null)
                doc.AppendChild(doc.CreateElement("deviceHistory"));
            return doc;
        }

        /// <summary>
        /// The older player screens know four models, each a UI.Model that takes its type from
        /// the first letter of the name it is given: CMP, NMP, HMP and XMP.
        /// </summary>
        static bool IsOldScreenModel(ZennoLix.Panda.DeviceType type)
        {
            return type == ZennoLix.Panda.DeviceType.CMP || type == ZennoLix.Panda.DeviceType.NMP ||
                type == ZennoLix.Panda.DeviceType.HMP || type == ZennoLix.Panda.DeviceType.XMP;
        }

        /// <summary>
        /// The product's players (ManagerService.Settings.ProductModels) of the four models the
        /// older player screens know, in the profile's order. The product profile lists the
        /// models of this build, so buildType picks nothing more.
        /// </summary>
        public static List<UI.Model> GetModelList(string buildType)
        {
            List<UI.Model> models = new List<UI.Model>();
            foreach (ZennoLix.Panda.Configuration.Player player in ManagerService.Settings.ProductModels)
            {
                if (IsOldScreenModel(player.Type))
                    models.Add(new UI.Model(player.Name, player.Type.ToString()));
            }
            return models;
        }

        /// <summary>
        /// The type of the model whose name, as GetModelList shows it (line breaks as spaces),
        /// equals model; Unknown for an empty or unknown name.
        /// </summary>
        public static ZennoLix.Panda.DeviceType GetRealModel(string model)
        {
            foreach (ZennoLix.Panda.Configuration.Player player in ManagerService.Settings.ProductModels)
            {
                if (IsOldScreenModel(player.Type) && player.Name.Replace("\n", " ") == model)
                    return player.Type;
            }
            return ZennoLix.Panda.DeviceType.Unknown;
        }

        /// <summary>
        /// The name the product gives the model of type; the type's own name when the product has
        /// no player of that type.
        /// </summary>
        public static string GetUIModel(ZennoLix.Panda.DeviceType type)
        {
            string name = ManagerService.Settings.ProductModelName(type);
            if (name == "Unknown")
                return type.ToString();
            return name.Replace("\n", " ");
        }

        /// <summary>
        /// Gives a player added by IP the model name the list shows. A player that was found but
        /// reports no model name takes model's name when it is of that model's type, else the name
        /// of its own type; a player that was not found keeps what the add dialog gave it.
        /// </summary>
        public static void TransformDeviceToUI(UI.UPnP.Device device, string model)
        {
            if (device.DevCtrl == null)
                return;
            string modelName = device.DevCtrl.Information.ModelName;
            if (String.IsNullOrEmpty(modelName) || modelName == "Unknown")
                device.MODEL = (GetRealModel(model) == device.TYPE) ? model : GetUIModel(device.TYPE);
        }

        /// <summary>
        /// Writes the finder's list as the history of its target type; the entries of other types
        /// stay. A player not found this session keeps the uuid the history had for its MAC. Runs
        /// on the finder's thread, as the list belongs to it. A file that cannot be written is
        /// reported to the debug output only.
        /// </summary>
        public static void SaveDeviceHistory(UI.UPnP.UPnPFinder finder)
        {
            if (!finder.Dispatcher.CheckAccess())
            {
                finder.Dispatcher.Invoke(new Action<UI.UPnP.UPnPFinder>(SaveDeviceHistory), finder);
                return;
            }
            lock (c_DeviceHistoryLock)
            {
                XmlDocument doc = LoadDeviceHistoryDocument();
                string type = finder.targetType.ToString();
                Dictionary<string, string> uuids = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                List<XmlElement> stale = new List<XmlElement>();
                foreach (XmlElement item in doc.DocumentElement.GetElementsByTagName("device"))
                {
                    if (item.GetAttribute("type") == type)
                        stale.Add(item);
                }
                foreach (XmlElement item in stale)
                {
                    uuids[item.GetAttribute("mac")] = item.GetAttribute("uuid");
                    doc.DocumentElement.RemoveChild(item);
                }
                foreach (UI.UPnP.Device dev in finder.view_UPnPFinder.Items)
                {
                    string uuid;
                    if (dev.DevCtrl != null)
                        uuid = dev.DevCtrl.Information.UUID.ToString();
                    else if (!uuids.TryGetValue(dev.MAC, out uuid))
                        uuid = String.Empty;
                    XmlElement item = doc.CreateElement("device");
                    item.SetAttribute("type", type);
                    item.SetAttribute("mac", dev.MAC);
                    item.SetAttribute("ip", dev.IP);
                    item.SetAttribute("model", dev.MODEL);
                    item.SetAttribute("password", dev.Password ?? String.Empty);
                    item.SetAttribute("uuid", uuid);
                    doc.DocumentElement.AppendChild(item);
                }
                try
                {
                    Directory.CreateDirectory(Global.Settings.DataDir);
                    doc.Save(DeviceHistoryPath);
                }
                catch (Exception ex)
                {
                    ZennoLix.Utilities.Debug.Output("Device history not saved: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// The history's players of the finder's target type, each with the password kept for it;
        /// their controls are found later by the finder's status updates.
        /// </summary>
        public static List<UI.UPnP.Device> LoadDeviceHistory(UI.UPnP.UPnPFinder finder)
        {
            List<UI.UPnP.Device> devices = new List<UI.UPnP.Device>();
            lock (c_DeviceHistoryLock)
            {
                XmlDocument doc = LoadDeviceHistoryDocument();
                foreach (XmlElement item in doc.DocumentElement.GetElementsByTagName("device"))
                {
                    if (item.GetAttribute("type") != finder.targetType.ToString())
                        continue;
                    devices.Add(new UI.UPnP.Device(item.GetAttribute("mac"), item.GetAttribute("ip"),
                        item.GetAttribute("password"), item.GetAttribute("model"), finder.targetType, finder));
                }
            }
            return devices;
        }

        /// <summary>
        /// The password the device history keeps for the player with this UUID; the default player
        /// password when the history has none.
        /// </summary>
        public static string GetDevicePassword(string uuid)
        {
            lock (c_DeviceHistoryLock)
            {
                XmlDocument doc = LoadDeviceHistoryDocument();
                foreach (XmlElement item in doc.DocumentElement.GetElementsByTagName("device"))
                {
                    if (String.Equals(item.GetAttribute("uuid"), uuid, StringComparison.OrdinalIgnoreCase))
                        return item.GetAttribute("password");
                }
            }
            return Global.Settings.PlayerDefaultPassword;
        }

        /// <summary>
        /// The first ScrollViewer in control's visual tree, searched breadth first (for a ListBox,
        /// its own); null while the control's template is not applied.
        /// </summary>
        public static ScrollViewer FindScroll(ItemsControl control)
        {
            Queue<DependencyObject> queue = new Queue<DependencyObject>();
            queue.Enqueue(control);
            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();
                ScrollViewer viewer = current as ScrollViewer;
                if (viewer != null)
                    return viewer;
                for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(current); i++)
                    queue.Enqueue(System.Windows.Media.VisualTreeHelper.GetChild(current, i));
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Decoded icon frames keyed by full manifest resource name. Entries are only ever added,
        /// and always under c_BmpsrcMapLock.
        /// </summary>
        static Dictionary<String, BitmapSource> c_BmpsrcMap = new Dictionary<string, BitmapSource>();
        static Object c_BmpsrcMapLock = new Object();

        public static UI.ProgramSchedule.ProgramType GetProgramType(String type)
        {
            // Matching ignores case. "timeslot" maps to Schedule.
            switch (type.ToLowerInvariant())
            {
                case "timeslot":
                    return UI.ProgramSchedule.ProgramType.Schedule;
                case "looping":
                    return UI.ProgramSchedule.ProgramType.Looping;
                default:
                    return UI.ProgramSchedule.ProgramType.Unknown;
            }
        }
        /// <summary>
        /// Keeps the first 20 characters of the directory, then "...\" and the file name. Example:
        /// "C:\Users\someone\Documents\media\clip.mp4" gives "C:\Users\someone\Doc...\clip.mp4".
        /// Short directories return the input unchanged. An empty string returns empty.
        /// </summary>
        public static string SimplePath(string filename)
        {
            if (filename == "")
            {
                return "";
            }
            string strpath = System.IO.Path.GetDirectoryName(filename);
            string strInsertChar = "...\\";
            string strResult;
            if (strpath.Length > 20)
            {
                strResult = strpath.Substring(0, 20) + strInsertChar + System.IO.Path.GetFileName(filename);
            }
            else
            {
                strResult = filename;
            }
            return strResult;
        }
        /// <summary>
        /// Skips the first character (the '#') and reads hex pairs. Example: "#FF102030" gives
        /// {0xFF, 0x10, 0x20, 0x30}. An odd digit count or a non-hex pair throws.
        /// </summary>
        public static byte[] GetArgb(string color)
        {
            byte[] data;
            List<byte> dig = new List<byte>();
            for (int i = 1; i < color.Length; i = i + 2)
            {
                byte value = 0;
                value = Convert.ToByte(color.Substring(i, 2), 16);
                dig.Add(value);
            }
            data = dig.ToArray();
            return data;
        }
        /// <summary>
        /// Filter entries are ';'-separated patterns like "*.mp4". Dropping the first character
        /// gives ".mp4" to compare with the file's extension, case ignored. Empty entries from a
        /// trailing ';' are skipped. Any exception returns an empty list, so one bad path drops
        /// every file.
        /// </summary>
        public static List<MediaItem> GetFilenamefromBrowser(string[] files, string MEDIA_FILTER)
        {
            try
            {
                List<MediaItem> globalFiles = new List<MediaItem>();
                List<MediaItem> globalInvaliedFiles = new List<MediaItem>();
                string[] allowedExtensions = MEDIA_FILTER.Split(';');
                foreach (string extension in files)
                {
                    bool isAllowed = false;
                    string check = System.IO.Path.GetFullPath(extension);
                    foreach (string ext in allowedExtensions)
                    {
                        if (ext != "" && System.IO.Path.GetExtension(check).ToLower() == ext.Substring(1).ToLower())
                        {
                            isAllowed = true;
                        }
                    }
                    if (isAllowed)
                    {
                        globalFiles.Add(new MediaItem("Default", 1, check));
                    }
                    else
                    {
                        globalInvaliedFiles.Add(new MediaItem("Default", 1, check));
                    }
                }
                return globalFiles;
            }
            catch
            {
                return new List<MediaItem>();
            }
        }
        public static List<Timezone> GetAllTimezone()
        {
            List<Timezone> list = new List<Timezone>();
            Assembly asm = Assembly.GetExecutingAssembly();
            string xml = "FenraRia.UI.Utilities.Timezone.TimezoneUS.xml";
            // Only zh-CN gets the Chinese list. Every other language gets the US one.
            if (ManagerService.Settings.LastUserLanguage == "zh-CN")
            {
                xml = "FenraRia.UI.Utilities.Timezone.TimezoneZhCN.xml";
            }
            Stream _Xmlstream = asm.GetManifestResourceStream(xml);
            XmlDocument doc = new XmlDocument();
            doc.Load(_Xmlstream);
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            string adns = "urn:schemas-britedex-org:fenraria-conf-1-0";
            // The elements are in this namespace, so the XPath needs the "ad" prefix to match.
            ns.AddNamespace("ad", adns);
            XmlNode lib = doc.SelectSingleNode("//ad:SELECT", ns);
            foreach (XmlNode n in lib)
            {
                // Every child of SELECT must carry id and value attributes, or this throws.
                Timezone newtimezone = new Timezone(n.Attributes["id"].Value, n.Attributes["value"].Value, n.InnerText);
                list.Add(newtimezone);
            }
            return list;
        }
        /// <summary>
        /// Looks first in the cache, then in the entry assembly's resources, for a name ending
        /// "player.&lt;type&gt;.png" (enum name, case ignored). If neither has it, falls back to
        /// the cached unknown.png, then the resource unknown.png, then an empty BitmapImage.
        /// </summary>
        public static BitmapSource ModelIcon(ZennoLix.Panda.DeviceType type)
        {
            string defaultkey = string.Empty;
            string found = string.Empty;

            foreach (string name in c_BmpsrcMap.Keys)
            {
                // An unknown.png name is only recorded, not returned, so a real match later in the
                // loop still wins.
                if (name.Contains("unknown.png"))
                {
                    found = name;
                }
                else if (name.EndsWith("player." + type + ".png", StringComparison.OrdinalIgnoreCase))
                {
                    return c_BmpsrcMap[name];
                }
            }

            var assembly = Assembly.GetEntryAssembly();
            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (name.Contains("unknown.png"))
                {
                    defaultkey = name;
                }
                else if (name.EndsWith("player." + type + ".png", StringComparison.OrdinalIgnoreCase))
                {
                    return _assembly_png(name);
                }
            }

            // A cached fallback is preferred to decoding the resource again.
            if (found.Length > 0)
            {
                return c_BmpsrcMap[found];
            }

            if (defaultkey.Length > 0)
            {
                return _assembly_png(defaultkey);
            }

            return new BitmapImage();
        }

        /// <summary>
        /// Decodes a PNG resource and caches only its first frame. A name already present is not
        /// added twice, so concurrent callers cannot hit a duplicate-key exception.
        /// </summary>
        private static BitmapSource _assembly_png(string name)
        {
            PngBitmapDecoder decoder;
            using (var stream = Assembly.GetEntryAssembly().GetManifestResourceStream(name))
            {
                decoder = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            }

            foreach (var frame in decoder.Frames)
            {
                lock (c_BmpsrcMapLock)
                {
                    if (!c_BmpsrcMap.ContainsKey(name))
                    {
                        c_BmpsrcMap.Add(name, frame);
                    }
                }

                return frame;
            }

            return new BitmapImage();
        }

        /// <summary>
        /// Draws the layout at one tenth size, e.g. 1920x1080 gives a 192x108 canvas (integer
        /// division). Pass -1 highlights nothing and writes LayoutIcon.png. Pass i paints the
        /// region whose index is i yellow and writes RegionIcon&lt;i&gt;.png.
        /// </summary>
        public static void CreateLayoutRegionIcons(Layout SelectedLayout, System.Drawing.Size size)
        {
            Canvas canvas = new Canvas();
            canvas.Height = size.Height / 10;
            canvas.Width = size.Width / 10;
            // The same canvas is reused, so each pass adds its rectangles on top of the previous
            // pass's.
            for (int i = -1; i < SelectedLayout.RegionCount; i++)
            {
                foreach (Region region in SelectedLayout.RegionList)
                {
                    Rectangle displayRegion = new Rectangle();

                    displayRegion.Height = canvas.Height * region.HeightRatio;
                    displayRegion.Width = canvas.Width * region.WidthRatio;

                    if (SelectedLayout.IndexOf(region) == i)
                        displayRegion.Fill = System.Windows.Media.Brushes.Yellow;
                    else
                        displayRegion.Fill = System.Windows.Media.Brushes.Silver;
                    displayRegion.Stroke = System.Windows.Media.Brushes.Gray;

                    displayRegion.StrokeThickness = 3;
                    // Start_X/Start_Y and the ratios are fractions of the canvas, so positions
                    // scale with it.
                    Canvas.SetLeft(displayRegion, canvas.Width * region.Start_X);
                    Canvas.SetTop(displayRegion, canvas.Height * region.Start_Y);

                    canvas.Children.Add(displayRegion);
                }
                string full = string.Empty;
                if (i < 0)
                {
                    full = ManagerService.Settings.ProgramDir + @"\..\..\AppData\images\MultiZone\LayoutIcon.png";
                }
                else
                {
                    // Invariant culture keeps the file index as plain digits.
                    full = ManagerService.Settings.ProgramDir + @"\..\..\AppData\images\MultiZone\RegionIcon" + i.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".png";
                }
                SaveCanvas(canvas, 96, full);
            }
        }

        static void SaveCanvas(Canvas canvas, int dpi, string filename)
        {
            // The canvas is not in a visual tree, so it must be measured and arranged here or it
            // renders empty.
            var size = new Size(canvas.Width, canvas.Height);
            canvas.Measure(size);
            canvas.Arrange(new Rect(size));

            // Sizes are truncated to whole pixels.
            var rtb = new RenderTargetBitmap(
                (int)canvas.Width, //width 
                (int)canvas.Height, //height 
                dpi, //dpi x 
                dpi, //dpi y 
                System.Windows.Media.PixelFormats.Pbgra32 // pixelformat 
                );
            rtb.Render(canvas);

            SaveRTBAsPNG(rtb, filename);

        }
        static void SaveRTBAsPNG(RenderTargetBitmap bmp, string filename)
        {
            var enc = new System.Windows.Media.Imaging.PngBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(bmp));
            if (File.Exists(filename))
                File.Delete(filename);
            using (var stm = File.Create(filename))
            {
                enc.Save(stm);
            }
        }
        public static string GetWeekday(String InternalWeekday)
        {
            switch (InternalWeekday)
            {
                case "SUN":
                    return Application.Current.FindResource("Header.Sun") as string;
                case "MON":
                    return Application.Current.FindResource("Header.Mon") as string;
                case "TUE":
                    return Application.Current.FindResource("Header.Tue") as string;
                case "WED":
                    return Application.Current.FindResource("Header.Wed") as string;
                case "THU":
                    return Application.Current.FindResource("Header.Thu") as string;
                case "FRI":
                    return Application.Current.FindResource("Header.Fri") as string;
                case "SAT":
                    return Application.Current.FindResource("Header.Sat") as string;
                // Unrecognised codes show as Sunday.
                default:
                    return Application.Current.FindResource("Header.Sun") as string;
            }
        }
        /// <summary>
        /// Compares against the current language's resources. Any unmatched text, including
        /// Sunday's own name, returns "SUN".
        /// </summary>
        public static String GetInternalWeekday(String Weekday)
        {
            if (Weekday.Equals(Application.Current.FindResource("Header.Mon")))
            {
                return "MON";
            }
            else if (Weekday.Equals(Application.Current.FindResource("Header.Tue")))
            {
                return "TUE";
            }
            else if (Weekday.Equals(Application.Current.FindResource("Header.Wed")))
            {
                return "WED";
            }
            else if (Weekday.Equals(Application.Current.FindResource("Header.Thu")))
            {
                return "THU";
            }
            else if (Weekday.Equals(Application.Current.FindResource("Header.Fri")))
            {
                return "FRI";
            }
            else if (Weekday.Equals(Application.Current.FindResource("Header.Sat")))
            {
                return "SAT";
            }
            else
            {
                return "SUN";
            }
        }
        /// <summary>
        /// Returns true only for digits, the semicolon key, Shift and the listed editing and arrow
        /// keys.
        /// </summary>
        public static bool VerifyKey(System.Windows.Input.KeyEventArgs e)
        {
            if (
                (e.Key >= System.Windows.Input.Key.D0 && e.Key <= System.Windows.Input.Key.D9) ||
                (e.Key >= System.Windows.Input.Key.NumPad0 && e.Key <= System.Windows.Input.Key.NumPad9) ||
                e.Key == System.Windows.Input.Key.OemSemicolon ||
                e.Key == System.Windows.Input.Key.Back ||
                e.Key == System.Windows.Input.Key.Home ||
                e.Key == System.Windows.Input.Key.End ||
                e.Key == System.Windows.Input.Key.Insert ||
                e.Key == System.Windows.Input.Key.Delete ||
                e.Key == System.Windows.Input.Key.RightShift ||
                e.Key == System.Windows.Input.Key.LeftShift ||
                e.Key == System.Windows.Input.Key.Left ||
                e.Key == System.Windows.Input.Key.Right)
            {
                return true;
            }
            return false;
        }

        #region Members the older editor screens call

        /// <summary>
        /// A filter wraps each extension in VALID_INITIAL...VALID_REETRANT (CommonInfo.MEDIA_FILTER),
        /// so "3gp" does not match inside "3gpp". The extension is compared in lower case: "a.MP4"
        /// matches "VALID_INITIALmp4VALID_REETRANT". A file without an extension never matches.
        /// </summary>
        public static bool FileAvailable(string filter, string filename)
        {
            string ext = System.IO.Path.GetExtension(filename);
            if (string.IsNullOrEmpty(ext))
                return false;
            return filter.Contains("VALID_INITIAL" + ext.Substring(1).ToLowerInvariant() + "VALID_REETRANT");
        }

        /// <summary>
        /// Every kind of content the model plays; see the overload.
        /// </summary>
        public static string GetMediaFilter(DeviceType type)
        {
            return GetMediaFilter(type, new Region.ContentFilter(true, true, true, true, true));
        }

        /// <summary>
        /// The model's file patterns for the chosen content kinds (ProfileAdapter), in the form
        /// FileAvailable reads: "*.mp4;*.JPG;" gives
        /// "VALID_INITIALmp4VALID_REETRANT|VALID_INITIALjpgVALID_REETRANT|". Patterns that do not
        /// start with "*." are left out.
        /// </summary>
        public static string GetMediaFilter(DeviceType type, Region.ContentFilter filter)
        {
            string result = string.Empty;
            foreach (string pattern in ProfileAdapter.GetScheduleProfile(type).GetMediaFilter(filter).Filter.Split(';'))
            {
                if (pattern.StartsWith("*.") && pattern.Length > 2)
                    result += "VALID_INITIAL" + pattern.Substring(2).ToLowerInvariant() + "VALID_REETRANT|";
            }
            return result;
        }

        /// <summary>
        /// Puts the items first in CommonInfo.usedMediaList, the older screens' recent list, and in
        /// the recent files. A file already in the list moves to the top instead of standing twice;
        /// the list keeps at most CommonInfo.historyConstrain items, dropping the oldest.
        /// </summary>
        public static void AddRecentMediaFile(List<MediaItem> items)
        {
            foreach (MediaItem item in items)
            {
                foreach (MediaItem used in new List<MediaItem>(CommonInfo.usedMediaList))
                {
                    if (string.Equals(used.Filename, item.Filename, StringComparison.OrdinalIgnoreCase))
                        CommonInfo.usedMediaList.Remove(used);
                }
                CommonInfo.usedMediaList.Insert(0, item);
                ManagerService.Recent.AddContentFile(item.Filename);
            }
            while (CommonInfo.usedMediaList.Count > CommonInfo.historyConstrain)
            {
                CommonInfo.usedMediaList.RemoveAt(CommonInfo.usedMediaList.Count - 1);
            }
        }

        /// <summary>
        /// Takes the item out of CommonInfo.usedMediaList and its file out of the recent files.
        /// </summary>
        public static void RemoveRecentMediaFile(MediaItem item)
        {
            CommonInfo.usedMediaList.Remove(item);
            ManagerService.Recent.RemoveContentFile(item.Filename);
        }

        /// <summary>
        /// The files dropped, as "Default" items, with only those whose extension the filter
        /// wraps (see FileAvailable; CommonInfo.MEDIA_FILTER is such a filter). A drop that holds
        /// no files, such as dragged text, gives null.
        /// </summary>
        public static List<MediaItem> GetFilenamefromBrowser(System.Windows.DragEventArgs e, string MEDIA_FILTER)
        {
            string[] files = e.Data.GetData(System.Windows.DataFormats.FileDrop) as string[];
            if (files == null)
                return null;

            List<MediaItem> globalFiles = new List<MediaItem>();
            foreach (string file in files)
            {
                if (FileAvailable(MEDIA_FILTER, file))
                    globalFiles.Add(new MediaItem("Default", 1, System.IO.Path.GetFullPath(file)));
            }
            return globalFiles;
        }

        /// <summary>
        /// A screen-off slot, one whose playlists hold a video-off item.
        /// </summary>
        public static bool IsVideoOffTimeSlot(ZennoLix.Panda.Task.TimeSlot slot)
        {
            return slot.IsScreenOff;
        }

        /// <summary>
        /// The slot's regions and button and audience modes as an editor layout, with no uuid.
        /// </summary>
        public static Layout LoadLayout(ZennoLix.Panda.Task.TimeSlot slot)
        {
            return Layout.ConvertFromTimeslot(slot);
        }

        /// <summary>
        /// The layout template of AMConfig.xml that the layout matches (Layout.IsSame), with its
        /// uuid and icon; null for a layout the user made.
        /// </summary>
        public static Layout GetLayout(Layout layout)
        {
            foreach (Layout template in UI.ProgramSchedule.Utilities.LayoutTemplates.LoadLayoutTemplates().Values)
            {
                if (layout.IsSame(template))
                    return template;
            }
            return null;
        }

        /// <summary>
        /// The names of the layout templates of AMConfig.xml and of their regions. A region is
        /// named by its class ("ticker" gives "ticker"); a template, keyed by its uuid
        /// (Guid.ToString()), by its regions' classes in region order, e.g. "main + side + ticker".
        /// </summary>
        public static Dictionary<string, string> GetTemplateLayoutNamingDictionary()
        {
            Dictionary<string, string> names = new Dictionary<string, string>();
            foreach (Layout template in UI.ProgramSchedule.Utilities.LayoutTemplates.LoadLayoutTemplates().Values)
            {
                List<string> classes = new List<string>();
                foreach (Region region in template.RegionList)
                {
                    if (region.Class == null)
                        continue;
                    classes.Add(region.Class);
                    names[region.Class] = region.Class;
                }
                names[template.uuid.ToString()] = string.Join(" + ", classes.ToArray());
            }
            return names;
        }

        #endregion
    }
}
