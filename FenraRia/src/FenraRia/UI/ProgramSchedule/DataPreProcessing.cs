/*
 * Prepares a schedule for export to a player. Transcoding runs the shared translator for the
 * player type named in the schedule's metadata, keeps the input and the result, and callers read
 * both back as clones. GenerateExportList rebuilds two maps from local file paths to destinations
 * on the device: first for media and widget sources, then for playlist scripts written to the temp
 * folder. GetExportData hands out both maps. The player's hardware family decides how media are
 * named and which playlist writer runs, and both maps are instance state cleared on every
 * GenerateExportList call.
 */
namespace FenraRia.UI.ProgramSchedule
{
    using ZennoLix.Device;
    using ZennoLix.Panda;
    using ZennoLix.Panda.Configuration;
    using ZennoLix.Panda.Task;
    using ZennoLix.Panda.Translator;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;

    /// <summary>
    /// This class is for schedule translation.
    /// </summary>
    internal class DataPreProcessing
    {
        /// <summary>
        /// Save the transcoded schedule.
        /// </summary>
        private Schedule _TranscodedSchedule = null;

        /// <summary>
        /// Save the original schedule.
        /// </summary>
        private Schedule _OriginalSchedule = null;

        /// <summary>
        /// Get a clone of the transcoded schedule.
        /// </summary>
        public Schedule TransCodedSchedule
        {
            get
            {
                // Null until Transcoding has stored a translation; otherwise each read returns a
                // fresh clone, so changes a caller makes never reach the stored schedule.
                return _TranscodedSchedule == null ? null : _TranscodedSchedule.Clone();
            }
        }

        /// <summary>
        /// Get a clone of the original schedule.
        /// </summary>
        public Schedule OriginalSchedule
        {
            get
            {
                // Null until Transcoding reaches a player with a profile; each read is a new
                // clone.
                return _OriginalSchedule == null ? null : _OriginalSchedule.Clone();
            }
        }

        /// <summary>
        /// Transcoding the schedule.
        /// </summary>
        /// <param name="inSchedule"></param>
        /// <returns></returns>
        public Schedule Transcoding(Schedule inSchedule)
        {
            //Get the Player Type from the schedule setting.
            DeviceType type = ManagerService.PlayerProfilePool.GetType(inSchedule.GetMetaValue("playerProfile"));

            //If the device type is MPB200, simply return the original schedule.
            if (type == DeviceType.MPB200)
            {
                // MPB200 schedules come back unchanged, and this return, like the missing-profile
                // one below, leaves both stored schedules as any earlier call set them.
                return inSchedule;
            }

            //Get the Profile of schedule.
            Profile transcoding_profile = ManagerService.PlayerProfilePool.GetProfile(type);
            if (null == transcoding_profile)
            {
                return inSchedule;
            }

            //Widget radius and background.
            TextConvent textConvent = transcoding_profile.Content.Text.GetOption(ContentOption.TextToWidget) ? TextConvent.Widget : TextConvent.Image;

            // Only reached when a profile exists, so OriginalSchedule and TransCodedSchedule are
            // updated as a pair by the same call.
            this._OriginalSchedule = inSchedule;
            
            // Start to transcode the schedule.
            _TranscodedSchedule = ManagerService.TranslatorManager.Translate(
                                        inSchedule,
                                        ZennoLix.Panda.DeviceTypeUtility.FamilyOfType(type),
                                        transcoding_profile.Content.Image.Filter.Filter,
                                        ManagerService.WidgetProfile,
                                        textConvent,
                                        ManagerService.Settings.TextDirection,
                                        ManagerService.Settings.TimeFormat);

            return _TranscodedSchedule;
        }

