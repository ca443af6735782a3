/*
 * Turns the product-model settings into lookup tables for the UI. AccessInfos records, for each
 * working mode (export, configure, upgrade), which device types support it and which of network,
 * USB and CF they may use. ScheduleInfo records, per device type, which content kinds, options,
 * file filters and layout sizes its profile allows. Both are built in their constructors from
 * ManagerService.Settings.ProductModels and ManagerService.PlayerProfilePool. GetMediaFilter
 * merges the per-kind filters into one described filter, and DefaultCategory picks a 16:9 layout
 * when one exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZennoLix.Panda;
using ZennoLix.Panda.Configuration;

namespace FenraRia.UI
{
    #region class _WorkingInfos
    /// <summary>
    /// One working mode's data. SupportedModels lists device types in the order they were first
    /// found enabled, and m_MediaInfoMap gives each type's media access details.
    /// </summary>
    public class _WorkingInfos
    {
        public List<DeviceType> SupportedModels = new List<DeviceType>();
        private Dictionary<DeviceType, MediaInfos> m_MediaInfoMap = new Dictionary<DeviceType, MediaInfos>();

        /// <summary>
        /// Keeps the first info registered for a type; later calls for the same type are ignored,
        /// neither replacing the entry nor throwing.
        /// </summary>
        public void AddMediaInfo(DeviceType type, MediaInfos info)
        {
            if (!m_MediaInfoMap.ContainsKey(type))
                m_MediaInfoMap.Add(type, info);
        }
        /// <summary>
        /// Returns null, not an empty MediaInfos, for a type never added, so callers must check
        /// before reading Network, USB or CF.
        /// </summary>
        public MediaInfos GetMediaInfo(DeviceType type)
        {
            if (!m_MediaInfoMap.ContainsKey(type))
                return null;
            return m_MediaInfoMap[type];
        }
    }
    #endregion


    #region class _ItemSetting
    /// <summary>
    /// Support flags for one content kind. Each flag stays false unless ScheduleInfo(DeviceType)
    /// sets it, and not every kind sets every flag.
    /// </summary>
    public class _ItemSetting
    {
        public bool Supported = false;
        public bool FittingSupported = false;
        public bool DurationSupported = false;
        public bool TransitionSupported = false;
        public FilterInfo Filter = new FilterInfo(string.Empty, string.Empty);
    }
    #endregion


    #region class _TextSetting
    /// <summary>
    /// Text counterpart of _ItemSetting, with effect and text-to-widget flags in place of fitting,
    /// duration and transition.
    /// </summary>
    public class _TextSetting
    {
        public bool Supported = false;
        public bool EffectSupported = false;
        public bool TextToWidget = false;
        public FilterInfo Filter = new FilterInfo(string.Empty, string.Empty);  
    }
    #endregion


    #region class ScheduleInfo
    /// <summary>
    /// What one device type's profile allows in a schedule: content kinds with their options and
    /// file filters, layout sizes with their template ids, and the profile's Interactive settings.
    /// </summary>
    public class ScheduleInfo
    {
        public List<LayoutSizeInfo> LayoutInfos = new List<LayoutSizeInfo>();
        public Interactive Interactive = new Interactive();

        public _ItemSetting Video = new _ItemSetting();
        public _ItemSetting Image = new _ItemSetting();
        public _TextSetting Text = new _TextSetting();
        public _ItemSetting Audio = new _ItemSetting();
        public _ItemSetting VideoInput = new _ItemSetting();
        public _ItemSetting Widget = new _ItemSetting();
        #region ScheduleInfo - Constructor
        /// <summary>
        /// Leaves every list empty and every flag false; GetScheduleProfile hands one of these out
        /// for unknown types.
        /// </summary>
        public ScheduleInfo()
        {

        }
        /// <summary>
        /// Copies the pooled profile for this type into plain fields. Filters are set for audio,
        /// video, image, text and widget only, so VideoInput keeps an empty filter.
        /// </summary>
        public ScheduleInfo(DeviceType type)
        {
            Profile prof = ManagerService.PlayerProfilePool.GetProfile(type);
            this.Interactive = prof.Interactive;
            
            // Get media file information
            // Audio
            Audio.Filter = new FilterInfo(prof.Content.Audio.Filter.Description, prof.Content.Audio.Filter.Filter);

            // Video
            Video.Filter = new FilterInfo(prof.Content.Video.Filter.Description, prof.Content.Video.Filter.Filter);

            // Image
            Image.Filter = new FilterInfo(prof.Content.Image.Filter.Description, prof.Content.Image.Filter.Filter);

            // Text
            Text.Filter = new FilterInfo(prof.Content.Text.Filter.Description, prof.Content.Text.Filter.Filter);

            // Widget
            Widget.Filter = new FilterInfo(prof.Content.Widget.Filter.Description, prof.Content.Widget.Filter.Filter);


            // processing layout
            foreach (LayoutSize size in prof.Layout.Sizes)
            {
                // Each LayoutSize becomes a LayoutSizeInfo. The template ids go into a new list,
                // so adding to or removing from it leaves the profile's collection unchanged.
                LayoutSizeInfo info = new LayoutSizeInfo();
                info.Size = size.Size;
                info.ScreenRotation = size.ScreenRotation;
                info.Description = size.Description;
                info.LayoutList = new List<Guid>(size.TemplateUuids);
                this.LayoutInfos.Add(info);
            }


            //Video
            this.Video.Supported = prof.Content.Video.Supported;
            // Video reads Duration and Fit only, so its TransitionSupported stays false.
            this.Video.DurationSupported = prof.Content.Video.GetOption(ContentOption.Duration);
            this.Video.FittingSupported = prof.Content.Video.GetOption(ContentOption.Fit);

            //Image
            this.Image.Supported = prof.Content.Image.Supported;
            // Image is the one kind that reads all three options: Duration, Fit and Transition.
            this.Image.DurationSupported = prof.Content.Image.GetOption(ContentOption.Duration);
            this.Image.FittingSupported = prof.Content.Image.GetOption(ContentOption.Fit);
            this.Image.TransitionSupported = prof.Content.Image.GetOption(ContentOption.Transition);
 
            //Audio
            this.Audio.Supported = prof.Content.Audio.Supported;
            // Audio reads Duration only, so its Fit and Transition flags stay false.
            this.Audio.DurationSupported = prof.Content.Audio.GetOption(ContentOption.Duration);

            //Text
            this.Text.Supported = prof.Content.Text.Supported;
            // Text has its own options, TextEffect and TextToWidget, stored in _TextSetting.
            this.Text.EffectSupported = prof.Content.Text.GetOption(ContentOption.TextEffect);
            this.Text.TextToWidget = prof.Content.Text.GetOption(ContentOption.TextToWidget);

            //VideoInput
            this.VideoInput.Supported = prof.Content.VideoInput.Supported;
            // VideoInput reads Fit only, so its Duration and Transition flags stay false.
            this.VideoInput.FittingSupported = prof.Content.VideoInput.GetOption(ContentOption.Fit);

            // Widget takes only the Supported flag; none of its options are read.
            this.Widget.Supported = prof.Content.Widget.Supported;
        }
        #endregion
        /// <summary>
        /// Appends the filter and description of each kind selected in C_filter, in the order
        /// audio, video, image, text, widget. For example, with audio and text selected and
        /// descriptions "A" and "B", the result is "Media Files (A, B)", whose filter is the audio
        /// filter followed directly by the text filter.
        /// </summary>
        public FilterInfo GetMediaFilter(ProgramSchedule.Region.ContentFilter C_filter)
        {
            string filter = string.Empty;
            List<string> description = new List<string>();

            if (C_filter.Audio)
            {
                // Filter strings are concatenated as they are, with nothing inserted between them;
                // the PowerPoint patterns appended below each end in ';'.
                filter += Audio.Filter.Filter;
                description.Add(Audio.Filter.Description);
            }
            if (C_filter.Video)
            {
                filter += Video.Filter.Filter;
                description.Add(Video.Filter.Description);
            }
            if (C_filter.Image)
            {
                filter += Image.Filter.Filter;
                description.Add(Image.Filter.Description);
                // When PowerPoint is installed, image selection also admits PowerPoint files and
                // adds "PowerPoint" to the description.
                if (ZennoLix.Panda.Translator.PowerpointTranscoder.IsPowerpointInstalled)
                {
                    description.Add(" PowerPoint");
                    // Adds *.pptx;*.ppt; when the transcoder handles PPTX; otherwise only *.ppt;
                    // is added.
                    if (ZennoLix.Panda.Translator.PowerpointTranscoder.IsSupportExtensionPPTX)
                        filter += "*.pptx;*.ppt;";
                    else
                        filter += "*.ppt;";
                }
                    
            }
            if (C_filter.Text)
            {
                filter += Text.Filter.Filter;
                description.Add(Text.Filter.Description);
            }
            if (C_filter.Widget)
            {
                filter += Widget.Filter.Filter;
                description.Add(Widget.Filter.Description);
            }
                            

            

            // Joins the descriptions with ", " between entries and none after the last. Selecting
            // nothing gives "Media Files ()" with an empty filter.
            string desc = string.Empty;
            int count = 0;
            foreach (string s in description)
            {
                desc += s;
                count++;
                if (count != description.Count) desc += ", ";
            }

            return new FilterInfo("Media Files (" + desc + ")", filter);
        }
        /// <summary>
        /// Selects all five content kinds.
        /// </summary>
        public FilterInfo GetMediaFilter()
        {
            return GetMediaFilter(new ProgramSchedule.Region.ContentFilter(true, true, true, true, true));
        }
        public LayoutSizeInfo DefaultCategory
        {
            get
            {
                // Returns null when the profile has no layout sizes.
                if (LayoutInfos.Count > 0)
                {
                    LayoutSizeInfo category = LayoutInfos[0];
                    // Takes the first layout whose width divided by height equals 16.0/9.0 exactly
                    // as doubles; with no match, the first entry is returned. For example,
                    // 1920x1080 yields the same double as 16.0/9.0 and is picked, while 1080x1920
                    // is not. A zero height yields infinity or NaN, which never matches.
                    foreach (LayoutSizeInfo info in LayoutInfos)
                        if ((double)info.Size.Width / (double)info.Size.Height == 16.0 / 9.0)
                    {
                        category = info;
                        break;
                    }
                    return category;
                }
                return null;
            }
        }
        /// <summary>
        /// Returns a new array on each call, so resizing or reassigning its slots does not affect
        /// LayoutInfos.
        /// </summary>
        public LayoutSizeInfo[] GetLayoutCategories()
        {
            return LayoutInfos.ToArray();
        }
    }
    #endregion



    #region class AccessInfos
    /// <summary>
    /// Maps each working mode to a _WorkingInfos, filled in the constructor from every product
    /// model's profile.
    /// </summary>
    public class AccessInfos
    {
        public _WorkingInfos ExportInfos = new _WorkingInfos();
        public _WorkingInfos ConfigInfos = new _WorkingInfos();
        public _WorkingInfos UpgradeInfos = new _WorkingInfos();

        #region AccessInfos - constructor
        /// <summary>
        /// For each player, the constructor registers the type as supported in every mode that has
        /// an enabled module. It then records the per-medium details for export, configure and
        /// upgrade.
        /// </summary>
        public AccessInfos()
        {
            foreach (Player p in ManagerService.Settings.ProductModels)
            {
                Profile profile = p.Profile;
                foreach(ZennoLix.Panda.Configuration.ModuleGroup group in profile.ModuleGroups)
                {
                    // Runs for every module group, so a type counts as supported if any group
                    // enables the mode's module.
                    SetSupportedModels(p.Type, group);
                }
                 
                MediaInfos export_info = GetParameters(profile, "EXPORT");
                MediaInfos config_info = GetParameters(profile, "CONFIGURE");
                MediaInfos upgrade_info = GetParameters(profile, "UPGRADE");

                // AddMediaInfo keeps the first entry, so when several players share a type, the
                // first player's media details are kept. SupportedModels, by contrast, gathers the
                // type from all of them.
                ExportInfos.AddMediaInfo(p.Type, export_info);
                ConfigInfos.AddMediaInfo(p.Type, config_info);
                UpgradeInfos.AddMediaInfo(p.Type, upgrade_info);
            }              
        }
        #endregion

        #region AccessInfos - GetParameters
        /// <summary>
        /// Scans every module in every group. An enabled module named after the mode marks its
        /// group's medium (NETWORK, USB or CF) as supported and supplies that medium's firmware
        /// filter. Groups with other names are ignored.
        /// </summary>
        private MediaInfos GetParameters(Profile profile, string WorkingMode)
        {
            MediaInfos info = new MediaInfos();

            bool enNetwork = false;
            bool enUSB = false;
            bool enCF = false;
            bool enPassword = false;

            // limit working mode in Export or Configure or Upgrade
            // limit work mode assess order in Network, USB, CF
            foreach (ModuleGroup group in profile.ModuleGroups)
            {
                foreach (Module module in group.Modules)
                {
                    // WorkingMode is compared against an upper-cased module name, so the argument
                    // must already be upper case, as "EXPORT", "CONFIGURE" and "UPGRADE" are.
                    // Disabled modules are skipped.
                    if (module.Name.ToUpperInvariant() == WorkingMode && module.Enabled)
                    {
                        switch (group.Name.ToUpperInvariant())
                        {
                            case "NETWORK":
                                // Module.Enabled is already known to be true here. A later
                                // matching module in a group of the same name overwrites the
                                // filter set by an earlier one.
                                enNetwork = module.Enabled;
                                info.Network.Filter = new FilterInfo(module.Firmware.Description, module.Firmware.Filter);
                                break;
                            case "USB":
                                enUSB = module.Enabled;
                                info.USB.Filter = new FilterInfo(module.Firmware.Description, module.Firmware.Filter);
                                break;
                            case "CF":
                                enCF = module.Enabled;
                                info.CF.Filter = new FilterInfo(module.Firmware.Description, module.Firmware.Filter);
                                break;
                        }
                    }

                    // Checked independently of the working mode: the last module named PASSWORD in
                    // scan order decides the flag.
                    if (module.Name.ToUpperInvariant() == "PASSWORD")
                        enPassword = module.Enabled;
                }
            }


            info.CF.IsSupported = enCF;
            info.USB.IsSupported = enUSB;
            info.Network.IsSupported = enNetwork;
            // The same password flag applies to all three media, whether or not each medium is
            // supported.
            info.Network.IsPasswordSupported = enPassword;
            info.USB.IsPasswordSupported = enPassword;
            info.CF.IsPasswordSupported = enPassword;

            return info;
        }
        #endregion

        #region AccessInfos - SetSupportedModels
        /// <summary>
        /// Adds the type to a mode's SupportedModels once that group holds an enabled module with
        /// the mode's name. The Contains check prevents duplicates when several groups or players
        /// match.
        /// </summary>
        private void SetSupportedModels(DeviceType type, ZennoLix.Panda.Configuration.ModuleGroup group)
        {
            foreach (Module module in group.Modules)
            {                
                switch (module.Name.ToUpperInvariant())
                {
                    case "EXPORT":
                        if (ExportInfos.SupportedModels.Contains(type) == false && module.Enabled)
                            ExportInfos.SupportedModels.Add(type);
                        break;
                    case "CONFIGURE":
                        if (ConfigInfos.SupportedModels.Contains(type) == false && module.Enabled)
                            ConfigInfos.SupportedModels.Add(type);
                        break;
                    case "UPGRADE":
                        if (UpgradeInfos.SupportedModels.Contains(type) == false && module.Enabled)
                            UpgradeInfos.SupportedModels.Add(type);
                        break;
                }
            }
        }
        #endregion



        #region AccessInfos - GetInfo
        /// <summary>
        /// Maps Export, Config and Upgrade to their tables; any other value gets an empty result.
        /// </summary>
        public _WorkingInfos GetWorkingInfo(PlayerAccessor.WorkingMode mode)
        {
            switch (mode)
            {
                case PlayerAccessor.WorkingMode.Export:
                    return ExportInfos;
                case PlayerAccessor.WorkingMode.Config:
                    return ConfigInfos;
                case PlayerAccessor.WorkingMode.Upgrade:
                    return UpgradeInfos;
                default:
                    // A fresh object each call, not stored, so it has no supported models,
                    // GetMediaInfo on it returns null, and changes to it are lost.
                    return new _WorkingInfos();
            }
        }
        #endregion
    }
    #endregion

}
