/*
 * Main window of a schedule editor that also hosts a player-access page for export, configuration
 * and firmware upgrade. Startup runs init, which builds menus, the model list and the two child
 * pages, then reopens the last task. The toolbar, the menus and which page fills _display all
 * follow two shared fields, CurrentMode and CurrentModel, and _update_toolbar refreshes them
 * together. Export transcodes the schedule on a BackgroundWorker behind a modal progress dialog;
 * the completion handler then passes the files to the accessor page. Task files are tracked
 * through the recent list, an autosaved unsaved task and ManagerService.Settings.LastUserTaskFrom,
 * which drives startup, closing and export.
 */
#pragma warning disable 1591

namespace FenraRia
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using ZennoLix.Panda;
    using ZennoLix.Panda.Controls;
    using MessageBoxResult = System.Windows.MessageBoxResult;
    using ZennoLix.Panda.Preference;
    using ZennoLix.Panda.Task;
    using ZennoLix.Panda.UI;
    using ZennoLix.Utility;
    using Microsoft.Win32;
    using System.ComponentModel;
using System.Windows.Media;
    using FenraRia.UI;
    using FenraRia.UI.PlayerAccessor;
    using FenraRia.UI.ProgramSchedule;
using System.Linq;

    public partial class Window1 : Window
    {
        #region Fields

        /// <summary>
        /// The most recently constructed window. The constructor sets it before any other setup, so
        /// it is already set while the child pages are being built.
        /// </summary>
        private static Window1 g_Instance;
        /// <summary>
        /// The schedule editor page. It is created in init_ChildElements, and nearly every menu,
        /// save and export path reads it, so it must exist before init_load_last_task runs.
        /// </summary>
        private C_ProgramSchedule mProgramSchedule;
        /// <summary>
        /// The page shown for export, config and upgrade. Its events move the window between the
        /// Accessor and AccessorWorking modes.
        /// </summary>
        private PlayerAccessor mPlayerAccessor;
        /// <summary>
        /// The folder of the last task opened or saved in this session. While it is null, the open
        /// and save dialogs fall back to the most recent task's folder, then to Documents.
        /// </summary>
        private string m_OpenSaveDirectory = null;
        /// <summary>
        /// Created the first time an update check is requested and reused for later checks.
        /// </summary>
        private Updater.Updater updater = null;
        /// <summary>
        /// Runs transcoding off the UI thread. Its handlers are attached once in init_Bgw_export,
        /// so RunWorkerAsync must not be called before init.
        /// </summary>
        private System.ComponentModel.BackgroundWorker bgw_export=new BackgroundWorker();
        /// <summary>
        /// Shared by the worker and the completion handler. DoWork stores the transcoded schedule
        /// and the export list in it, and RunWorkerCompleted reads them back on the UI thread.
        /// </summary>
        private DataPreProcessing SchedulePreProcessing = new DataPreProcessing();

        /// <summary>
        /// Built in init_scheduleType and kept for the life of the window.
        /// </summary>
        private MenuItem mi_ProgramSchedule_looping;
        private MenuItem mi_ProgramSchedule_weekly;

        /// <summary>
        /// Set only by _update_toolbar. It decides which buttons are visible and which menus are
        /// enabled.
        /// </summary>
        private AME_Mode CurrentMode;
        /// <summary>
        /// Stays Unknown until a model is picked or a task file names one. While it is Unknown,
        /// New, Save, Edit, the schedule-type button and Export stay disabled.
        /// </summary>
        private DeviceType CurrentModel = DeviceType.Unknown;

        #endregion

        #region Properties

        /// <summary>
        /// Gives other code access to the main window without passing a reference around.
        /// </summary>
        public static Window1 Instance
        {
            get { return Window1.g_Instance; }
        }

        /// <summary>
        /// The build type the older player screens pick their model list by (CommonInfo.buildType).
        /// </summary>
        public static string buildType
        {
            get { return CommonInfo.buildType; }
        }

        /// <summary>
        /// The schedule being edited, as the editor hands it to an export.
        /// </summary>
        public Schedule ScheduleView
        {
            // The schedule is fetched from the editor on every read; nothing is cached.
            get { return this.mProgramSchedule.GetSchedule(); }
        }

        #endregion

        /// <summary>
        /// The mode decides which toolbar buttons _update_toolbar shows and which menus
        /// _update_menuitem enables.
        /// </summary>
        enum AME_Mode
        {
            /// <summary>
            /// The schedule editor is shown and its toolbar buttons are visible.
            /// </summary>
            Editor,
            /// <summary>
            /// The accessor page is shown and idle; the back-to-editor button is enabled.
            /// </summary>
            Accessor,
            /// <summary>
            /// The accessor page is busy; the back button and the Exit and Update menus are
            /// disabled.
            /// </summary>
            AccessorWorking,
        }
        /// <summary>
        /// Selects the prompt text and the buttons in _show_discard_dialog_then_save.
        /// </summary>
        enum FileDiscardOperation
        {
            New,
            Open,
            Close
        }

        #region Constructors

        /// <summary>
        /// The instance and dialog owner are assigned before InitializeComponent, so code that runs
        /// during setup can already reach this window. _update_toolbar runs last, after init, and
        /// even when init failed, so the toolbar and menus always start in Editor mode.
        /// </summary>
        public Window1()
        {
            g_Instance = this;
            // The owner of the older player screens' dialogs.
            CommonInfo.AM = this;
            // When the display layout changes, CheckResolution runs again, so the window shrinks
            // if it no longer fits the new work area.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);

            this.InitializeComponent();

            this.init();

            this._update_toolbar(AME_Mode.Editor);
        }

        #endregion


        #region Methods

        /// <summary>
        /// Runs on every display settings change, and only ever shrinks the window; it never grows
        /// it.
        /// </summary>
        void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            CheckResolution();
        }

        /// <summary>
        /// Called once from init. Attaching the handlers a second time would make every export run
        /// twice.
        /// </summary>
        private void init_Bgw_export()
        {            
            bgw_export.DoWork += new DoWorkEventHandler(bgw_export_DoWork);
            bgw_export.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgw_export_RunWorkerCompleted);
        }

        /// <summary>
        /// Created in Export just after the worker starts, and closed by the completion handler.
        /// </summary>
        ProgressDialog m_ProgressBarDialog;
        /// <summary>
        /// Runs on the UI thread once transcoding ends. It closes the progress dialog first, so the
        /// modal ShowDialog call in Export returns whatever path follows.
        /// </summary>
        void bgw_export_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_ProgressBarDialog.Close();

            // After a cancellation request nothing is reported and the mode stays the same.
            if (bgw_export.CancellationPending)
                return;

            // A worker that threw, or an empty export list after transcoding, is reported to the
            // user here as a transcoding error.
            if (e.Error == null && !SchedulePreProcessing.IsExportListEmpty())
            {
                Schedule originalSchedule = SchedulePreProcessing.OriginalSchedule;
                
                // File paths of the schedule before transcoding. Lost files are removed from this
                // list as well as from the export content, so the two stay in step.
                List<string> originalContantList = new List<string>();

                Schedule transcodedSchedule = SchedulePreProcessing.TransCodedSchedule;

                // Both dictionaries come from the same export data. Entries removed from the
                // content dictionary below are gone from what SetExportDatas receives.
                Dictionary<string, ZennoLix.Device.DeviceFile> dic_script = SchedulePreProcessing.GetExportData().ScriptList ;
                Dictionary<string, ZennoLix.Device.DeviceFile> dic_contant = SchedulePreProcessing.GetExportData().ContentList;

                // The original schedule can be null; the list is then empty and only the
                // transcoded content is exported.
                if (originalSchedule != null)
                {
                    foreach (var content in originalSchedule.ContentInfo.GetAllContents())
                    {
                        originalContantList.Add(content.Value.FilePath);
                    }
                }

                // Used when the transcoded schedule has no layouts. Otherwise the first layout's
                // size decides the ratio.
                string aspectRatio = "16 9";
                if (transcodedSchedule.LayoutPool.Layouts.Count > 0)
                    aspectRatio = Get_AspectRatio(transcodedSchedule.LayoutPool.Layouts[0].Size);
                                     
                // The accessor asks whether to go on when content files are lost. Any answer other
                // than OK falls out of the method: no export happens and no error is shown.
                var exportLostFiles = mPlayerAccessor.PromptExportFileLost(dic_contant);
                if (exportLostFiles == MessageBoxResult.OK)
                {
                    // Each file the accessor reports as lost is removed from both collections
                    // before they are handed over. A name found in only one of them is removed
                    // from that one alone.
                    foreach (var fileName in mPlayerAccessor.CheckExportList(dic_contant))
                    {
                        if (dic_contant.ContainsKey(fileName))
                            dic_contant.Remove(fileName);
                        if (originalContantList.Contains(fileName))
                            originalContantList.Remove(fileName);
                    }

                    // The accessor page is handed the data before _change_mode shows it, so it
                    // opens with the export already set up.
                    mPlayerAccessor.SetExportDatas(dic_script, dic_contant, originalContantList.ToArray(), aspectRatio);
                    this._change_mode(WorkingMode.Export);
                    return;
                }
            }
            else ZennoLix.Panda.Controls.MessageBox.Show(string.Format("transcoding error"));

        }

        /// <summary>
        /// Matches only the two ratios exactly, by double equality. 1920x1080 gives the same double
        /// as 16/9, so it returns "16 9"; 1024x768 gives "4 3". 1280x1024 matches neither and
        /// returns an empty string, as does a zero height, because that division gives infinity or
        /// NaN.
        /// </summary>
        private string Get_AspectRatio(System.Drawing.Size size)
        {
            string aspectRatio=string.Empty ;
            double r = (double)size.Width / (double)size.Height;
            if( r== (double)4/3)
                aspectRatio = "4 3";
            else if( r== (double)16/9)
                aspectRatio="16 9";
           
            return aspectRatio;
        }

        /// <summary>
        /// Runs on a pool thread. An exception thrown here reaches the completion handler as
        /// e.Error; it is not thrown on the UI thread. GenerateExportList must follow Transcoding,
        /// because it works on the transcoded schedule.
        /// </summary>
        void bgw_export_DoWork(object sender, DoWorkEventArgs e)
        {            
            Schedule transcodedSchedule = SchedulePreProcessing.Transcoding(e.Argument as Schedule);
            SchedulePreProcessing.GenerateExportList(transcodedSchedule);
        }

        /// <summary>
        /// Does nothing when no update server is configured. That is the same test _update_menuitem
        /// uses to hide this menu.
        /// </summary>
        private void mi_Update_Click(object sender, RoutedEventArgs e)
        {
            if (ManagerService.Settings.UpdateServer.Length <= 0)
                return;

            // The updater and its notice texts are built once; later clicks reuse the same
            // instance and its update folder under DataDir.
            if (updater == null)
            {
                DirectoryInfo updateDirectory =
                    new DirectoryInfo(Path.Combine(ManagerService.Settings.DataDir, "update"));
                this.updater = new FenraRia.Updater.Updater(this, updateDirectory);
                this.updater.UpdateNoticeTitle = Application.Current.FindResource("Menu.Help.Update") as string;
                this.updater.UpdateNoticeMessage = Application.Current.FindResource("Text.SoftwareUpdate") as string;
                this.updater.StringNoticeNoUpdate = Application.Current.FindResource("Text.NoSoftwareUpdate") as string;
            }
            // ProductId must be a valid GUID string, or new Guid throws before the check starts.
            this.updater.CheckUpdateAsync(
                new Uri(ManagerService.Settings.UpdateServer),
                new Guid(ManagerService.Settings.ProductId),
                ManagerService.Settings.ProductVersion, false);
        }

        /// <summary>
        /// The steps run in order, because later ones use what earlier ones build: the menus and
        /// child pages must exist before the last task is loaded into the editor. The first
        /// exception skips every remaining step and shows the "cannot start" box, but the window
        /// still opens.
        /// </summary>
        void init()
        {
            try
            {
                this.Init_UI_Appearance();

                this.init_Bgw_export();
                this.init_models();

                this.init_folders();
                this.init_ChildElements();

                this.init_scheduleType();

                this._update_recent_task();

                this.CheckResolution();

                init_load_last_task();
            }
            catch
            {
                ZennoLix.Panda.Controls.MessageBox.Show(ManagerService.Settings.ProductNickname + " cannot start!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Sets the texts, the icons and fixed button widths, then shows the enabled or disabled
        /// transcoder icon according to IsPowerpointInstalled.
        /// </summary>
        private void Init_UI_Appearance()
        {
            this.init_string();
            this.init_logo();


            this.Init_ElementSizes();

            if (ZennoLix.Panda.Translator.PowerpointTranscoder.IsPowerpointInstalled)
            {
                ImgPowerPointEnable.Visibility = Visibility.Visible;
                ImgPowerPointDisable.Visibility = Visibility.Collapsed;
            }
            else
            {
                ImgPowerPointEnable.Visibility = Visibility.Collapsed;
                ImgPowerPointDisable.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Fixed widths, so the toolbar layout and the separator sums in _update_toolbar stay
        /// consistent whatever the caption lengths are.
        /// </summary>
        private void Init_ElementSizes()
        {
            btnSelectModel.Width = 160;
            btnBackToEditor.Width = 130;
            btnProgramSchedule.Width = 110;
            toolbarProgramSchedule.Width = 90;
            btnExport.Width = 100;
            tool_btn_Config.Width = 100;
            tool_btn_Upgrade.Width = 100;
        }

        /// <summary>
        /// Reopens the task the last session worked on. The settings value chooses between the
        /// first recent file and the autosaved unsaved task.
        /// </summary>
        private void init_load_last_task()
        {
            switch (ManagerService.Settings.LastUserTaskFrom)
            {
                case AMSettings.LastUserTaskFromType.Recent:
                    string[] recent_tasks = ManagerService.Recent.GetTaskFiles();
                    // The first recent entry is the only one tried. If it is missing or fails to
                    // open, the code falls through to a fresh looping schedule.
                    if (recent_tasks.Length > 0 && this._open_task(recent_tasks[0]))
                        return;
                    break;
                case AMSettings.LastUserTaskFromType.Unsaved:
                    if (ManagerService.Settings.UnsavedTask.Exists && this._open_unsave_task())
                        return;
                    break;
            }

            // The source is reset to Unknown so that the next close or export autosaves the fresh
            // schedule to the unsaved task file.
            ManagerService.Settings.LastUserTaskFrom = AMSettings.LastUserTaskFromType.Unknown;
            this.SelectScheduleType(ProgramType.Looping);
        }

        /// <summary>
        /// Recomputes visibility and enabled state of every menu from the update server, the
        /// selected model's support for config and upgrade, and CurrentMode. Called after each mode
        /// or model change.
        /// </summary>
        private void _update_menuitem()
        {
            if (ManagerService.Settings.UpdateServer.Length > 0)
                mnuUpdate.Visibility = Visibility.Visible;
            else
                mnuUpdate.Visibility = Visibility.Collapsed;

            mnuPlayerConfig.Visibility = ProfileAdapter.AccessInfo.GetWorkingInfo(WorkingMode.Config).SupportedModels.Contains(CurrentModel) ? Visibility.Visible : Visibility.Collapsed;
            mnuPlayerUpgrade.Visibility = ProfileAdapter.AccessInfo.GetWorkingInfo(WorkingMode.Upgrade).SupportedModels.Contains(CurrentModel) ? Visibility.Visible : Visibility.Collapsed;
            // The Player menu is shown when at least one of its two items is visible.
            mnuPlayer.Visibility = mnuPlayerConfig.Visibility == System.Windows.Visibility.Visible || mnuPlayerUpgrade.Visibility == System.Windows.Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;

            mnuNew.IsEnabled = this.CurrentMode == AME_Mode.Editor && this.CurrentModel != DeviceType.Unknown;
            mnuOpen.IsEnabled = mnuRecent.IsEnabled = this.CurrentMode == AME_Mode.Editor;
            mnuSave.IsEnabled = this.CurrentMode == AME_Mode.Editor && this.CurrentModel != DeviceType.Unknown;
            mnuExit.IsEnabled = this.CurrentMode != AME_Mode.AccessorWorking;
            // File is enabled only if at least one of its direct MenuItem children is enabled;
            // separators and other non-MenuItem entries are skipped.
            this.mnuFile.IsEnabled = false;
            foreach (var item in this.mnuFile.Items)
            {
                MenuItem menu_item = item as MenuItem;
                if (menu_item != null && menu_item.IsEnabled)
                {
                    this.mnuFile.IsEnabled = true;
                    break;
                }
            }
            mnuEdit.IsEnabled = this.CurrentMode == AME_Mode.Editor && this.CurrentModel != DeviceType.Unknown;
            mnuPlayer.IsEnabled = this.CurrentMode == AME_Mode.Editor;
            this.mnuLanguage.IsEnabled = this.CurrentMode == AME_Mode.Editor;
            this.mnuUpdate.IsEnabled = this.CurrentMode != AME_Mode.AccessorWorking;
        }

        /// <summary>
        /// In Editor mode, an unsupported action is Hidden rather than Collapsed, so it keeps its
        /// space in the toolbar; in the accessor modes both buttons are Collapsed.
        /// </summary>
        private void _update_fw_config_button()
        {
            switch (this.CurrentMode)
            {
                case AME_Mode.Editor:
                    tool_btn_Config.Visibility = ProfileAdapter.AccessInfo.GetWorkingInfo(WorkingMode.Config).SupportedModels.Contains(CurrentModel) ? Visibility.Visible : Visibility.Hidden;
                    tool_btn_Upgrade.Visibility = ProfileAdapter.AccessInfo.GetWorkingInfo(WorkingMode.Upgrade).SupportedModels.Contains(CurrentModel) ? Visibility.Visible : Visibility.Hidden;
                    break;
                default:
                    tool_btn_Config.Visibility = System.Windows.Visibility.Collapsed;
                    tool_btn_Upgrade.Visibility = System.Windows.Visibility.Collapsed;
                    break;

            }
        }

        /// <summary>
        /// Asks the editor to switch pages. The toolbar icon changes only when the switch was not
        /// Canceled, and any other type leaves status false, so nothing changes.
        /// </summary>
        void SelectScheduleType(ProgramType type)
        {
            bool status = false;

            switch (type)
            {
                case ProgramType.Looping:
                    status = !(mProgramSchedule.ShowLoopingPage() == C_ProgramSchedule.ChangeScheduleTypeResut.Canceled);
                    break;
                case ProgramType.Schedule:
                    status = !(mProgramSchedule.ShowSchedulePage() == C_ProgramSchedule.ChangeScheduleTypeResut.Canceled);
                    break;
            }

            if (!status)
                return;

            this.SetScheduleTypeIcon(type);
        }

        /// <summary>
        /// Sets the toolbar image and caption for the type. The images are loaded by relative URI
        /// from the AppData\images folder.
        /// </summary>
        void SetScheduleTypeIcon(ProgramType type)
        {
            string loopingImageSrc = @"\AppData\images\sch_looping.png";
            string weeklyImageSrc = @"\AppData\images\Calendar.png";

            string img = string.Empty;
            string text = string.Empty;

            switch (type)
            {
                case ProgramType.Looping:
                    img = loopingImageSrc;
                    text = Application.Current.FindResource("Menu.Edit.Looping") as string;
                    break;

                case ProgramType.Schedule:
                    img = weeklyImageSrc;
                    text = Application.Current.FindResource("Menu.Edit.Weekly") as string;
                    break;
            }

            this.toolbarProgramSchedule.Source = new BitmapImage(new Uri(img, UriKind.Relative));
            this.toolbarProgramScheduleText.Text = text;
        }


        /// <summary>
        /// Fills the model menu from the product's player list. It shows only the recently used
        /// models plus a "show all" entry when some of them stay hidden.
        /// </summary>
        void init_models()
        {
            var lru_map = new Dictionary<DeviceType, DateTime>();
            var mark_map = new Dictionary<DeviceType, bool>();			
			var playerLists = ManagerService.ProductProfile.GetPlayerList(ManagerService.Settings.ProductCode);
			
			

            foreach (var model in playerLists)
            {
                // A value of DateTime.MaxValue here is replaced below, by MinValue for phased-out
                // models and by MaxValue for the rest.
                var lru_utc = ManagerService.Recent.GetModelSelectionLruUtc(model.Profile.InternalType);

                if (lru_utc == DateTime.MaxValue)
                {                   
                		// Two players with the same InternalType would make Add throw, and init's
                		// catch would then report that the app cannot start.
                		lru_map.Add(model.Profile.InternalType, model.Profile.IsPhaseOut ? DateTime.MinValue : DateTime.MaxValue);
		 
                }
                else lru_map.Add(model.Profile.InternalType, lru_utc);

                mark_map.Add(model.Profile.InternalType, false);
            }

            // 介面上要呈現的 model 應該是：
            //   1. 最近 7 天內選用過的
            //   2. 最近使用的五個 model
            var keys = lru_map.Keys.OrderByDescending((k) => lru_map[k]);
            // Counts every model marked visible. The 7-day rule can push it past 5.
            int mark_count = 0;

            foreach (var key in keys)
            {
                // Keys run from newest to oldest. Example: entries at MaxValue, 1 day, 3 days, 20
                // days, 30 days, 40 days and 50 days ago mark the first five by count. The 40-day
                // entry fails both tests, and so does the 50-day one. MaxValue entries always
                // pass, because UtcNow minus MaxValue is negative; phased-out MinValue entries
                // pass only by being among the first five.
                if (mark_count < 5 || (DateTime.UtcNow - lru_map[key]) < new TimeSpan(7, 0, 0, 0))
                {
                    mark_map[key] = true;
                    mark_count++;
                }
            }

            foreach (var model in playerLists)
            {
                // Each model gets a menu item whose header is a ModelIcon; later lookups find
                // models by that header.
                var menu = CommonAPI.ModelIcon(model.Type);
                var icon = new ZennoLix.Panda.Controls.ModelIcon(model.Name, model.Type, menu);
                icon.Description = model.Description;
                var item = new System.Windows.Controls.MenuItem();
                item.Header = icon;
                btnSelectModelLeftClickMenu.Items.Add(item);
                item.Visibility = mark_map[model.Profile.InternalType] ? Visibility.Visible : Visibility.Collapsed;
                // Picking the current model does nothing. Otherwise a non-empty schedule must be
                // confirmed, because the switch clears it.
                item.Click += new RoutedEventHandler((object sender, RoutedEventArgs e) =>
                {
                    var mitem = sender as MenuItem;
                    if (mitem == null) return;
                    var modelIcon = mitem.Header as ZennoLix.Panda.Controls.ModelIcon;
                    if (modelIcon == null) return;

                    if (this.CurrentModel == modelIcon.Type)
                        return;

                    if (!mProgramSchedule.IsEmpty())
                    {
                        string msg = Application.Current.FindResource("Text.ClearScheduleWarning") as string;
                        if (ZennoLix.Panda.Controls.MessageBox.Show(msg, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) != MessageBoxResult.OK)
                            return;
                    }

                    // This call sets CurrentModel, which UpdateSelectedModel reads on the next
                    // lines, so the order matters. Clearing comes after the model and toolbar are
                    // updated.
                    this._update_select_model_menu(modelIcon.Type);
                    this._update_toolbar(AME_Mode.Editor);
                    this.mProgramSchedule.Clear();
                    mProgramSchedule.UpdateSelectedModel(this.CurrentModel);
                });
            }

            // The "show all" item is removed and added again, so it always sits last, after the
            // model items added above.
            if (mark_count < playerLists.Length)
            {
                btnSelectModelLeftClickMenu.Items.Remove(this.mnuShowAllModels);
                btnSelectModelLeftClickMenu.Items.Add(this.mnuShowAllModels);
                mnuShowAllModels.Visibility = Visibility.Visible;
                mnuShowAllModels.StaysOpenOnClick = true;
                // StaysOpenOnClick keeps the menu open, so the models that appear can be picked
                // right away. The item hides itself after one use.
                mnuShowAllModels.Click += new RoutedEventHandler((object sender, RoutedEventArgs e) =>
                {
                    foreach (MenuItem item in btnSelectModelLeftClickMenu.Items)
                    {
                        // Only items whose header is a ModelIcon are shown; the "show all" item
                        // itself is skipped.
                        if (item.Header.GetType() == typeof(ZennoLix.Panda.Controls.ModelIcon))
                            item.Visibility = Visibility.Visible;
                    }
                    mnuShowAllModels.Visibility = Visibility.Collapsed;
                });
            }
        }

        /// <summary>
        /// Two fixed choices, looping and weekly. The weekly item maps to ProgramType.Schedule.
        /// </summary>
        void init_scheduleType()
        {
            // looping type
            mi_ProgramSchedule_looping = new System.Windows.Controls.MenuItem();
            mi_ProgramSchedule_looping.Header = new FenraRia.UI.ScheduleType(ProgramType.Looping, Application.Current.FindResource("Text.Looping") as string);
            mi_ProgramSchedule_looping.Click += new System.Windows.RoutedEventHandler(this.mi_SetScheduleType_Looping_Click);
            btnProgramScheduleLeftClickMenu.Items.Add(mi_ProgramSchedule_looping);

            //weekly type
            this.mi_ProgramSchedule_weekly = new System.Windows.Controls.MenuItem();
            this.mi_ProgramSchedule_weekly.Header = new FenraRia.UI.ScheduleType(ProgramType.Schedule, Application.Current.FindResource("Text.Weekly") as string);
            this.mi_ProgramSchedule_weekly.Click += new System.Windows.RoutedEventHandler(this.mi_SetScheduleType_Weekly_Click);
            btnProgramScheduleLeftClickMenu.Items.Add(mi_ProgramSchedule_weekly);
        }

        /// <summary>
        /// Maps a model name to its DeviceType through the profile pool, then uses the type
        /// overload.
        /// </summary>
        private void _update_select_model_menu(string modelname)
        {
            this._update_select_model_menu(ManagerService.PlayerProfilePool.GetType(modelname));
        }

        /// <summary>
        /// Looks for the menu item whose ModelIcon has this type. On a match it copies the icon and
        /// name to the toolbar, sets CurrentModel, refreshes the menus and buttons, and shows the
        /// editor.
        /// </summary>
        private void _update_select_model_menu(DeviceType type)
        {
            foreach (MenuItem item in this.btnSelectModelLeftClickMenu.Items)
            {
                ZennoLix.Panda.Controls.ModelIcon modelicon = item.Header as ZennoLix.Panda.Controls.ModelIcon;
                if (modelicon != null && modelicon.Type == type)
                {
                    this.toolbarSelectModel.Source = modelicon.IconSource;
                    this.toolbarSelectModelText.Text = modelicon.ModelName;
                    this.CurrentModel = type;
                    this._update_menuitem();
                    this._update_fw_config_button();
                    OpenDisplay(this.mProgramSchedule);
                    return;
                }
            }
            // No matching item: the toolbar goes back to the "select model" prompt and the editor
            // is disabled. CurrentModel keeps its previous value.
            this.toolbarSelectModel.Source = new BitmapImage(new Uri(@"\AppData\images\ModelSelection.png", UriKind.Relative));
            this.toolbarSelectModelText.Text = Application.Current.FindResource("Header.SelectModel") as string;
            this.mProgramSchedule.IsEnabled = false;
        }

        /// <summary>
        /// Makes sure DataDir and its ppt, Report and Tmp subfolders exist. Tmp is deleted on
        /// close, so it is created again at every start.
        /// </summary>
        void init_folders()
        {
          
            if (!Directory.Exists(ManagerService.Settings.DataDir))
                Directory.CreateDirectory(ManagerService.Settings.DataDir);

            string appdir = ManagerService.Settings.DataDir;

            if (!System.IO.Directory.Exists(appdir)) System.IO.Directory.CreateDirectory(appdir);
            if (!System.IO.Directory.Exists(System.IO.Path.Combine(appdir, "ppt")))
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(appdir, "ppt"));

            if (!System.IO.Directory.Exists(System.IO.Path.Combine(appdir, "Report")))
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(appdir, "Report"));

            if (!System.IO.Directory.Exists(System.IO.Path.Combine(appdir, "Tmp")))
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(appdir, "Tmp"));
        }

        /// <summary>
        /// The menu headers come from XAML; a suffix is added to each. In WPF the underscore marks
        /// the access key, so "(_F)" makes Alt+F open File.
        /// </summary>
        void init_string()
        {
            // Sets the title to the product name and version with no document.
            this._update_title(null);

            // File
            this.mnuFile.Header = this.mnuFile.Header + "(_F)";
            this.mnuNew.Header = this.mnuNew.Header + "(_N)";
            this.mnuOpen.Header = this.mnuOpen.Header + "(_O)...";
            this.mnuSave.Header = this.mnuSave.Header + "(_S)...";
            this.mnuRecent.Header = this.mnuRecent.Header + "(_R)";
            this.mnuExit.Header = this.mnuExit.Header + "(_X)";

            // Edit
            this.mnuEdit.Header = this.mnuEdit.Header + "(_E)";

            // Player
            this.mnuPlayer.Header = this.mnuPlayer.Header + "(_P)";

            // Language
            this.mnuLanguage.Header = this.mnuLanguage.Header + "(_L)";

            // Help
            this.mnuHelp.Header = this.mnuHelp.Header + "(_H)";
            this.mnuRookie.Header = this.mnuRookie.Header + "(_N)";
            this.mnuUpdate.Header = this.mnuUpdate.Header + "(_U)";
            this.mnuAbout.Header = this.mnuAbout.Header + " " + ManagerService.Settings.ProductNickname + "(_A)";

            //------------------------------
            this.toolbarSelectModelText.Text = Application.Current.FindResource("Header.SelectModel") as string;
            // Matches the looping icon init_logo sets and the looping page init_load_last_task
            // selects by default.
            this.toolbarProgramScheduleText.Text = Application.Current.FindResource("Menu.Edit.Looping") as string;

            //Init rookie tips
            string rookieTip1 = Application.Current.TryFindResource("Text.RookieTip.1") as string;
            string rookieTip2 = Application.Current.TryFindResource("Text.RookieTip.2") as string;
            string rookieTip3 = Application.Current.TryFindResource("Text.RookieTip.3") as string;
            string rookieTip4 = Application.Current.TryFindResource("Text.RookieTip.4") as string;
            if (rookieTip1 != null)
                txtRookie1.Text = rookieTip1;
            if (rookieTip2 != null)
                txtRookie2.Text = rookieTip2;
            if (rookieTip3 != null)
                txtRookie3.Text = rookieTip3;
            if (rookieTip4 != null)
                txtRookie4.Text = rookieTip4;

        }

        /// <summary>
        /// Sets the toolbar and menu images, then marks the current language in the Language menu.
        /// </summary>
        void init_logo()
        {
            this.toolbarSelectModel.Source = ImageResource.SelectModel;
            this.toolbarProgramSchedule.Source = ImageResource.Looping;
            this.ImgJobStatus.Source = ImageResource.Export;

            System.Windows.Controls.Image mi_weekly = new System.Windows.Controls.Image();
            mi_weekly.Width = 16;
            mi_weekly.Source = ImageResource.ScheduleMode;
            this.mnuWeekly.Icon = mi_weekly;
            System.Windows.Controls.Image mi_looping = new System.Windows.Controls.Image();
            mi_looping.Width = 16;
            mi_looping.Source = ImageResource.Looping;
            this.mnuLooping.Icon = mi_looping;
            System.Windows.Controls.Image mi_about = new System.Windows.Controls.Image();
            mi_about.Width = 16;
            mi_about.Source = ImageResource.Information;
            this.mnuAbout.Icon = mi_about;

            // show current selected language
            Image img = new Image();
            img.Source = ImageResource.Preference;
            img.Height = 10;
            switch (ManagerService.Settings.LastUserLanguage)
            {
                case "de-DE": mnuDe.Icon = img; break;
                case "es-ES": mnuEs.Icon = img; break;
                case "fi-FI": mnuFi.Icon = img; break;
                case "fr-FR": mnuFr.Icon = img; break;
                case "ja-JP": mnuJa.Icon = img; break;
                case "pl-PL": mnuPl.Icon = img; break;
                case "ru-RU": mnuRu.Icon = img; break;
                case "th-TH": mnuTh.Icon = img; break;
                case "tr-TR": mnuTr.Icon = img; break;
                case "zh-TW": mnuZhtw.Icon = img; break;
                case "zh-CN": mnuZhcn.Icon = img; break;
                // An unknown or empty language falls through to en-US and gets the marker there.
                default:
                case "en-US": mnuEn.Icon = img; break;
            }
        }

        /// <summary>
        /// Builds both pages and wires their events. The task-loaded event keeps the model and
        /// schedule-type toolbar in step when a file is opened.
        /// </summary>
        void init_ChildElements()
        {
            this.mPlayerAccessor = new PlayerAccessor();
            this.mPlayerAccessor.PlayerAccessorEvent += new FenraRia.UI.PlayerAccessor.PlayerAccessorEventHandler(this.mPlayerAccessor_PlayerAccessorEvent);
            this.mProgramSchedule = new FenraRia.UI.ProgramSchedule.C_ProgramSchedule();
            this.mProgramSchedule.TaskFileLoaded += new FenraRia.UI.ProgramSchedule.ProgramScheduleEventHandler(this.mProgramSchedule_TaskFileLoaded);
        }

        /// <summary>
        /// Fired after the editor loads a task. The model named in the file selects the matching
        /// menu item and the schedule type sets the icon.
        /// </summary>
        void mProgramSchedule_TaskFileLoaded(object sender, FenraRia.UI.ProgramSchedule.ProgramScheduleEventArgs e)
        {
            this._update_select_model_menu(e.Model);
            ProgramType type = ProgramType.Unknown;
            // Only "looping" and "timeslot" are recognised; any other value gives
            // ProgramType.Unknown.
            if (e.ScheduleType == "looping")
                type = ProgramType.Looping;
            else if (e.ScheduleType == "timeslot")
                type = ProgramType.Schedule;
            this.SetScheduleTypeIcon(type);
        }

        /// <summary>
        /// Maps the accessor's progress to a mode. Working locks the window into AccessorWorking;
        /// Abort, AllDone and any other action return it to Accessor.
        /// </summary>
        void mPlayerAccessor_PlayerAccessorEvent(object sender, FenraRia.UI.PlayerAccessor.PlayerAccessorEventArgs e)
        {
            switch (e.Action)
            {
                case FenraRia.UI.PlayerAccessor.PlayerAccessorEventArgs.ActionMode.working:
                    this._update_toolbar(AME_Mode.AccessorWorking);
                    break;

                case FenraRia.UI.PlayerAccessor.PlayerAccessorEventArgs.ActionMode.Abort:
                    this._update_toolbar(AME_Mode.Accessor);
                    break;

                case FenraRia.UI.PlayerAccessor.PlayerAccessorEventArgs.ActionMode.AllDone:
                default:
                    this._update_toolbar(AME_Mode.Accessor);
                    break;
            }
        }

        /// <summary>
        /// Checks the current schedule against the media filter and video-input support of the
        /// target model. Returns false only when incompatible items exist and the user cancels; on
        /// OK the schedule is cleared and it returns true.
        /// </summary>
        public bool CheckContentCompatible(DeviceType type)
        {
            ScheduleInfo profile = ProfileAdapter.GetScheduleProfile(type);
            string profileMedia = profile.GetMediaFilter().Filter;

            Schedule schedule = this.mProgramSchedule.GetSchedule();
            string filesNotCompatible = string.Empty;
            string filename;
            // Iterates the copy collections, so clearing the schedule afterwards does not disturb
            // the loops.
            foreach (var playlist in schedule.PlaylistPool.PlaylistsCopy)
            {
                foreach (var itemPlaylist in playlist.PlayitemsCopy)
                {
                    if (itemPlaylist.IsFilePlayitem)
                    {
                        filename = (itemPlaylist as FilePlayitem).Content.FileName;
                        // File items are checked by extension only; video inputs are checked
                        // against the profile flag. Other item types are not checked.
                        if (!ZennoLix.Utility.File.IsExtensionInclude(profileMedia, filename))
                            filesNotCompatible = filesNotCompatible + filename + "\n";
                    }
                    else if (itemPlaylist.Type == PlayitemType.VideoInput)
                    {
                        if (!profile.VideoInput.Supported)
                            filesNotCompatible = filesNotCompatible + Application.Current.FindResource("Header.Content.VideoInput").ToString() + "\n";
                    }
                }
            }

            if (filesNotCompatible.Length > 0)
            {
                if (MessageBoxResult.OK == ZennoLix.Panda.Controls.MessageBox.Show(
                    "The media content is not compatible with the selected model\n" + filesNotCompatible +
                    "\nSwitching models will clear current schedule!\nSwitch to another model?\n(click Cancel if you wish to go back and save schedule)",
                    MessageBoxButton.OKCancel, MessageBoxImage.Exclamation))
                {
                    this.mProgramSchedule.Clear();
                }
                else return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when the caller may go on. An empty schedule goes on without a prompt.
        /// </summary>
        bool _show_discard_dialog_then_save(FileDiscardOperation o)
        {
            if (this.mProgramSchedule.IsEmpty())
                return true;

            MessageBoxResult result = MessageBoxResult.Yes;
            string message;
            MessageBoxButton button;

            switch (o)
            {
                case FileDiscardOperation.New:
                case FileDiscardOperation.Open:
                    message = Application.Current.FindResource("Text.AbandonThenOpen") as string;
                    button = MessageBoxButton.YesNo;
                    break;
                case FileDiscardOperation.Close:
                    message = Application.Current.FindResource("Text.ExitWithoutSave") as string;
                    button = MessageBoxButton.YesNoCancel;
                    break;
                default:
                    return true;
            }

            result = ZennoLix.Panda.Controls.MessageBox.Show(message, button, MessageBoxImage.Exclamation);

            switch (o)
            {
                case FileDiscardOperation.New:
                case FileDiscardOperation.Open:
                    // For New and Open, only Yes goes on; any other answer returns false.
                    if (result == MessageBoxResult.Yes) return true;
                    break;
                case FileDiscardOperation.Close:
                    // For Close, Yes saves through the normal Save path first. Only Cancel stops
                    // the close; No and Yes both let it go on.
                    if (result == MessageBoxResult.Yes)
                        this.mnuSave_Click(this, new RoutedEventArgs());
                    return result == MessageBoxResult.Cancel ? false : true;
            }

            return false;
        }

        void _update_recent_task()
        {
            this._update_recent_task(null);
        }

        /// <summary>
        /// Rebuilds the recent-file entries from ManagerService.Recent. A file passed in is added
        /// to that list first.
        /// </summary>
        void _update_recent_task(string file)
        {
            if (file != null)
                ManagerService.Recent.AddTaskFile(file);

            this.sprRecent.Visibility = Visibility.Collapsed;
            this.mnuRecent.Visibility = Visibility.Collapsed;

            int i = 0;
            this.mnuRecent.Items.Clear();

            // clean previous menu items.
            for (int j = 0; j < this.mnuFile.Items.Count; )
            {
                var standalone = this.mnuFile.Items[j] as MenuItem;
                if (standalone != null && standalone.Name.StartsWith("mnuRecentItem", StringComparison.Ordinal))
                    this.mnuFile.Items.RemoveAt(j);
                else
                    j++;
            }

            // New entries go just before mnuRecent, in list order, because each is inserted at
            // anchor plus its own index.
            int anchor = this.mnuFile.Items.IndexOf(this.mnuRecent);

            foreach (string item in ManagerService.Recent.GetTaskFiles())
            {
                var toadd = new MenuItem();
                // The index in the name is how mnuRecentItem_Click finds the file again. The
                // "_1."-style header gives the first nine entries a digit access key.
                toadd.Name = "mnuRecentItem" + i;
                toadd.Header = "_" + (i + 1) + ". " + item;
                toadd.Click += new RoutedEventHandler(this.mnuRecentItem_Click);

                // Example with six files: entries 0 to 3 go straight into File and entries 4 and 5
                // go into the Recent submenu. The submenu becomes visible because six is more than
                // four.
                if (i < 4)
                    this.mnuFile.Items.Insert(anchor + i, toadd);
                else
                    this.mnuRecent.Items.Add(toadd);

                i++;
            }
            if (i > 0) this.sprRecent.Visibility = Visibility.Visible;
            if (i > 4) this.mnuRecent.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Clears the editor and resets the title; the caller sets the task source.
        /// </summary>
        void _new_task()
        {
            this.mProgramSchedule.Clear();
            this._update_title(null);
        }

        /// <summary>
        /// An unsaved task that fails to open is deleted, so the next start does not try it again.
        /// </summary>
        bool _open_unsave_task()
        {
            if (!ManagerService.Settings.UnsavedTask.Exists) return false;
            if (!this.mProgramSchedule.OpenTask(ManagerService.Settings.UnsavedTask.FullName))
            {
                ManagerService.Settings.UnsavedTask.Delete();
                return false;
            }
            return true;
        }

        /// <summary>
        /// A missing file is dropped from the recent list and the menu is rebuilt. On success the
        /// file moves into the title and the recent list, and its folder becomes the dialog start
        /// folder.
        /// </summary>
        bool _open_task(string task)
        {
            if (!System.IO.File.Exists(task))
            {
                ManagerService.Recent.RemoveTaskFile(task);
                this._update_recent_task();
                return false;
            }
            if (!this.mProgramSchedule.OpenTask(task)) return false;

            this._update_title(task);
            this._update_recent_task(task);
            m_OpenSaveDirectory = System.IO.Path.GetDirectoryName(task);
            return true;
        }

        /// <summary>
        /// Stamps the model and the product code and version into the schedule, then writes it to
        /// the fixed unsaved-task path in compressed form. No dialog is shown.
        /// </summary>
        void _save_unsave_task()
        {
            Schedule taskfile = this.mProgramSchedule.GetSchedule();
            taskfile.SetMetaValue("playerProfile", CurrentModel.ToString());
            taskfile.SetMetaValue("author", ManagerService.Settings.ProductCode + "-" + ManagerService.Settings.ProductVersion);
            taskfile.SaveFile(ManagerService.Settings.UnsavedTask.FullName, Schedule.FormatType.Compressed);
        }

        /// <summary>
        /// A null file asks for a path. The start folder is the last open or save folder, else the
        /// folder of the most recent task if it still exists, else Documents. Cancelling the dialog
        /// returns false before anything is saved.
        /// </summary>
        bool _save_task(string file)
        {
            Schedule taskfile = this.mProgramSchedule.GetSchedule();

            // The metadata is written before the dialog opens, so it is set even if the user then
            // cancels.
            taskfile.SetMetaValue("playerProfile", this.CurrentModel.ToString());
            taskfile.SetMetaValue("author", ManagerService.Settings.ProductCode + "-" + ManagerService.Settings.ProductVersion);

            if (file == null)
            {
                string initialDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                if (m_OpenSaveDirectory == null)
                {
                    string[] recentFile = ManagerService.Recent.GetTaskFiles();
                    if (recentFile.Length > 0)
                    {
                        string recentDirectory = System.IO.Path.GetDirectoryName(recentFile[0]);
                        if (Directory.Exists(recentDirectory))
                            initialDir = System.IO.Path.GetDirectoryName(recentFile[0]);
                    }
                }
                else
                    initialDir = m_OpenSaveDirectory;


                SaveFileDialog dlg = new SaveFileDialog();
                dlg.CheckFileExists = true;
                dlg.Filter = "(*.tsk)|*.tsk";
                dlg.InitialDirectory = initialDir;
                // The last assignment wins, so the dialog accepts a new file name.
                dlg.CheckFileExists = false;
                bool? retVal = dlg.ShowDialog();
                if (retVal == false || retVal == null) return false;
                file = dlg.FileName;
            }
            
            // Saved in the same compressed format as the unsaved task, so either can be opened
            // with OpenTask.
            taskfile.SaveFile(file, Schedule.FormatType.Compressed);

            this._update_recent_task(file);
            this._update_title(file);
            m_OpenSaveDirectory = System.IO.Path.GetDirectoryName(file);
            return true;
        }

        #endregion


        #region Executions

        /// <summary>
        /// Lets the window be dragged by pressing the left button anywhere on it.
        /// </summary>
        private void winFenraRia_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Set while a close is being handled. A second close request during that time is cancelled
        /// at once.
        /// </summary>
        bool IsClosing = false;

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (IsClosing)
            {
                e.Cancel = true;
                return;
            }

            IsClosing = true;

            // Unknown and Unsaved tasks are written to the unsaved file before the prompt. That
            // way the work survives even if the user closes without saving, and startup can reopen
            // it.
            switch (ManagerService.Settings.LastUserTaskFrom)
            {
                case AMSettings.LastUserTaskFromType.Unknown:
                case AMSettings.LastUserTaskFromType.Unsaved:
                    this._save_unsave_task();
                    if (this._show_discard_dialog_then_save(FileDiscardOperation.Close) == false)
                    {
                        e.Cancel = true;
                        IsClosing = false;
                        return;
                    }
                    break;
                case AMSettings.LastUserTaskFromType.Recent:
                    if (this._show_discard_dialog_then_save(FileDiscardOperation.Close) == false)
                    {
                        e.Cancel = true;
                        IsClosing = false;
                        return;
                    }
                    break;
            }

            // 由於[匯出]時，這是所有檔案的 root temp folder
            // 所以在這裡要全數清除掉，避免堆積在使用者的硬碟上！
            if (Directory.Exists(Path.Combine(ManagerService.Settings.DataDir, "Tmp")))
                Directory.Delete(Path.Combine(ManagerService.Settings.DataDir, "Tmp"), true);
        }

        /// <summary>
        /// Stores the mode, lays out the toolbar for it, then refreshes the menus and the config
        /// and upgrade buttons, which both read the new mode.
        /// </summary>
        void _update_toolbar(AME_Mode mode)
        {
            CurrentMode = mode;

            switch (mode)
            {
                case AME_Mode.Editor:
                    // The separator fills the space left after the fixed buttons, but is never
                    // narrower than 10. Example: a toolbar 900 wide gives 900 - 170 - 440 = 290.
                    this.toolbarSeperator.Width = Math.Max(10, this._mainToolBar.Width - 170 - 440);
                    this.btnSelectModel.Visibility = Visibility.Visible;
                    this.btnProgramSchedule.Visibility = Visibility.Visible;
                    this.btnProgramSchedule.IsEnabled = this.CurrentModel != DeviceType.Unknown;
                    this.btnExport.Visibility = Visibility.Visible;
                    this.btnExport.IsEnabled = this.CurrentModel != DeviceType.Unknown;
                    this.btnBackToEditor.Visibility = Visibility.Collapsed;
                    this.tool_sp_jobstatus.Visibility = Visibility.Collapsed;
                    break;
                case AME_Mode.Accessor:
                case AME_Mode.AccessorWorking:
                    // Example for the accessor layout: 900 - 170 - 120 + 40 = 650, and again the
                    // floor is 10.
                    this.toolbarSeperator.Width = Math.Max(10, this._mainToolBar.Width - 170 - 120 + 40);
                    this.btnSelectModel.Visibility = Visibility.Collapsed;
                    this.btnProgramSchedule.Visibility = Visibility.Collapsed;
                    this.btnExport.Visibility = Visibility.Collapsed;
                    this.btnBackToEditor.Visibility = Visibility.Visible;
                    // In AccessorWorking the back button stays visible but disabled, so the editor
                    // cannot replace the page while it is busy.
                    this.btnBackToEditor.IsEnabled = mode == AME_Mode.Accessor;
                    this.tool_sp_jobstatus.Visibility = Visibility.Visible;
                    break;
            }

            this._update_menuitem();
            this._update_fw_config_button();
        }

        /// <summary>
        /// Only shrinks the window. Example: a work area of 700 and a window of 800 set the height
        /// to 700; a work area of 400 sets it to 500. The method returns true whenever the window
        /// was taller than the work area.
        /// </summary>
        private bool CheckResolution()//return true;if height change;
        {
            bool retVal=false;
            // Uses the primary screen's work area, whichever screen the window is on.
            int screenHeight = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
            if (screenHeight < this.Height)
            {
                int set_height = 500;
                retVal = true;
                if (screenHeight < set_height)
                    this.Height = set_height;
                else
                    this.Height = screenHeight;      
            }
            
            return retVal;            
        }

        #endregion


        #region Executions(MenuItem)

        private void mi_SetScheduleType_Looping_Click(object sender, RoutedEventArgs e)
        {
            this.SelectScheduleType(ProgramType.Looping);
        }

        private void mi_SetScheduleType_Weekly_Click(object sender, RoutedEventArgs e)
        {
            this.SelectScheduleType(ProgramType.Schedule);
        }

        /// <summary>
        /// After the user agrees to discard, the task source is marked Unsaved so that close and
        /// export autosave it.
        /// </summary>
        private void mnuNew_Click(object sender, RoutedEventArgs e)
        {
            if (this._show_discard_dialog_then_save(FileDiscardOperation.New) == false)
                return;

            this._new_task();
            ManagerService.Settings.LastUserTaskFrom = AMSettings.LastUserTaskFromType.Unsaved;
        }

        /// <summary>
        /// Uses the same start-folder rule as _save_task. Cancelling the file dialog returns before
        /// the task source or the unsaved file are changed.
        /// </summary>
        private void mnuOpen_Click(object sender, RoutedEventArgs e)
        {
            if (this._show_discard_dialog_then_save(FileDiscardOperation.Open) == false)
                return;

            using (System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog())
            {
                string initialDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                if (m_OpenSaveDirectory == null)
                {
                    string[] recentFile = ManagerService.Recent.GetTaskFiles();
                    if (recentFile.Length > 0)
                    {
                        string recentDirectory = System.IO.Path.GetDirectoryName(recentFile[0]);
                        if (Directory.Exists(recentDirectory))
                            initialDir = System.IO.Path.GetDirectoryName(recentFile[0]);
                    }
                }
                else
                    initialDir = m_OpenSaveDirectory;
                dlg.Multiselect = false;
                dlg.CheckFileExists = true;
                dlg.Filter = "(*.tsk)|*.tsk";
                dlg.InitialDirectory = initialDir;
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                this._open_task(dlg.FileName);
            }
            // An opened file becomes the task source, and the autosaved unsaved task is deleted.
            ManagerService.Settings.LastUserTaskFrom = AMSettings.LastUserTaskFromType.Recent;
            ManagerService.Settings.UnsavedTask.Delete();
        }

        /// <summary>
        /// The item's name suffix is used as an index into the current recent list, so the list
        /// must be in the order the menu was built from.
        /// </summary>
        private void mnuRecentItem_Click(object sender, RoutedEventArgs e)
        {
            if (this._show_discard_dialog_then_save(FileDiscardOperation.Open) == false)
                return;

            MenuItem item = (MenuItem)e.OriginalSource;
            int index = int.Parse(item.Name.Replace("mnuRecentItem", string.Empty));
            this._open_task(ManagerService.Recent.GetTaskFiles()[index]);
            ManagerService.Settings.LastUserTaskFrom = AMSettings.LastUserTaskFromType.Recent;
            ManagerService.Settings.UnsavedTask.Delete();
        }

        /// <summary>
        /// The task source changes and the unsaved file is deleted only after a save that was not
        /// cancelled.
        /// </summary>
        private void mnuSave_Click(object sender, RoutedEventArgs e)
        {
            if (!this._save_task(null)) return;
            ManagerService.Settings.LastUserTaskFrom = AMSettings.LastUserTaskFromType.Recent;
            ManagerService.Settings.UnsavedTask.Delete();
        }

        private void mnuExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void mi_devConfig_Click(object sender, RoutedEventArgs e)
        {
            this._change_mode(WorkingMode.Config);
        }

        /// <summary>
        /// Checks for a model and content, autosaves unsaved work, stamps the model into the
        /// schedule, then starts transcoding and blocks on a modal progress dialog.
        /// </summary>
        public void Export()
        {
            DeviceType selected_model = this.CurrentModel;

            if (selected_model == DeviceType.Unknown)
            {
                ZennoLix.Panda.Controls.MessageBox.Show("Please select a model before exporting schedule.", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (mProgramSchedule.IsEmpty() )           
            {
                ZennoLix.Panda.Controls.MessageBox.Show("Please add files to the playlist before exporting.", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // A task from the recent list is not saved here; an Unknown or Unsaved one is written
            // to the unsaved file and marked Unsaved.
            switch (ManagerService.Settings.LastUserTaskFrom)
            {
                case AMSettings.LastUserTaskFromType.Unknown:
                case AMSettings.LastUserTaskFromType.Unsaved:
                    this._save_unsave_task();
                    ManagerService.Settings.LastUserTaskFrom = AMSettings.LastUserTaskFromType.Unsaved;
                    break;
                case AMSettings.LastUserTaskFromType.Recent:
                    break;
            }

            Schedule taskfile = this.mProgramSchedule.GetSchedule();
            taskfile.SetMetaValue("playerProfile", selected_model.ToString());

            object EventArg = taskfile;
            // The completion event is posted back to the UI thread, which is busy in this method
            // until ShowDialog starts pumping messages. So the dialog field is assigned before the
            // completion handler can close it.
            bgw_export.RunWorkerAsync((Schedule)EventArg);

            m_ProgressBarDialog = ProgressDialog.Create(this, string.Empty);
            m_ProgressBarDialog.IsProgressBarIndeterminate = true;
            // There is no cancel button, so the dialog closes only when the completion handler
            // closes it.
            m_ProgressBarDialog.CancalButtonVisibility = false;

            m_ProgressBarDialog.ShowDialog();
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            this.Export();
        }

        /// <summary>
        /// The page shown in the main area. Replacing the child swaps between the editor and the
        /// accessor.
        /// </summary>
        public void OpenDisplay(UIElement page)
        {
            this._display.Child = page;
        }

        /// <summary>
        /// Opens the model menu just below its button on a normal left click.
        /// </summary>
        private void btnSelectModel_Click(object sender, RoutedEventArgs e)
        {
            btnSelectModelLeftClickMenu.PlacementTarget = this.btnSelectModel;
            btnSelectModelLeftClickMenu.Placement = PlacementMode.Bottom;
            btnSelectModelLeftClickMenu.IsOpen = true;
        }

        private void btnProgramSchedule_Click(object sender, RoutedEventArgs e)
        {
            btnProgramScheduleLeftClickMenu.PlacementTarget = this.btnProgramSchedule;
            btnProgramScheduleLeftClickMenu.Placement = PlacementMode.Bottom;
            btnProgramScheduleLeftClickMenu.IsOpen = true;
        }

        /// <summary>
        /// Shows the editor page and returns the toolbar to Editor mode. The button is enabled only
        /// in Accessor mode, so this does not run while the accessor is working.
        /// </summary>
        private void btnBackToEditor_Click(object sender, RoutedEventArgs e)
        {
            this.OpenDisplay(this.mProgramSchedule);
            this._update_toolbar(AME_Mode.Editor);
        }

        private void mnuUpgrade_Click(object sender, RoutedEventArgs e)
        {
            this._upgrade();
        }

        private void mnuAbout_Click(object sender, RoutedEventArgs e)
        {
           // Shows the product nickname and a version of three parts, for example
           // major.minor.build.
           ZennoLix.Panda.Controls.MessageBox.Show(
                ManagerService.Settings.ProductNickname + "\r\n" +
                ManagerService.Settings.ProductVersion.ToString(3));                
        }

        private void mnuRookie_Click(object sender, RoutedEventArgs e)
        {
            FirstLaunchNotice();
        }

        /// <summary>
        /// Joins the four tips with blank lines. FindResource throws if a tip key is missing,
        /// unlike the TryFindResource calls in init_string.
        /// </summary>
        static void FirstLaunchNotice()
        {
            string notice =
                (Application.Current.FindResource("Text.RookieTip.1") as string)
                + Environment.NewLine + Environment.NewLine
                + Application.Current.FindResource("Text.RookieTip.2")
                + Environment.NewLine + Environment.NewLine
                + Application.Current.FindResource("Text.RookieTip.3")
                + Environment.NewLine + Environment.NewLine
                + Application.Current.FindResource("Text.RookieTip.4");

            ZennoLix.Panda.Controls.MessageBox.Show(notice, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        #endregion


        #region Action

        public C_ProgramSchedule GetProgramSchedule()
        {
            return this.mProgramSchedule;
        }

        #endregion

        /// <summary>
        /// Runs after the first render. If the application resources hold a path under "_openFile",
        /// that task is opened then, over whatever init_load_last_task loaded, and without any
        /// discard prompt.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            string filePath = (string)Application.Current.Resources["_openFile"];
            if (filePath != null)
            {
                this._open_task(filePath);

            }
        }

        /// <summary>
        /// Sets the job status icon and text for the mode, hands the mode and the current model to
        /// the accessor, shows its page and switches the toolbar to Accessor.
        /// </summary>
        private void _change_mode(WorkingMode w_mode)
        {
            switch (w_mode)
            {
                case WorkingMode.Export:
                    this.ImgJobStatus.Source = ImageResource.Export;
                    this.tbJobStatus.Text = (Application.Current.FindResource("Button.Export") as string);
                    break;

                case WorkingMode.Config:
                    this.ImgJobStatus.Source = ImageResource.Config;
                    this.tbJobStatus.Text = (Application.Current.FindResource("Menu.Player.Configure") as string);
                    break;
                case WorkingMode.Upgrade:
                    this.ImgJobStatus.Source = ImageResource.Upgrade;
                    this.tbJobStatus.Text = (Application.Current.FindResource("Menu.Player.Upgrade") as string);
                    break;
            }

            DeviceType selected_model = this.CurrentModel;

            this.mPlayerAccessor.SetWorkingMode(w_mode, selected_model);
            this.OpenDisplay(this.mPlayerAccessor);
            this._update_toolbar(AME_Mode.Accessor);
        }

        private void btnConfig_Click(object sender, RoutedEventArgs e)
        {
            this._change_mode(WorkingMode.Config);
        }

        private void btnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            this._upgrade();
        }

        /// <summary>
        /// Starts the upgrade page only after OK on the warning notice.
        /// </summary>
        private void _upgrade()
        {
            if (MessageBoxResult.OK != ZennoLix.Panda.Controls.MessageBox.Show(
                (Application.Current.FindResource("Text.UpgradeNotice.1") as string) + Environment.NewLine + Environment.NewLine +
                Application.Current.FindResource("Text.UpgradeNotice.2") + Environment.NewLine +
                Application.Current.FindResource("Text.UpgradeNotice.3"),
                MessageBoxButton.OKCancel, MessageBoxImage.Exclamation))
                return;

            this._change_mode(WorkingMode.Upgrade);
        }

        /// <summary>
        /// Closing this window ends the whole application.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Maps the clicked menu name to a culture and a localized restart prompt. A name not
        /// listed leaves lang empty.
        /// </summary>
        private void switch_language(object sender, RoutedEventArgs e)
        {
            MenuItem sender_item = sender as MenuItem;
            if (sender_item == null)
                return;

            string lang = string.Empty;
            string caption = string.Empty;
            string contents = string.Empty;

            switch (sender_item.Name)
            {
                case "mnuDe":
                    lang = "de-DE";
                    caption = "Relaunch erforderlich";
                    contents = "Ein Sprachwechsel müssen neu starten " + ManagerService.Settings.ProductName;
                    break;
                case "mnuEs":
                    lang = "es-ES";
                    caption = "Es necesario reiniciar";
                    contents = "Para aplicar el cambio de idioma es necesario reiniciar " + ManagerService.Settings.ProductName;
                    break;
                case "mnuEn":
                    lang = "en-US";
                    caption = "Relaunch required";
                    contents = "Switching language need to restart " + ManagerService.Settings.ProductName;
                    break;
                case "mnuFi":
                    lang = "fi-FI";
                    caption = "Vaatii uudelleen kaynnistamisen";
                    contents = "Kielen vaihtaminen vaatii uudelleen kaynnistamisen " + ManagerService.Settings.ProductName;
                    break;
                case "mnuFr":
                    lang = "fr-FR";
                    caption = "Un redémarrage est nécessaire";
                    contents = "Le changement de langue nécessite un redémarrage " + ManagerService.Settings.ProductName;
                    break;
                case "mnuJa":
                    lang = "ja-JP";
                    caption = "必要な再起動";
                    contents = "言語を変更して " + ManagerService.Settings.ProductName + " 再起動する必要があります";
                    break;
                case "mnuPl":
                    lang = "pl-PL";
                    caption = "Wymagany restart";
                    contents = "Po rzełączeniu należy zrobić restart " + ManagerService.Settings.ProductName;
                    break;
                case "mnuRu":
                    lang = "ru-RU";
                    caption = "Требуется перезапуск";
                    contents = "Для переключения языка требуется перезагрузка приложения " + ManagerService.Settings.ProductName;
                    break;
                case "mnuTh":
                    lang = "th-TH";
                    caption = "ต้องการเริ่มต้นหรือทำใหม่ ";
                    contents = "เปลี่ยนภาษาต้องเริ่มต้นใหม่ " + ManagerService.Settings.ProductName;
                    break;
                case "mnuTr":
                    lang = "tr-TR";
                    caption = "Gerekli relaunch";
                    contents = "Dilinin değiştirilmesi yeniden başlatmanız gerekir " + ManagerService.Settings.ProductName;
                    break;
                case "mnuZhtw":
                    lang = "zh-TW";
                    caption = "需要重新啟動";
                    contents = "更改語言需要重新啟動 " + ManagerService.Settings.ProductName + " 讓設定生效";
                    break;
                case "mnuZhcn":
                    lang = "zh-CN";
                    caption = "要重新启动";
                    contents = "更改语言需要重新启动 " + ManagerService.Settings.ProductName + " 让设定生效";
                    break;
            }

            // Choosing the language already in use does nothing.
            if (System.Threading.Thread.CurrentThread.CurrentCulture.Name.Equals(lang, StringComparison.Ordinal))
                return;

            // The choice is stored before the prompt, so it is already saved even if the user
            // cancels.
            ManagerService.Settings.LastUserLanguage = lang;

            if (MessageBoxResult.OK == ZennoLix.Panda.Controls.MessageBox.Show(contents, caption, MessageBoxButton.OKCancel, MessageBoxImage.Question))
            {
                ManagerService.Settings.LastUserLanguage = lang;
                // The Restart flag is set before Shutdown, so code that runs at shutdown can see
                // it.
                ManagerService.Settings.Restart = true;
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// use for hide the toolbar overflow botton
        /// </summary>
        private void _hide_toolbar_overflow_arrow(object sender, RoutedEventArgs e)
        {
            // Must be attached to a ToolBar's Loaded-type event; the named template parts are
            // looked up after the template is applied. A part that is not found is skipped.
            ToolBar toolBar = sender as ToolBar;

            var overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
            if (overflowGrid != null)
            {
                overflowGrid.Visibility = Visibility.Collapsed;
            }

            var mainPanelBorder = toolBar.Template.FindName("MainPanelBorder", toolBar) as FrameworkElement;
            if (mainPanelBorder != null)
            {
                mainPanelBorder.Margin = new Thickness(0);
            }
        }

        /// <summary>
        /// Example: "show.tsk - " + nickname + " " + "1.2.3". With a null document only the product
        /// part is shown.
        /// </summary>
        void _update_title(string doc)
        {
            if (doc == null)
                this.Title = string.Empty;
            else
                this.Title = System.IO.Path.GetFileName(doc) + " - ";

            this.Title = this.Title + ManagerService.Settings.ProductNickname + " " + ManagerService.Settings.ProductVersion.ToString(3);
        }

        /// <summary>
        /// Highlights the matching toolbar button while the mouse is over the tip text. Alpha 0x30
        /// is 48 of 255, so the gray is mostly transparent.
        /// </summary>
        private void txtRookie2_MouseEnter(object sender, MouseEventArgs e)
        {
            var color = Colors.Gray;
            color.A = 0x30;

            hl_btnSelectModel.Background = new SolidColorBrush(color);
        }

        /// <summary>
        /// Leaving the tip text clears the highlight.
        /// </summary>
        private void txtRookie2_MouseLeave(object sender, MouseEventArgs e)
        {
            hl_btnSelectModel.Background = new SolidColorBrush(Colors.Transparent);
        }

        /// <summary>
        /// Same highlight as the second tip, for the schedule-type button.
        /// </summary>
        private void txtRookie3_MouseEnter(object sender, MouseEventArgs e)
        {
            var color = Colors.Gray;
            color.A = 0x30;

            hl_btnProgramSchedule.Background = new SolidColorBrush(color);
        }

        private void txtRookie3_MouseLeave(object sender, MouseEventArgs e)
        {
            hl_btnProgramSchedule.Background = new SolidColorBrush(Colors.Transparent);
        }

        /// <summary>
        /// Same highlight, for the export button.
        /// </summary>
        private void txtRookie4_MouseEnter(object sender, MouseEventArgs e)
        {
            var color = Colors.Gray;
            color.A = 0x30;

            hl_btnExport.Background = new SolidColorBrush(color);
        }

        private void txtRookie4_MouseLeave(object sender, MouseEventArgs e)
        {
            hl_btnExport.Background = new SolidColorBrush(Colors.Transparent);
        }
    }
}

#pragma warning restore 1591