        /// <summary>
        /// Check the export list is empty or not.
        /// </summary>
        /// <returns>Return true if the export list is empty.</returns>
        public bool IsExportListEmpty()
        {
            // Both maps are filled by GenerateExportList, so this reports on the last call; it is
            // true before any call and false as soon as either map holds one entry.
            int ExportCount = ScriptList.Count + ContentList.Count;

            if(ExportCount > 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Get the export data structure.
        /// </summary>
        /// <returns></returns>
        public ExportInfo GetExportData()
        {
            ExportInfo retValue;
            // The struct holds references to the same dictionaries, not copies, so a later
            // GenerateExportList call clears and refills what an earlier caller received.
            retValue.ContentList = ContentList;
            retValue.ScriptList = ScriptList;
            return retValue;
        }

        /// <summary>
        /// Save the source file of the schedule.
        /// </summary>
        /// <param name="inSchedule"></param>
        public void GenerateExportList(Schedule inSchedule)
        {
            // Cleared first so that neither a null schedule nor a new one leaves entries from the
            // previous export behind.
            ContentList.Clear();
            ScriptList.Clear();

            if (inSchedule == null) { return; }

            // Content must come first: for XMP players the filled ContentList is passed on as the
            // device file map that the SMIL export receives.
            GenerateContentlist(inSchedule);
            GeneratePlaylist(inSchedule, ContentList);

        }

        /// <summary>
        /// Picks the playlist writer from the player type. ES6425 (NMP) is checked first, then
        /// SMP862X (HMP), then the Adapi10 or Adapi20 API (XMP). A player that matches none adds no
        /// script.
        /// </summary>
        private void GeneratePlaylist(Schedule inSchedule, Dictionary<string, DeviceFile> DFMap)
        {
            // Type of the device and program.
            DeviceType DeviceType = ManagerService.PlayerProfilePool.GetType(inSchedule.GetMetaValue("playerProfile"));
            ProgramType ProgramType = CommonAPI.GetProgramType(inSchedule.GetMetaValue("_shceduleMode"));

            // Excute transcoding.
            ScheduleTranslator scheduleTranslator = new ScheduleTranslator(inSchedule);
            // The translator is initialised once here and shared by whichever writer below exports
            // from it.
            scheduleTranslator.initilize_translator();
            string TempFolder = ManagerService.Settings.TempDir;
            
            // NMP
            if (ZennoLix.Panda.DeviceTypeUtility.FamilyOfType(DeviceType) == ZennoLix.Panda.DeviceHardwareFamily.ES6425)
            {
                Gen_NMP_Playlist(TempFolder, scheduleTranslator, ProgramType);
            }

            // HMP
            else if (ZennoLix.Panda.DeviceTypeUtility.FamilyOfType(DeviceType) == ZennoLix.Panda.DeviceHardwareFamily.SMP862X)
            {
                Gen_HMP_Playlist(TempFolder, scheduleTranslator, ProgramType);
            }

            // XMP
            else if (ZennoLix.Panda.DeviceTypeUtility.ApiOfType(DeviceType) == ZennoLix.Panda.DeviceApi.Adapi10 ||
                     ZennoLix.Panda.DeviceTypeUtility.ApiOfType(DeviceType) == ZennoLix.Panda.DeviceApi.Adapi20)
            {
                Dictionary<string, Module> device_settings = null;
                // Only the first module group named exactly "smil" is used; if there is none,
                // device_settings stays null and the SMIL options keep their defaults.
                foreach (ModuleGroup mg in ManagerService.PlayerProfilePool.GetProfile(DeviceType).ModuleGroups)
                {
                    if (mg.Name.Equals("smil"))
                    {
                        device_settings = mg.MutableModules;
                        break;
                    }
                }

                Gen_XMP_Playlist(TempFolder, scheduleTranslator, device_settings, DFMap);
            }
        }

        /// <summary>
        /// Maps each local source file path to its destination on the device; because the key is
        /// the local path, one source appears once however many playlists use it.
        /// </summary>
        Dictionary<string, DeviceFile> ContentList = new Dictionary<string, DeviceFile>();
        /// <summary>
        /// Maps each generated temporary script file to the name it takes on the device, such as
        /// index.smil or PLAYLIST.0.
        /// </summary>
        Dictionary<string, DeviceFile> ScriptList = new Dictionary<string, DeviceFile>();

        /// <summary>
        /// Struct for export source files.
        /// </summary>
        public struct ExportInfo
        {
            public Dictionary<string, DeviceFile> ScriptList;
            public Dictionary<string, DeviceFile> ContentList;
        }

        /// <summary>
        /// Fills ContentList from the schedule's content entries that have a file path, then from
        /// widget play items, choosing the device file name by hardware family.
        /// </summary>
        private void GenerateContentlist(Schedule inSchedule)
        {
            // Type of the device 
            DeviceType DeviceType = ManagerService.PlayerProfilePool.GetType(inSchedule.GetMetaValue("playerProfile"));

            //Save the Content FilePath & Filename.
            foreach(KeyValuePair<string, Content> item in inSchedule.ContentInfo.GetAllContents())
            {
                Content content = item.Value;
                if(content.FilePath.Length != 0)
                {
                    // A path not yet known to the recent-files store is registered with the
                    // content's own UUID and then read back, so the name below always uses the
                    // stored value.
                    string UUID = ManagerService.Recent.GetDeviceFileUUID(content.FilePath);
                    if(UUID.Equals(string.Empty))
                    {
                        ManagerService.Recent.AddDeviceFile(item.Value.FilePath, item.Value.UUID);
                        UUID = ManagerService.Recent.GetDeviceFileUUID(content.FilePath);
                    }
                    string fileName;
                    if (DeviceTypeUtility.FamilyOfType(DeviceType) == ZennoLix.Panda.DeviceHardwareFamily.ES6425)
                    {
                        fileName = content.ShortFileName;
                    }
                    // HMP playlists name each content by its file name.
                    else if (DeviceTypeUtility.FamilyOfType(DeviceType) == ZennoLix.Panda.DeviceHardwareFamily.SMP862X)
                    {
                        fileName = content.FileName;
                    }

                    else
                    {
                        // Other players get the first eight UUID characters, an underscore, the
                        // base name stripped of everything except ASCII letters, digits and dots,
                        // and then the extension. For example, UUID a1b2c3d4-... with "My Clip
                        // (1).mp4" gives a1b2c3d4_MyClip1.mp4. A UUID shorter than eight
                        // characters makes Substring throw.
                        fileName = UUID.Substring(0, 8)
                            + "_"
                            + System.Text.RegularExpressions.Regex.Replace(Path.GetFileNameWithoutExtension(content.FileName), "[^0-9a-zA-Z.]", "")
                            + Path.GetExtension(content.FileName);
                    }
                    
                    DeviceFile deviceFile = new DeviceFile("/media", fileName);

                    // A second content entry with the same local path shows a message box and
                    // keeps the first mapping; generation then carries on.
                    if (ContentList.ContainsKey(content.FilePath))
                    {
                        MessageBox.Show("Duplciate Source file name.");
                    }
                    else
                    {
                        ContentList.Add(content.FilePath, deviceFile);
                    }
                }
            }

            // Add the source file of the charts.
            foreach(Playlist playlist in inSchedule.PlaylistPool.PlaylistsCopy)
            {
                foreach(Playitem pi in playlist.PlayitemsCopy)
                {
                    // Exact type comparison, so subclasses of InternalPlayitem are passed over.
                    if(pi.GetType() == typeof(InternalPlayitem))
                    {
                        InternalPlayitem ipi = pi as InternalPlayitem;
                        if (ipi != null && ipi.InternalPlayitemType == InternalPlayitemType.Widget)
                        {
                            // Get the widget.
                            Widget widget = ManagerService.WidgetProfile[ipi.TypeId];
                            if (widget != null && !ContentList.ContainsKey(widget.Source))
                            {
                                // Widget sources are named on the device by widget Id plus the
                                // source's extension; a source already present, from content or
                                // from another widget, is skipped without a message.
                                ContentList.Add(widget.Source, new DeviceFile("/media", widget.Id + Path.GetExtension(widget.Source)));
                            }
                        }
                    }
                }
            }
        }

        

        #region Generate Playlist

        /// <summary>
        /// Writes one SMIL script to a new GUID-named file in the temp folder and maps it to
        /// /index.smil on the device.
        /// </summary>
        private void Gen_XMP_Playlist(string TemporaryFolder, ScheduleTranslator translator, Dictionary<string, Module> device_settings, Dictionary<string, DeviceFile> devicefile_map)            
        {
            string path = TemporaryFolder;
            string Script = Path.Combine(path, Guid.NewGuid().ToString());

            Module module;
            ScheduleTranslatorSettings sts = new ScheduleTranslatorSettings();
            
            {
                // Default metadata combines the current local time with the Windows user name and
                // the product code; it is replaced by the product version and code when that
                // version's major number is above zero.
                string AppMetaData = DateTime.Now.ToString("0.0.yyyyMMdd.HHmm") + "(" + System.Environment.UserName + "@" + ManagerService.Settings.ProductCode + ")";

                if (ManagerService.Settings.ProductVersion.Major > 0)
                {
                    AppMetaData = ManagerService.Settings.ProductVersion + "("+ ManagerService.Settings.ProductCode + ")";
                }
                
                sts.ApplicationMetadata = AppMetaData;
            }

            if (device_settings != null)
            {
                // Each option is on only when its module exists and is enabled; a missing key
                // leaves it false through the short-circuit.
                sts.NoCacheContent = device_settings.TryGetValue("noCacheContent", out module) && module.Enabled;
                sts.WebpageUseRef = device_settings.TryGetValue("webpageUseRef", out module) && module.Enabled;
                sts.PlayerRestartRegular = device_settings.TryGetValue("playerRestartEndOfVideoZoneRegular", out module) && module.Enabled;
                sts.DriverV2Qt = device_settings.TryGetValue("driverQTV2", out module) && module.Enabled;
            }

            translator.ExportSMIL(0, Script, sts, ManagerService.WidgetProfile, devicefile_map);

            ScriptList.Add(Script, new DeviceFile("/", "index.smil"));
        }

        /// <summary>
        /// HMP players get four playlist slots numbered 0 to 3; program types other than Looping
        /// and Schedule add no scripts.
        /// </summary>
        private void Gen_HMP_Playlist(string TemporaryFolder, ScheduleTranslator translator, ProgramType type)
        {
            string path = TemporaryFolder;
            string Script = string.Empty;

            translator.GeneratePlaylist("HMP");
            
            switch(type)
            {
                case ProgramType.Looping:
                    // In Looping mode each slot's playlist is written straight to PLAYLIST.0
                    // through PLAYLIST.3.
                    for(int i=0; i<4; i++)
                    {
                        Script = Path.Combine(path, Guid.NewGuid().ToString());
                        translator.ExportPlaylist(i, Script);
                        ScriptList.Add(Script, new DeviceFile("/", "PLAYLIST." + i));
                    }
                    break;
                case ProgramType.Schedule:
                    for (int i = 0; i < 4; i++)
                    {
                        Script = Path.Combine(path, Guid.NewGuid().ToString());
                        // In Schedule mode, slot i gets a feature-check playlist as PLAYLIST.i
                        // that names PLAYLIST.i.0, and the real playlist goes to PLAYLIST.i.0;
                        // only slot 0 names fw_error.jpg. For i = 2 the pair is PLAYLIST.2 and
                        // PLAYLIST.2.0, with no image.
                        translator.ExportFeatureCheckPlaylist(Script, "PLAYLIST." + i + ".0", (i==0)? "fw_error.jpg" : string.Empty);
                        ScriptList.Add(Script, new DeviceFile("/", "PLAYLIST." + i));

                        Script = Path.Combine(path, Guid.NewGuid().ToString());
                        translator.ExportPlaylist(i, Script);
                        ScriptList.Add(Script, new DeviceFile("/", "PLAYLIST." + i + ".0"));
                    }
                    // Added once after the loop, because ContentList.Add would throw on a second
                    // add of the same image path.
                    Add_fw_error();
                    break;
            }
        }

        /// <summary>
        /// NMP players use a single playlist: in Looping mode it goes straight to PLAYLIST, while
        /// in Schedule mode PLAYLIST is a feature check that names PLAYLIST.0 and fw_error.jpg.
        /// </summary>
        private void Gen_NMP_Playlist(string TemporaryFolder, ScheduleTranslator translator, ProgramType type)
        {
            string path = TemporaryFolder;
            string Script = string.Empty;

            translator.GeneratePlaylist("NMP");

            switch (type)
            {
                case ProgramType.Looping:
                    Script = Path.Combine(path, Guid.NewGuid().ToString());
                    translator.ExportPlaylist(0, Script);
                    ScriptList.Add(Script, new DeviceFile("/", "PLAYLIST"));
                    break;
                case ProgramType.Schedule:
                    Script = Path.Combine(path, Guid.NewGuid().ToString());
                    translator.ExportFeatureCheckPlaylist(Script, "PLAYLIST.0", "fw_error.jpg");
                    ScriptList.Add(Script, new DeviceFile("/", "PLAYLIST"));

                    Script = Path.Combine(path, Guid.NewGuid().ToString());
                    translator.ExportPlaylist(0, Script);
                    ScriptList.Add(Script, new DeviceFile("/", "PLAYLIST.0"));
                    
                    Add_fw_error();
                    break;
            }
        }

        /// <summary>
        /// The weekly feature-check playlists name fw_error.jpg: it goes with the content to the
        /// player's media folder, from AppData\images beside the exe.
        /// </summary>
        private void Add_fw_error()
        {
            // Keyed by the image's full path under the application base directory; Dictionary.Add
            // throws if that path is already in ContentList.
            ContentList.Add(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppData\\images\\fw_error.jpg"), new DeviceFile("/media", "fw_error.jpg"));
        }
        #endregion
    }
}
