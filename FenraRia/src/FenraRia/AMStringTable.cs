/*
 * Shared English message texts and fixed tokens used across the application, kept as compile-time
 * constants so they can be compared, concatenated and placed in switch cases. Besides user-facing
 * prompts and errors, it holds tokens that code checks for exact equality. The main one is
 * DEFAULT_DURATION, which MediaItem treats as a sentinel rather than a number. Several messages
 * start or end with line breaks or spaces because they are built to be joined with other text.
 * Changing a token value changes which stored values match it. Changing a message only changes
 * what the user reads.
 */
namespace FenraRia
{
    internal class AMStringTable
    {
        /// <summary>
        /// MediaItem compares its duration string against this exact value. For image, slide, text
        /// and file-widget items, InitParameters swaps it for a number of seconds. Video and audio
        /// items keep it, and their description then shows the full-duration text. Any stored
        /// duration spelled differently, such as "default", is not recognised.
        /// </summary>
        public const string DEFAULT_DURATION = "Default";
        public const string STRING_SECOND = "sec";
        /// <summary>
        /// Three-letter upper-case codes, one per day from Sunday to Saturday, kept apart from any
        /// localised day names.
        /// </summary>
        public const string WEEKDAY_INTERNAL_SUN = "SUN";
        public const string WEEKDAY_INTERNAL_MON = "MON";
        public const string WEEKDAY_INTERNAL_TUE = "TUE";
        public const string WEEKDAY_INTERNAL_WED = "WED";
        public const string WEEKDAY_INTERNAL_THU = "THU";
        public const string WEEKDAY_INTERNAL_FRI = "FRI";
        public const string WEEKDAY_INTERNAL_SAT = "SAT";

        /// <summary>
        /// Lower-case tokens naming the two kinds of schedule. As constants they can be compared
        /// exactly or used as switch labels.
        /// </summary>
        public const string SCHEDULE_TYPE_LOOPING = "looping";
        public const string SCHEDULE_TYPE_TIMESLOT = "timeslot";

        public const string STRING_INTERNAL_VIDEO_OFF = "Video off";

        /// <summary>
        /// The leading space in EXCEPTION_INIT_ERROR, two lines below, lets it follow a name
        /// directly when the strings are concatenated.
        /// </summary>
        public const string STRING_APP_START_MUTEX_ERROR = "Mutex Error!!";
        public const string EXCEPTION_INIT_ERROR = " cannot start!";

        public const string MSG_FILE_COPY_COMPLETE = "Files copied.";
        public const string FILE_COPIED_FROM = "Copied from";
        public const string FILE_DELTED = "File deleted";
        public const string FILE_DELTED_FAILED = "File delete failed";
        public const string FOLDER_DELTED = "Folder deleted";
        public const string FOLDER_DELTED_FAILED = "Folder delete failed";
        public const string FILE_DELTE_DONE = "File deletion complete. ";
        public const string STRING_COPY_FAIL = "Copy failed";
        public const string EXCEPTION_FILE_NOT_EXIST = "Files not found.";

        public const string AM_REPORT_INFO = "Please see problem details at";
        public const string EXPORT_CONFIRM_EMPTYPLAYLIST_HINT = "Please add files to the playlist before exporting.";
        public const string STRING_REMOVE_SELECT_FILES = "Remove selected files";
        public const string STRING_POWERPOINT_TRANSLATE_FAILED = "Failed to render PowerPoint slide content.";

        /// <summary>
        /// The upper limit of 86400 seconds is 24 × 60 × 60, one full day.
        /// </summary>
        public const string STRING_CONSTRAIN_OF_PLAYBACK_DURATION = "The playback duration should be between 3 and 86400 seconds.";

        public const string STRING_ALREADY_STARTUP = "has been startup.";

        public const string STRING_CONTENT_NOT_AVAILABLE = "The media content is not compatible with the selected model\n";

        /// <summary>
        /// These start with "\n" so that, appended after another message, they begin on a new line.
        /// </summary>
        public const string STRING_CHANGE_MODEL = "\n" + "Switching models will clear current schedule!";
        public const string STRING_CONTINUE_CHANGE_MODEL = "\n" + "Switch to another model?\n(click Cancel if you wish to go back and save schedule)";

        public const string STRING_FIRMWARE_USB_UPGRADE = "Prepare USB drive";
        public const string STRING_FIRMWARE_CF_UPGRADE = "Prepare CF card";

        public const string STRING_SELECT_MODEL_BEFORE_EXPORT = "Please select a model before exporting schedule.";

        /// <summary>
        /// The two parts are meant to wrap a list of file names. Part 1 ends with a line break so
        /// the list starts on its own line, and part 2 starts with one so it follows the list.
        /// </summary>
        public const string STRING_MSG_UNSUPPORTED_MEDIA1 = "\n" + "The following media files are not supported:" + "\n";

        public const string STRING_MSG_UNSUPPORTED_MEDIA2 = "\n" + "File(s) will not be added to schedule.";

        public const string STRING_MSG_RM_DEVICE_FROM_LIST = "The following player(s) will be removed from list";

        public const string CHANGE_LAYOUT_CONFIRM = "Changing layout will clear current schedule. " + "\n" + "Proceed?";

        /// <summary>
        /// The "\r\n " pair breaks the line Windows-style and indents the second sentence by one
        /// space. Because the parts are constants, the + is resolved at compile time.
        /// </summary>
        public const string FILE_NOT_ADDABLE = "You have previously added a file of the same name from a different source.\r\n " +
                                                  "If this is a different content, please rename the new file and add again.";

        public const string TEMPLATE_CHANGE_INFO = "Replace current schedule?";

        public const string FILES_IN_TOTAL = "file(s) in total";

        public const string CONTINUE_UPGRADE = "Continue to update?";

        public const string XMP_XDS_TOO_OLD_ERASE_WARNING = "All players with firmware version earlier than 1.4.7, its contents will be erased after firmware update and playback may not resume. " +
                                                            "Please resend schedule if player stay at black screen after update.";

        public const string MSG_UNSUPPORTED_LAYOUT = "Current layout is not recognized, going to load default layout from template.";

        public const string MSG_MULTI_ZONE_UNSUPPORTED = "Multi-region layout of one or many timeslots is not compatible with selected model. ";
        public const string MSG_DEVICE_ERROR_CONFIRM = "Press OK for further proceed";
        public const string MSG_CONFIRM_CONTINUE_EXPORT = "Press OK to proceed ignore missing files, press cancel to abort export.";
        public const string MSG_NOT_ENOUGH_SPACE = "There is not enough space on selected drive, please remove some files and retry.";
        /// <summary>
        /// The leading space lets this follow a name or path directly when concatenated.
        /// </summary>
        public const string MSG_UPGRADE_FILE_ERROR = " Doesn't contain all files for update. plaese select a proper firmware package and try again.";
        public const string MSG_DELETION_FAILED = "Deletion failed. Please terminate related program and try again.";
        public const string MSG_DEVICE_ERROR = "At least one of the players you selected is not accessible:";

        public const string MSG_CONFIG_ERROR_CONFIRM = "Settings you are about to make will not apply to the player(s) listed above.";

        public const string EXCEPTION_RESERVED_FILENAME = "The word \"Playlist\" is reserved to keep player's playback working properly. Please modify file name of following files and add again:";

        public const string PROMPT_LAYOUTCAT_NOT_FOUND = "there is no available layout category in selected model.";

        public const string PROMPT_LAYOUTSIZE_NOT_FOUND = "Project aspect ratio cannot be determined. To proceed, please confirm project aspect ratio in the drop down list.";
    }
}
