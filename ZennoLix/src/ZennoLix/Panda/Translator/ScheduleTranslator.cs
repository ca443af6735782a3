/*
 * Turns a Schedule's time slots, layouts and zones into files for a player: either one SMIL
 * document, or up to four text playlists (one per zone position) made of timed headers, commands,
 * file actions and jumps. initilize_translator must run first. It takes the schedule's time slots
 * and builds one play time per slot, with per-weekday intervals trimmed wherever a later slot
 * overlaps an earlier one. GenerateSMIL and GeneratePlaylist then both walk only the non-empty
 * intervals. GenerateSMIL writes its file directly, while GeneratePlaylist fills in-memory buffers
 * that ExportPlaylist later saves by index. The ExportSMIL overload with settings parks its
 * settings, widget profile and device file map in fields for a single GenerateSMIL run, where
 * media_src and add_widget read them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZennoLix.Panda.Task;
using System.Xml;
using System.Globalization;
using ZennoLix.Device;

namespace ZennoLix.Panda.Translator
{
    /// <summary>
    /// Each instance serves one schedule. The playlist buffers and play times it keeps are rebuilt
    /// by initilize_translator, so that call has to come before GenerateSMIL or GeneratePlaylist,
    /// and again after the schedule's time slots change.
    /// </summary>
    public class ScheduleTranslator
    {
        /// <summary>
        /// Offset added to a playlist id to get the id of the playlist that marks the end of a slot
        /// on the NMP model: 255 / 2 = 127 in integer division, so zone entry 2 ends under id 129.
        /// </summary>
        private const int c_NMP_MaxPLId = 255;
        /// <summary>
        /// For every model other than NMP, the end-of-slot offset is 1023 / 3 = 341 in integer
        /// division. The same 341 also appears as a literal when GeneratePlaylist moves the
        /// repeated body of a playlist past its setup commands.
        /// </summary>
        private const int c_HMP_MaxPLId = 1023;

        /// <summary>
        /// The source of time slots, layouts and metas. Every generator reads it and none writes
        /// it.
        /// </summary>
        private Schedule m_oSchedule;
        /// <summary>
        /// Text playlists under construction, indexed by zone position: buffer 0 collects zone 0 of
        /// every time slot, buffer 1 collects zone 1, and so on. Only GeneratePlaylist writes here,
        /// and ExportPlaylist reads by the same index.
        /// </summary>
        private List<T_PlayListContent> m_aPlaylistbuffer;
        /// <summary>
        /// After initilize_translator this is the schedule's own time slot list. Position i in it
        /// matches m_iTimeSlotId i in m_aPlayTimes.
        /// </summary>
        private List<TimeSlot> m_aTimeSlots;
        /// <summary>
        /// Exactly one entry per time slot, added in slot order by compute_playtimes, so
        /// m_aPlayTimes[i] belongs to m_aTimeSlots[i]. The intervals in it may later be trimmed,
        /// split or emptied by slots that come after.
        /// </summary>
        private List<T_PlayTime> m_aPlayTimes;
        /// <summary>
        /// Day names for cyclic-mode headers, indexed like TimeSlot.GetDays: 0 is Sunday and 6 is
        /// Saturday.
        /// </summary>
        private String[] m_aWeekDays;

        /// <summary>
        /// Given by the ExportSMIL overload with settings for the time it runs, null otherwise.
        /// </summary>
        private ScheduleTranslatorSettings m_oSettings;
        /// <summary>
        /// Set only while the settings overload of ExportSMIL is running. When it is null,
        /// add_widget drops every built-in widget.
        /// </summary>
        private Configuration.WidgetProfile m_oWidgetProfile;
        /// <summary>
        /// Maps a content's FilePath to its file on the player. Set only during the settings
        /// overload of ExportSMIL; when it is null, media_src falls back to "media/" plus the file
        /// name.
        /// </summary>
        private Dictionary<string, DeviceFile> m_oDeviceFileMap;

        /// <summary>
        /// Only stores the schedule and allocates empty collections. Nothing in the schedule is
        /// read until initilize_translator runs.
        /// </summary>
        public ScheduleTranslator(Schedule oSchedule)
        {
            m_oSchedule = oSchedule;
            m_aPlaylistbuffer = new List<T_PlayListContent>();
            m_aTimeSlots = new List<TimeSlot>();
            m_aPlayTimes = new List<T_PlayTime>();
            m_aWeekDays = new String[7];
            m_aWeekDays[0] = "SUN";
            m_aWeekDays[1] = "MON";
            m_aWeekDays[2] = "TUE";
            m_aWeekDays[3] = "WED";
            m_aWeekDays[4] = "THU";
            m_aWeekDays[5] = "FRI";
            m_aWeekDays[6] = "SAT";
        }

        /// <summary>
        /// create the playlists, return the index of the last added playlist
        /// </summary>
        /// <returns>the index of the last added playlist</returns>
        private int create_playlist()
        {
            // Always adds exactly four buffers, one for each zone position that GeneratePlaylist
            // handles. On a fresh buffer this returns 3. A second call without
            // initilize_translator in between would add indexes 4 to 7, while GeneratePlaylist
            // still writes only to 0 to 3.
            m_aPlaylistbuffer.Add(new T_PlayListContent());            
            m_aPlaylistbuffer.Add(new T_PlayListContent());
            m_aPlaylistbuffer.Add(new T_PlayListContent());
            m_aPlaylistbuffer.Add(new T_PlayListContent());

            return m_aPlaylistbuffer.Count - 1;
        }

        /// <summary>
        /// generate playlist timespec format
        /// </summary>
        /// <param name="sDate">date yyyyMMdd</param>
        /// <param name="sWeekDay">week day sat, sun...</param>
        /// <param name="sTime">play time HH:mm:ss</param>
        /// <returns></returns>
        private string generate_timespec(string sDate, string sWeekDay, string sTime)
        {
            string sTimeSpec;
            sTimeSpec = sDate + "-" + sWeekDay + "-" + sTime;
            return sTimeSpec;
        }

        /// <summary>
        /// generate action spec
        /// </summary>
        /// <param name="aActions">action list</param>
        /// <param name="aParams">param list</param>
        /// <returns></returns>
        private string generate_actionspec(string[] aActions, string[] aParams)
        {
            string sActionSpec = string.Empty;
            // Pairs each action with the parameter at the same index, so aParams must be at least
            // as long as aActions. For example ["R","L","E"] with ["0","10","Stretch"] gives
            // "R(0),L(10),E(Stretch)". An empty array gives an empty string.
            for (int i = 0; i < aActions.Length; i++)
            {
                sActionSpec += aActions[i] + "(" + aParams[i] + ")";
                if (i != aActions.Length - 1)
                {
                    sActionSpec += ",";
                }
            }

            return sActionSpec;
        }

        private string generate_eventparam()
        {
            return "";
        }

        /// <summary>
        /// insert a playlist header
        /// </summary>
        /// <param name="iIndex">index of playlist</param>
        /// <param name="sPLID">playlist id</param>
        /// <param name="sParam">header parameter</param>
        /// <returns>success or not</returns>
        private bool insert_header(int iIndex, string sPLID, string sParam)
        {
            // Every insert_ method follows the same pattern. It appends one line to buffer iIndex
            // only when that buffer exists and is not in editing mode, and returns false
            // otherwise. An index outside the buffer list throws instead of returning false.
            // GeneratePlaylist ignores these results.
            if (m_aPlaylistbuffer[iIndex] != null)
            {
                if (!m_aPlaylistbuffer[iIndex].IsEditing())
                {
                    m_aPlaylistbuffer[iIndex].add_line("[PL" + sPLID + ((sParam.Trim() == "") ? "" : ":") + sParam + "]");
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// insert playlist control command
        /// </summary>
        /// <param name="iIndex">index of playlist</param>
        /// <param name="sCommand">command string</param>
        /// <returns></returns>
        private bool insert_command(int iIndex, string sCommand, string sParam)
        {
            if (m_aPlaylistbuffer[iIndex] != null)
            {
                if (!m_aPlaylistbuffer[iIndex].IsEditing())
                {
                    // Written as "<<command>>", then two spaces, then the parameter. The parameter
                    // is appended even when it is empty, which leaves trailing spaces.
                    m_aPlaylistbuffer[iIndex].add_line("<<" + sCommand + ">>  " + sParam);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// insert event
        /// </summary>
        /// <param name="iIndex"></param>
        /// <param name="sEvent"></param>
        /// <param name="sParams"></param>
        /// <returns></returns>
        private bool insert_event(int iIndex, string sEvent, string sParams)
        {
            if (m_aPlaylistbuffer[iIndex] != null)
            {
                if (!m_aPlaylistbuffer[iIndex].IsEditing())
                {
                    // Gives "@(event:params )", with a space always placed before the closing
                    // parenthesis.
                    m_aPlaylistbuffer[iIndex].add_line("@(" + sEvent + ":" + sParams + " )");
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// insert playlist launch action of specific actionfile
        /// </summary>
        /// <param name="iIndex">index of playlist</param>
        /// <param name="sUrl">url of the media</param>
        /// <param name="sSpecs">parameters</param>
        /// <returns>success or not</returns>
        private bool insert_actionfile(int iIndex, string sUrl, string sSpecs)
        {
            if (m_aPlaylistbuffer[iIndex] != null)
            {
                if (!m_aPlaylistbuffer[iIndex].IsEditing())
                {
                    string ext;
                    // The comma separates the file from its specs only when specs are present. So
                    // "clip.mp4" with "R(0),L(10)" gives "<clip.mp4>,R(0),L(10)", and with no
                    // specs the line is just "<clip.mp4>".
                    if(sSpecs.Trim() != "")
                    {
                        ext = ",";
                    }else
                    {
                        ext = "";
                    }

                    m_aPlaylistbuffer[iIndex].add_line("<" + sUrl + ">" + ext + sSpecs);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// insert playlist launch action of internal command
        /// </summary>
        /// <param name="iIndex">index of playlist</param>
        /// <param name="sCommand">launched command</param>
        /// <param name="sSpecs">parameters</param>
        /// <returns>success or not</returns>
        private bool insert_action_internel_command(int iIndex, string sCommand, string sSpecs)
        {
            if (m_aPlaylistbuffer[iIndex] != null)
            {
                if (!m_aPlaylistbuffer[iIndex].IsEditing())
                {                                        
                    string ext;
                    if (sSpecs.Trim() != "")
                    {
                        ext = ",";
                    }
                    else
                    {
                        ext = string.Empty;
                    }

                    // Produces lines such as "<<VIDEO:ON>>" or "<<REGION:0:0,0,640,360>>".
                    // GeneratePlaylist passes empty specs for these, so no comma follows.
                    m_aPlaylistbuffer[iIndex].add_line("<<" + sCommand + ">>" + ext + sSpecs);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// insert playlist launch action of external command
        /// </summary>
        /// <param name="iIndex">index of playlist</param>
        /// <param name="sCommand">launched command</param>
        /// <param name="sSpecs">parameters</param>
        /// <returns>success or not</returns>
        private bool insert_action_external_command(int iIndex, string sCommand, string sSpecs)
        {
            if (m_aPlaylistbuffer[iIndex] != null)
            {
                if (!m_aPlaylistbuffer[iIndex].IsEditing())
                {
                    string ext;
                    if (sSpecs.Trim() != "")
                    {
                        ext = ",";
                    }
                    else
                    {
                        ext = "";
                    }

                    // Differs from the internal form only by the colon after the opening brackets,
                    // for example "<<:cmd>>,specs".
                    m_aPlaylistbuffer[iIndex].add_line("<<:" + sCommand + ">>" + ext + sSpecs);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// insert playlist jump action
        /// </summary>
        /// <param name="iIndex"></param>
        /// <param name="sPLID"></param>
        /// <returns></returns>
        private bool insert_actionjump(int iIndex, string sPLID)
        {
            if (m_aPlaylistbuffer[iIndex] != null)
            {
                if (!m_aPlaylistbuffer[iIndex].IsEditing())
                {
                    // A jump line such as "^[PL343]" that sends playback back to the playlist
                    // header with that id. GeneratePlaylist uses it to close each loop.
                    m_aPlaylistbuffer[iIndex].add_line("^[PL" + sPLID + "]");
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// insert playlist comments
        /// </summary>
        /// <param name="iIndex"></param>
        /// <param name="sComments"></param>
        /// <returns></returns>
        private bool insert_comment(int iIndex, string sComments)
        {
            if (m_aPlaylistbuffer[iIndex] != null)
            {
                if (!m_aPlaylistbuffer[iIndex].IsEditing())
                {
                    // Puts "#" in front of the text.
                    m_aPlaylistbuffer[iIndex].add_line("#" + sComments);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        ///  calculate play timeslots without overlapping
        /// </summary>
        private void compute_playtimes()
        {
            // Processes slots in list order. Each new slot keeps its full interval on every
            // enabled day, and the intervals already stored for earlier slots are cut back
            // wherever they overlap it, so a later slot always wins. Example: slot 0 runs Monday
            // 08:00-18:00 and slot 1 runs Monday 12:00-14:00. Slot 0 ends up with [08:00,12:00)
            // plus an added [14:00,18:00), and slot 1 keeps [12:00,14:00).
            for (int i = 0; i < m_aTimeSlots.Count; i++)
            {
                bool[] aDays = m_aTimeSlots[i].GetDays();
                TimeSpan StartTime = m_aTimeSlots[i].StartTime;
                TimeSpan EndTime = m_aTimeSlots[i].EndTime;
                T_PlayTime oPlayTime = new T_PlayTime();
                // Links this play time back to position i in m_aTimeSlots. Both get_playtimes and
                // the generators rely on that link.
                oPlayTime.m_iTimeSlotId = i;
                for (int j = 0; j < 7; j++)
                {
                    if (aDays[j])
                    {
                        oPlayTime.m_bWeekDays[j] = true;
                        // TotalHours is cast to int, so an end of one whole day becomes hour 24
                        // rather than 0. The generators look for hour 24 later and clamp it.
                        oPlayTime.m_aStartTimes[j].Add(new T_Time((int)StartTime.TotalHours, StartTime.Minutes, StartTime.Seconds));
                        oPlayTime.m_aEndTimes[j].Add(new T_Time((int)EndTime.TotalHours, EndTime.Minutes, EndTime.Seconds));
                    }
                    else
                    {
                        oPlayTime.m_bWeekDays[j] = false;
                    }
                }

                // At this point the new play time holds one interval per enabled day, at index
                // [0]. Each stored interval y of an earlier play time on a shared day is compared
                // against it. The count is read again on every pass, so pieces added by a split
                // are checked too; they start at the new end and so never overlap again.
                for (int p = 0; p < m_aPlayTimes.Count; p++)
                {
                    for (int w = 0; w < 7; w++)
                    {
                        if (m_aPlayTimes[p].m_bWeekDays[w] && oPlayTime.m_bWeekDays[w])
                        {
                            for (int y = 0; y < m_aPlayTimes[p].m_aStartTimes[w].Count; y++)
                            {
                                // Covers a new interval that starts before the stored one. If it
                                // reaches past the stored start, the stored start moves to the new
                                // end. If the new interval covers the stored one entirely, the
                                // start is set to the stored end, which leaves an empty interval
                                // that later code skips.
                                if (oPlayTime.m_aStartTimes[w][0] < m_aPlayTimes[p].m_aStartTimes[w][y])
                                {
                                    if (oPlayTime.m_aEndTimes[w][0] > m_aPlayTimes[p].m_aStartTimes[w][y])
                                    {
                                        if (oPlayTime.m_aEndTimes[w][0] < m_aPlayTimes[p].m_aEndTimes[w][y])
                                        {
                                            m_aPlayTimes[p].m_aStartTimes[w][y] = oPlayTime.m_aEndTimes[w][0];
                                        }
                                        else
                                        {
                                            m_aPlayTimes[p].m_aStartTimes[w][y] = m_aPlayTimes[p].m_aEndTimes[w][y];
                                        }
                                    }
                                }
                                else if (oPlayTime.m_aStartTimes[w][0] == m_aPlayTimes[p].m_aStartTimes[w][y])
                                {
                                    // Covers two intervals with the same start. The stored
                                    // interval keeps only the part after the new end, or becomes
                                    // empty (start equal to end) when the new one lasts as long or
                                    // longer.
                                    if (oPlayTime.m_aEndTimes[w][0] < m_aPlayTimes[p].m_aEndTimes[w][y])
                                    {
                                        m_aPlayTimes[p].m_aStartTimes[w][y] = oPlayTime.m_aEndTimes[w][0];
                                    }
                                    else
                                    {
                                        m_aPlayTimes[p].m_aStartTimes[w][y] = m_aPlayTimes[p].m_aEndTimes[w][y];
                                    }
                                }
                                else if (oPlayTime.m_aStartTimes[w][0] > m_aPlayTimes[p].m_aStartTimes[w][y])
                                {
                                    // Covers a new interval that starts inside the stored one. If
                                    // the new interval also ends inside it, the stored interval is
                                    // split in two. The tail is appended as a fresh copy, then the
                                    // head is cut at the new start. Example: stored 08:00-18:00
                                    // and new 12:00-14:00 give 08:00-12:00 plus an appended
                                    // 14:00-18:00.
                                    if (oPlayTime.m_aStartTimes[w][0] < m_aPlayTimes[p].m_aEndTimes[w][y])
                                    {
                                        if (oPlayTime.m_aEndTimes[w][0] < m_aPlayTimes[p].m_aEndTimes[w][y])
                                        {
                                            // Fresh T_Time objects are used here so that the
                                            // appended piece shares no instance with the new play
                                            // time or with the end that is about to be
                                            // overwritten.
                                            m_aPlayTimes[p].m_aStartTimes[w].Add(new T_Time(oPlayTime.m_aEndTimes[w][0].m_iHours, oPlayTime.m_aEndTimes[w][0].m_iMins, oPlayTime.m_aEndTimes[w][0].m_iSecs));
                                            m_aPlayTimes[p].m_aEndTimes[w].Add(new T_Time(m_aPlayTimes[p].m_aEndTimes[w][y].m_iHours, m_aPlayTimes[p].m_aEndTimes[w][y].m_iMins, m_aPlayTimes[p].m_aEndTimes[w][y].m_iSecs));
                                            m_aPlayTimes[p].m_aEndTimes[w][y] = oPlayTime.m_aStartTimes[w][0];
                                        }
                                        else
                                        {
                                            m_aPlayTimes[p].m_aEndTimes[w][y] = oPlayTime.m_aStartTimes[w][0];
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Added only after the comparison against every earlier play time. A slot's
                // intervals are therefore never compared with themselves, and index i stays equal
                // to m_iTimeSlotId.
                m_aPlayTimes.Add(oPlayTime);
            }
        }

        /// <summary>
        /// initialize the translator
        /// </summary>
        public void initilize_translator()
        {
            // Clears the results of any earlier run, so repeated calls do not stack up playlist
            // buffers or play times.
            m_aPlaylistbuffer.Clear();
            m_aTimeSlots.Clear();
            m_aPlayTimes.Clear();

            // Takes the schedule's time slot list as the source, then derives the play times from
            // it. Every generator depends on both being ready.
            m_aTimeSlots = m_oSchedule.TimeslotPool.TimeslotList;
            compute_playtimes();
        }

        /// <summary>
        /// get all play times
        /// </summary>
        /// <param name="iSlotID"></param>
        /// <param name="oTimeList"></param>
        private void get_playtimes(int iSlotID, ref List<int> oTimeList)
        {
            // Collects the indexes into m_aPlayTimes that belong to slot iSlotID. Since
            // compute_playtimes adds one per slot, this yields a single index for a slot in the
            // list and none for a slot -1 from IndexOf.
            for (int i = 0; i < m_aPlayTimes.Count; i++)
            {
                if (m_aPlayTimes[i].m_iTimeSlotId == iSlotID)
                {
                    oTimeList.Add(i);
                }
            }
        }

        private bool check_continous_start_end(int iZoneId, int iWeekday, int iHour, int iMin, int iSec)
        {
            // Reports whether some non-empty interval on the given weekday starts at exactly the
            // given time and belongs to a slot that has a zone at position iZoneId.
            // GeneratePlaylist uses it to skip the end-of-slot header when another slot with this
            // zone starts right as this one ends.
            foreach (T_PlayTime oPlayTime in m_aPlayTimes)
            {
                for (int i = 0; i < oPlayTime.m_aStartTimes[iWeekday].Count; i++)
                {
                    if ((oPlayTime.m_bWeekDays[iWeekday])
                        && (iHour == oPlayTime.m_aStartTimes[iWeekday][i].m_iHours)
                        && (iMin == oPlayTime.m_aStartTimes[iWeekday][i].m_iMins)
                        && (iSec == oPlayTime.m_aStartTimes[iWeekday][i].m_iSecs)
                        && oPlayTime.m_aStartTimes[iWeekday][i] != oPlayTime.m_aEndTimes[iWeekday][i]
                        && iZoneId < m_aTimeSlots[oPlayTime.m_iTimeSlotId].ChildsCopy.Count
                        )
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool GenerateSMIL(String XmlFileName)
        {
            // These defaults stay in place whenever the first layout is neither exactly 4:3 nor
            // 16:9. A 1280x1024 layout, for example, is still mapped onto a 1280x720 display.
            int W = 1280;
            int H = 720;

            String begin = "";
            String sWeekday = "1";
            String dur = "0s";
            XmlElement body_Element = null;
            XmlElement par_Element = null;
            XmlElement seq_Element = null;
            XmlElement head_Element = null;
            XmlElement layout_Element = null;

            XmlElement region_Element = null;
            XmlElement priorityClass = null;
            // Without settings from the ExportSMIL overload, a default ScheduleTranslatorSettings
            // is used, so every check below sees a non-null object.
            ScheduleTranslatorSettings oSettings = m_oSettings != null ? m_oSettings : new ScheduleTranslatorSettings();

            // The pixel size is picked from the first layout only, and at least one layout must
            // exist. The ratios are compared as exact doubles: 800x600 gives 1024x768, and
            // 1920x1080 gives 1280x720.
            if ((double)m_oSchedule.LayoutPool.Layouts[0].Size.Width /
                m_oSchedule.LayoutPool.Layouts[0].Size.Height == 1024.0 / 768.0)
            {
                W = 1024;
                H = 768;
            }
            else if ((double)m_oSchedule.LayoutPool.Layouts[0].Size.Width /
                m_oSchedule.LayoutPool.Layouts[0].Size.Height == 16.0 / 9.0)
            {
                W = 1280;
                H = 720;
            }

            T_SMILUtil m_SMILUtil = new T_SMILUtil();

            // Creates the empty SMIL document. The head and body are then fetched by tag name, so
            // this call has to come before them.
            m_SMILUtil.InitialSMILDoc();
            //Add Head Section
            head_Element = (XmlElement)m_SMILUtil.GetTagByName("head")[0];
            if (!string.IsNullOrEmpty(oSettings.ApplicationMetadata))
            {
                m_SMILUtil.AddMeta(ref head_Element, "application", oSettings.ApplicationMetadata);
            }
            //Add Layout
            layout_Element = (XmlElement)m_SMILUtil.AddLayout(ref head_Element);
            // Every region below is sized relative to this W x H root.
            m_SMILUtil.AddRootLayout(ref layout_Element, "display:0", "", W.ToString(), H.ToString());

            foreach (Layout oLayout in m_oSchedule.LayoutPool.Layouts)
            {
                foreach (Region oRegion in oLayout.Regions)
                {
                    // Each region's ratios become pixel values: the Y and height ratios are scaled
                    // by H and the X and width ratios by W. For example an XRatio of 0.5 at W 1280
                    // gives 640. Invariant culture keeps "." as the decimal mark. The region's
                    // UUID is its id, and each zone's media later refers to it.
                    region_Element = (XmlElement)m_SMILUtil.AddRegion(
                        ref layout_Element,
                        oRegion.UUID.ToString(),
                        "",
                        "",
                        "",
                        (H * oRegion.YRatio).ToString(CultureInfo.InvariantCulture),
                        (W * oRegion.XRatio).ToString(CultureInfo.InvariantCulture),
                        "",
                        "",
                        (W * oRegion.WidthRatio).ToString(CultureInfo.InvariantCulture),
                        (H * oRegion.HeightRatio).ToString(CultureInfo.InvariantCulture),
                        oRegion.ZIndex.ToString(),
                        "fill");

                    m_SMILUtil.SetAttr(ref region_Element, "mediaAlign", "center");

                }
            }

            //Add Body
            body_Element = (XmlElement)m_SMILUtil.GetTagByName("body")[0];

            //Add Main par..
            par_Element = (XmlElement)m_SMILUtil.AddTimeContainer(ref body_Element, T_TimeContainerType.T_EXCL);
            // One excl container of indefinite length holds every scheduled slot interval. Each
            // interval is a seq with its own weekly begin, inside a single priorityClass given
            // "stop".
            m_SMILUtil.SetAttr(ref par_Element, "dur", "indefinite");
            priorityClass = (XmlElement)m_SMILUtil.AddPriorityClass(ref par_Element, "stop", "", "");
            //Generate Playlist           
            foreach (T_PlayTime oT_PlayTime in m_aPlayTimes)
            {
                // Index i is the weekday, with 0 for Sunday.
                for (int i = 0; i < oT_PlayTime.m_bWeekDays.Length; i++)
                {
                    if (oT_PlayTime.m_bWeekDays[i])
                    {
                        TimeSlot oTP = m_aTimeSlots[oT_PlayTime.m_iTimeSlotId];
                        List<T_Time> StartTimes = oT_PlayTime.m_aStartTimes[i];
                        List<T_Time> EndTimes = oT_PlayTime.m_aEndTimes[i];
                        for (int j = 0; j < StartTimes.Count; j++)
                        {
                            // Skips intervals that compute_playtimes emptied or reversed. Only
                            // intervals with start earlier than end produce SMIL.
                            if (!(StartTimes[j] >= EndTimes[j]))
                            {
                                // Taken before the clamp below, so a slot ending at 24:00:00 lasts
                                // to the end of the day.
                                dur = (EndTimes[j] - StartTimes[j]).ToString() + "s";
                                // This clamp writes into the T_Time stored in m_aPlayTimes.
                                // Anything that reads that end afterwards sees 23:59:59 instead of
                                // 24:00:00.
                                if (EndTimes[j].m_iHours >= 24)
                                {
                                    EndTimes[j].m_iHours = 23;
                                    EndTimes[j].m_iMins = 59;
                                    EndTimes[j].m_iSecs = 59;
                                }
                                // Maps the index onto ISO weekday numbers, where Monday is 1 and
                                // Sunday is 7. So index 0 (Sunday) becomes "7", and indexes 1 to 6
                                // keep their value.
                                sWeekday = i == 0?"7":i.ToString();
                                // Builds a wallclock begin that repeats weekly (P1W). For example,
                                // Sunday 08:30:00 ends in "+w7T08:30:00/P1W)". Hours, minutes and
                                // seconds are padded to two digits.
                                begin = "wallclock(R/2009-01-31+" + "w" + sWeekday + "T"
                                                                                 + string.Format("{0:00}", StartTimes[j].m_iHours) + ":"
                                                                                 + string.Format("{0:00}", StartTimes[j].m_iMins) + ":"
                                                                                 + string.Format("{0:00}", StartTimes[j].m_iSecs) + "/" + "P1W"
                                                                                 + ")";

                                // Each interval gets its own seq with the begin and dur above, and
                                // a par inside it. Every zone of the slot then runs side by side
                                // within that par.
                                seq_Element = (XmlElement)m_SMILUtil.AddTimeContainer(ref priorityClass, T_TimeContainerType.T_SEQ);
                                m_SMILUtil.SetAttr(ref seq_Element, "begin", begin);
                                m_SMILUtil.SetAttr(ref seq_Element, "dur", dur);
                                par_Element = (XmlElement)m_SMILUtil.AddTimeContainer(ref seq_Element, T_TimeContainerType.T_PAR);

                                // With PlayerRestartRegular the video zone plays once and the par
                                // repeats, ending with it, so all zones start over together.
                                TimeslotChild oVideoZone = oSettings.PlayerRestartRegular ? video_zone(oTP) : null;
                                if (oVideoZone != null)
                                {
                                    // Ends the par together with the video zone's seq, and repeats
                                    // the par for as long as the outer seq allows.
                                    m_SMILUtil.SetAttr(ref par_Element, "endsync", "first");
                                    m_SMILUtil.SetAttr(ref par_Element, "repeatCount", "indefinite");
                                }

                                // Zones are read from ChildsCopy in its order. Each zone's items
                                // are placed on that zone's region by its UUID.
                                foreach (TimeslotChild oZone in oTP.ChildsCopy)
                                {
                                    // Each zone gets its own seq. All of them repeat without end
                                    // except the video zone, which plays once per pass of the par
                                    // when PlayerRestartRegular is set.
                                    seq_Element = (XmlElement)m_SMILUtil.AddTimeContainer(ref par_Element, T_TimeContainerType.T_SEQ);
                                    if (oZone != oVideoZone)
                                        m_SMILUtil.SetAttr(ref seq_Element, "repeatCount", "indefinite");
                                    foreach (Playitem oCol in oZone.Playlist.PlayitemsCopy)
                                    {
                                        // Only internal items, widgets, videos and images produce
                                        // output. Any other item type is left out of the SMIL.
                                        switch (oCol.Type)
                                        {
                                            case PlayitemType.Internal:
                                                // A VideOff internal item becomes a ref to
                                                // "adapi:blankScreen" with no duration. A Widget
                                                // internal item goes through add_widget, and other
                                                // internal kinds add nothing.
                                                if (((Task.InternalPlayitem)oCol).InternalPlayitemType == Task.InternalPlayitemType.VideOff)
                                                {
                                                    m_SMILUtil.AddMediaItem(ref seq_Element, "adapi:blankScreen", string.Empty, oZone.Region.UUID.ToString(), T_MediaType.T_REF);
                                                }
                                                else if (((Task.InternalPlayitem)oCol).InternalPlayitemType == Task.InternalPlayitemType.Widget)
                                                {
                                                    add_widget(m_SMILUtil, ref seq_Element, oCol, oZone.Region.UUID.ToString(), oSettings);
                                                }
                                                break;
                                            case PlayitemType.Widget:
                                                add_widget(m_SMILUtil, ref seq_Element, oCol, oZone.Region.UUID.ToString(), oSettings);
                                                break;
                                            case PlayitemType.Video:
                                                // Duration is written as, for example, "30s" only
                                                // when it is set and below Int32.MaxValue. Otherwise
                                                // it is left empty, so the video runs its natural
                                                // length.
                                                XmlElement x = (XmlElement)m_SMILUtil.AddMediaItem(ref seq_Element,
                                                    media_src(
                                                    ((Task.VideoPlayitem)oCol).Content),
                                                    ((((Task.VideoPlayitem)oCol).Duration != Task.VideoPlayitem.NullDuration)
                                                    && (((Task.VideoPlayitem)oCol).Duration < Int32.MaxValue) ?
                                                    ((Task.VideoPlayitem)oCol).Duration.ToString() + "s" : string.Empty),
                                                    oZone.Region.UUID.ToString(),
                                                    T_MediaType.T_VIDEO);

                                                // Each display mode maps straight onto the SMIL fit
                                                // value. Any other mode leaves fit unset, so the
                                                // region's "fill" applies.
                                                if (((Task.VideoPlayitem)oCol).DisplayMode == Task.DisplayMode.Fill)
                                                {
                                                    m_SMILUtil.SetAttr(ref x, "fit", "fill");
                                                }
                                                else if (((Task.VideoPlayitem)oCol).DisplayMode == Task.DisplayMode.Meet)
                                                {
                                                    m_SMILUtil.SetAttr(ref x, "fit", "meet");
                                                }
                                                else if (((Task.VideoPlayitem)oCol).DisplayMode == Task.DisplayMode.Slice)
                                                {
                                                    m_SMILUtil.SetAttr(ref x, "fit", "slice");
                                                }
                                                add_cache_control(m_SMILUtil, ref x, oSettings);
                                                // Unless DriverV2Qt is set, every video is followed
                                                // in the same seq by an image of 0.01s with an empty
                                                // source.
                                                if (!oSettings.DriverV2Qt)
                                                    m_SMILUtil.AddMediaItem(ref seq_Element, "", "0.01s", oZone.Region.UUID.ToString(), T_MediaType.T_IMAGE);
                                                break;
                                            case PlayitemType.Image:
                                                // A set duration is written as the bare number with
                                                // no "s" suffix. An unset or too-large duration
                                                // becomes "7s".
                                                XmlElement y = (XmlElement)m_SMILUtil.AddMediaItem(ref seq_Element, media_src(((Task.ImagePlayitem)oCol).Content),
                                                    ((((Task.ImagePlayitem)oCol).Duration != Task.ImagePlayitem.NullDuration)
                                                    && (((Task.ImagePlayitem)oCol).Duration < Int32.MaxValue) ?
                                                    ((Task.ImagePlayitem)oCol).Duration.ToString() : 7.ToString() + "s"),
                                                    oZone.Region.UUID.ToString(),
                                                    T_MediaType.T_IMAGE);

                                                if (((Task.ImagePlayitem)oCol).DisplayMode == Task.DisplayMode.Fill)
                                                {
                                                    m_SMILUtil.SetAttr(ref y, "fit", "fill");
                                                }
                                                else if (((Task.ImagePlayitem)oCol).DisplayMode == Task.DisplayMode.Meet)
                                                {
                                                    m_SMILUtil.SetAttr(ref y, "fit", "meet");
                                                }
                                                else if (((Task.ImagePlayitem)oCol).DisplayMode == Task.DisplayMode.Slice)
                                                {
                                                    m_SMILUtil.SetAttr(ref y, "fit", "slice");
                                                }

                                                // A moving image (a text page from TextToImage) is
                                                // drawn at its own size and slides in its region.
                                                Animation oAnimation = ((IAnimation)oCol).Animation;
                                                // Every image item is cast to IAnimation here, so
                                                // each image playitem has to implement it. With no
                                                // animation attribute, nothing beyond fit and cache
                                                // control is added.
                                                if (oAnimation.Attribute != AnimationAttribute.None)
                                                {
                                                    m_SMILUtil.SetAttr(ref y, "fit", "hidden");
                                                    m_SMILUtil.SetAttr(ref y, "mediaAlign", "topLeft");
                                                    // Moves either "left" or "top" from FromPosition to
                                                    // ToPosition. It starts StartTime seconds into the
                                                    // item and lasts Duration seconds, with all values
                                                    // in invariant culture.
                                                    m_SMILUtil.AddAnimate(ref y, oAnimation.Attribute == AnimationAttribute.Left ? "left" : "top",
                                                        oAnimation.FromPosition.ToString(CultureInfo.InvariantCulture),
                                                        oAnimation.ToPosition.ToString(CultureInfo.InvariantCulture),
                                                        oAnimation.StartTime.ToString(CultureInfo.InvariantCulture) + "s",
                                                        oAnimation.Duration.ToString(CultureInfo.InvariantCulture) + "s");
                                                }
                                                add_cache_control(m_SMILUtil, ref y, oSettings);
                                                break;
                                            default:
                                                break;
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }

            //EDN Generate Playlist
            m_SMILUtil.toXML(XmlFileName, T_XmlOutputMethod.T_PRETTYXML);
            // Always reports success. Failures inside document building or saving surface as
            // exceptions instead.
            return true;
        }

        /// <summary>
        /// sModel "NMP" changes the output: short file names, and no REGION, DRAW, R, E or
        /// transition specs. Every other value gets the full form. The results stay in
        /// m_aPlaylistbuffer until ExportPlaylist, and initilize_translator must run first so the
        /// buffers and play times are fresh.
        /// </summary>
        public void GeneratePlaylist(string sModel)
        {

            int W = 1280;
            int H = 720;

            // Same first-layout aspect test as GenerateSMIL. The resulting W and H turn region
            // ratios into the integer pixel values of the REGION and DRAW commands.
            if ((double)m_oSchedule.LayoutPool.Layouts[0].Size.Width /
                m_oSchedule.LayoutPool.Layouts[0].Size.Height == 1024.0 / 768.0)
            {
                W = 1024;
                H = 768;
            }
            else if ((double)m_oSchedule.LayoutPool.Layouts[0].Size.Width /
                m_oSchedule.LayoutPool.Layouts[0].Size.Height == 16.0 / 9.0)
            {
                W = 1280;
                H = 720;
            }

            //create playlist
            create_playlist();
            
            // Four lists, one per zone position. List j gathers zone j of every slot that has one,
            // in slot order.
            List<List<TimeslotChild>> aZoneList = new List<List<TimeslotChild>>();
            aZoneList.Add(new List<TimeslotChild>());
            aZoneList.Add(new List<TimeslotChild>());
            aZoneList.Add(new List<TimeslotChild>());
            aZoneList.Add(new List<TimeslotChild>());
            

            // Zones past the fourth in any slot are dropped. There are only four buffers and four
            // lists.
            for (int i = 0; i < m_aTimeSlots.Count; i++)
            {
                for (int j = 0; j < m_aTimeSlots[i].ChildsCopy.Count; j++)
                {
                    // Stops the zone scan of this slot once index 4 is reached.
                    if (j > 3)
                    {
                        break;
                    }
                    aZoneList[j].Add(m_aTimeSlots[i].ChildsCopy[j]);
                }
            }

            // i is the zone position and also the buffer index. j is the position of the slot
            // among the slots that have zone i.
            for (int i = 0; i < aZoneList.Count; i ++)
            {
                for (int j = 0; j < aZoneList[i].Count; j ++)
                {
                    // The playlist id starts at j. For zone list 0 with three slots, the slots get
                    // ids 0, 1 and 2.
                    int iPLId = j; //PLId

                    List<int> playtimes = new List<int>();
                    // Finds the play time of the slot that owns this zone.
                    get_playtimes(m_aTimeSlots.IndexOf(aZoneList[i][j].Owner), ref playtimes);
                    // Stays true until at least one start header is written. With no non-empty
                    // interval, the zone's items and end headers are not written at all.
                    bool haveplay = true; //have timeslot to play

                    //generate playlist header
                    for (int k = 0; k < playtimes.Count; k++)
                    {
                        // Looping mode reads only the Sunday (index 0) intervals and writes "*" as
                        // the weekday. Every other mode writes one header per enabled weekday
                        // using its day name.
                        if (m_oSchedule.GetMetaValue("_shceduleMode").ToLower().Equals("looping"))
                        {
                            //generate header in looping mode

                            //get repeat value
                            for (int p = 0; p < m_aPlayTimes[playtimes[k]].m_aStartTimes[0].Count; p++)
                            {
                                // Empty intervals left by compute_playtimes are skipped here, just
                                // as in GenerateSMIL.
                                if (m_aPlayTimes[playtimes[k]].m_aStartTimes[0][p] < m_aPlayTimes[playtimes[k]].m_aEndTimes[0][p])
                                {
                                    int iHour = m_aPlayTimes[playtimes[k]].m_aStartTimes[0][p].m_iHours;
                                    int iMin = m_aPlayTimes[playtimes[k]].m_aStartTimes[0][p].m_iMins;
                                    int iSec = m_aPlayTimes[playtimes[k]].m_aStartTimes[0][p].m_iSecs;

                                    // A start at hour 24 becomes 23:59 while its seconds are kept,
                                    // so the time still fits in a single day.
                                    if (iHour == 24)
                                    {
                                        iHour = 23;
                                        iMin = 59;
                                    }

                                    string sDate, sWeekday;
                                    string sTime;
                                    string sTimeSpec;
                                    string sHour;
                                    string sMin;
                                    string sSec;

                                    sDate = "*/*/*";
                                    sWeekday = "*";

                                    sHour = iHour.ToString("00");
                                    sMin = iMin.ToString("00");
                                    sSec = iSec.ToString("00");
                                    sTime = sHour + ":" + sMin + ":" + sSec;

                                    sTimeSpec = generate_timespec(sDate, sWeekday, sTime);

                                    //insert into playlist
                                    insert_header(i, Convert.ToString(iPLId), sTimeSpec);
                                    // Marks that this zone has a start header, so its items are
                                    // written below. Any number of headers with the same id may
                                    // come before those items.
                                    haveplay = false;
                                }
                            }
                        }
                        else
                        {
                            //generate header in cyclic mode
                            //get each week day with play time

                            for (int p = 0; p < 7; p++)
                            {
                                // Cyclic mode writes one start header per enabled weekday and
                                // non-empty interval, all under the same id.
                                if (m_aPlayTimes[playtimes[k]].m_bWeekDays[p])
                                {
                                    for (int ow = 0; ow < m_aPlayTimes[playtimes[k]].m_aStartTimes[p].Count; ow++)
                                    {
                                        if (m_aPlayTimes[playtimes[k]].m_aStartTimes[p][ow] < m_aPlayTimes[playtimes[k]].m_aEndTimes[p][ow])
                                        {
                                            int iHour = m_aPlayTimes[playtimes[k]].m_aStartTimes[p][ow].m_iHours;
                                            int iMin = m_aPlayTimes[playtimes[k]].m_aStartTimes[p][ow].m_iMins;
                                            int iSec = m_aPlayTimes[playtimes[k]].m_aStartTimes[p][ow].m_iSecs;

                                            if (iHour == 24)
                                            {
                                                iHour = 23;
                                                iMin = 59;
                                            }

                                            string sHour, sMin, sSec;
                                            string sTim;
                                            string sTimespec;

                                            sHour = iHour.ToString("00");
                                            sMin = iMin.ToString("00");
                                            sSec = iSec.ToString("00");

                                            sTim = sHour + ":" + sMin + ":" + sSec;
                                            sTimespec = generate_timespec("*/*/*", m_aWeekDays[p], sTim);

                                            //insert into playlist
                                            insert_header(i, Convert.ToString(iPLId), sTimespec);
                                            haveplay = false;

                                        }
                                    }
                                }
                            }
                        }



                        // What follows is the body shared by every start header above: setup
                        // commands, then file actions, then a jump back, then optional end-of-slot
                        // headers.
                        if (haveplay == false)
                        {
                            // Set when zone 0 opens with a VideOff item. The items loop then stops
                            // after "<<VIDEO:OFF>>", and no end-of-slot headers are written.
                            bool isInternalBlank = false;
                            foreach (Playitem oPlayitem in aZoneList[i][j].Playlist.PlayitemsCopy)
                            {
                                // Setup commands are written only before the first item of the
                                // zone's playlist.
                                if (aZoneList[i][j].Playlist.PlayitemsCopy.IndexOf(oPlayitem) == 0)
                                {
                                    if (i == 0)
                                    { 
                                        // Only zone 0 switches video. It is turned off when the
                                        // first item is VideOff and on in every other case.
                                        if (oPlayitem.Type == PlayitemType.Internal && ((InternalPlayitem)oPlayitem).InternalPlayitemType == InternalPlayitemType.VideOff)
                                        {
                                            isInternalBlank = true;
                                            insert_action_internel_command(i, "VIDEO:OFF", string.Empty);
                                            break;
                                        }
                                        else
                                        {
                                            // Later items of this zone are still written after
                                            // VIDEO:ON. Only the VideOff case ends the loop early.
                                            insert_action_internel_command(i, "VIDEO:ON", string.Empty);
                                        }
                                    }

                                    // For all models other than NMP, setup sets the region and
                                    // fills its background once. A separate header then follows,
                                    // so that the repeating loop skips the setup.
                                    if (sModel != "NMP")
                                    { 
                                        // Positions are cast to int, which truncates. For example
                                        // ratios 0.5, 0, 0.5, 1 at 1280x720 give
                                        // "<<REGION:0:640,0,640,720>>".
                                        insert_action_internel_command(i, "REGION:0:" + (int)(aZoneList[i][j].Region.XRatio * W)
                                                                                    + "," + (int)(aZoneList[i][j].Region.YRatio * H)
                                                                                    + "," + (int)(aZoneList[i][j].Region.WidthRatio * W)
                                                                                    + "," + (int)(aZoneList[i][j].Region.HeightRatio * H)
                                            , string.Empty);

                                        string sBackColor = aZoneList[i][j].Region.GetMetaValue("backcolor");
                                        // A backcolor meta such as "#FF000000" becomes
                                        // "0xFF000000". A missing value, a single "#" or one
                                        // without the leading "#" falls back to "0x00000000".
                                        if (sBackColor.Length > 1 && sBackColor[0] == '#')
                                        {
                                            sBackColor = "0x" + sBackColor.Substring(1);
                                        }
                                        else
                                        {
                                            sBackColor = "0x00000000";
                                        }

                                        insert_action_internel_command(i, "DRAW:FillRect:" + (int)(aZoneList[i][j].Region.XRatio * W)
                                                                                    + "," + (int)(aZoneList[i][j].Region.YRatio * H)
                                                                                    + "," + (int)(aZoneList[i][j].Region.WidthRatio * W)
                                                                                    + "," + (int)(aZoneList[i][j].Region.HeightRatio * H) + ":" + sBackColor, string.Empty);

                                        //insert into playlist
                                        iPLId += 341;
                                        // The id has just moved past the setup, so entry 2 jumps
                                        // to "^[PL343]" and opens "[PL343]" there. The jump
                                        // written after the items then loops to 343 and never
                                        // repeats the setup.
                                        insert_actionjump(i, iPLId.ToString());
                                        insert_header(i, iPLId.ToString(), string.Empty);
                                    }
                                }

                                // Per-item specs, collected fresh for each item and joined by
                                // generate_actionspec. Models other than NMP always start with
                                // R(0).
                                List<string> sSpec = new List<string>();
                                List<string> sParams = new List<string>();
                                if (sModel != "NMP")
                                { 
                                    // R(0) is always the first spec on these models. A video of
                                    // 10s in Fill mode gives "R(0),L(10),E(Stretch)".
                                    sSpec.Add("R");
                                    sParams.Add("0");
                                }

                                if (oPlayitem.Type == PlayitemType.Video)
                                {
                                    VideoPlayitem oVideoCol = (VideoPlayitem)oPlayitem;
                                    // NMP refers to media by its short file name, and every other
                                    // model by the full file name.
                                    string sFileName = sModel == "NMP" ? oVideoCol.Content.ShortFileName : oVideoCol.Content.FileName;

                                    //add parameters
                                    string sParam = string.Empty;

                                    //if should display for a while
                                    if (oVideoCol.Duration != VideoPlayitem.NullDuration
                                        && oVideoCol.Duration < Int32.MaxValue
                                        )
                                    {
                                        // L carries the duration only when one is set and below
                                        // Int32.MaxValue. Without it, no L spec is written.
                                        sSpec.Add("L");
                                        sParams.Add(oVideoCol.Duration.ToString());
                                    }

                                    // Fill, Meet and Slice map to E(Stretch), E(LetterBox) and
                                    // E(PanScan). Any other mode adds no E spec.
                                    if (sModel != "NMP")
                                    { 
                                        //if should display fill
                                        if (oVideoCol.DisplayMode == DisplayMode.Fill)
                                        {
                                            sSpec.Add("E");
                                            sParams.Add("Stretch");
                                        }
                                        else if (oVideoCol.DisplayMode == DisplayMode.Meet)
                                        {
                                            sSpec.Add("E");
                                            sParams.Add("LetterBox");
                                        }
                                        else if (oVideoCol.DisplayMode == DisplayMode.Slice)
                                        {
                                            sSpec.Add("E");
                                            sParams.Add("PanScan");
                                        }
                                    }

                                    // For NMP with no duration the spec list is empty, so the
                                    // action line is just "<name>".
                                    sParam = generate_actionspec(sSpec.ToArray(), sParams.ToArray());

                                    //actionfile launch
                                    insert_actionfile(i, sFileName, sParam);
                                }
                                else if (oPlayitem.Type == PlayitemType.Image)
                                {
                                    ImagePlayitem oImgCol = (ImagePlayitem)oPlayitem;
                                    // Images follow the same R and L rules as videos. On models
                                    // other than NMP, their E spec depends on the transition.
                                    string sFileName = sModel == "NMP" ? oImgCol.Content.ShortFileName : oImgCol.Content.FileName;

                                    //add parameters
                                    string sParam = string.Empty;

                                    //if should display for a while
                                    if (oImgCol.Duration != ImagePlayitem.NullDuration
                                        && oImgCol.Duration < Int32.MaxValue
                                        )
                                    {
                                        sSpec.Add("L");
                                        sParams.Add(oImgCol.Duration.ToString());
                                    }

                                    // With no transition, the display mode picks the E value as
                                    // for video. A push transition takes the E spec in its place,
                                    // so the display mode is ignored.
                                    if (sModel != "NMP")
                                    { 
                                        //deal with transition
                                        if (oImgCol.Transition.Type == TransitionType.None)
                                        {
                                            //if should display fill
                                            if (oImgCol.DisplayMode == DisplayMode.Fill)
                                            {
                                                sSpec.Add("E");
                                                sParams.Add("Stretch");
                                            }
                                            else if (oImgCol.DisplayMode == DisplayMode.Meet)
                                            {
                                                sSpec.Add("E");
                                                sParams.Add("LetterBox");
                                            }
                                            else if (oImgCol.DisplayMode == DisplayMode.Slice)
                                            {
                                                sSpec.Add("E");
                                                sParams.Add("PanScan");
                                            }
                                        }
                                        else if (oImgCol.Transition.Type == TransitionType.PushLeft)
                                        {
                                            // Each push direction maps to a crawl: left, right, up
                                            // (for top) or down (for bottom). A set ParamInt is
                                            // appended inside the parentheses, for example
                                            // "E(CrawlLeft,5)".
                                            sSpec.Add("E");

                                            // NullParamInt means no value, so only the crawl name
                                            // is written.
                                            if (oImgCol.Transition.ParamInt == ImageTransition.NullParamInt)
                                            {
                                                sParams.Add("CrawlLeft");
                                            }
                                            else
                                            {
                                                sParams.Add("CrawlLeft," + oImgCol.Transition.ParamInt.ToString());
                                            }
                                        }
                                        else if (oImgCol.Transition.Type == TransitionType.PushRight)
                                        {
                                            sSpec.Add("E");
                                            if (oImgCol.Transition.ParamInt == ImageTransition.NullParamInt)
                                            {
                                                sParams.Add("CrawlRight");
                                            }
                                            else
                                            {
                                                sParams.Add("CrawlRight," + oImgCol.Transition.ParamInt.ToString());
                                            }
                                        }
                                        else if (oImgCol.Transition.Type == TransitionType.PushTop)
                                        {
                                            sSpec.Add("E");
                                            if (oImgCol.Transition.ParamInt == ImageTransition.NullParamInt)
                                            {
                                                sParams.Add("CrawlUp");
                                            }
                                            else
                                            {
                                                sParams.Add("CrawlUp," + oImgCol.Transition.ParamInt.ToString());
                                            }
                                        }
                                        else if (oImgCol.Transition.Type == TransitionType.PushBottom)
                                        {
                                            sSpec.Add("E");
                                            if (oImgCol.Transition.ParamInt == ImageTransition.NullParamInt)
                                            {
                                                sParams.Add("CrawlDown");
                                            }
                                            else
                                            {
                                                sParams.Add("CrawlDown," + oImgCol.Transition.ParamInt.ToString());
                                            }
                                        }
                                    }
                                    // Any other transition type adds no E spec and leaves only R
                                    // and L, if present.
                                    sParam = generate_actionspec(sSpec.ToArray(), sParams.ToArray());

                                    //actionfile launch
                                    insert_actionfile(i, sFileName, sParam);
                                }
                            }

                            //insert playlist jump at the end of playlist

                            insert_actionjump(i, Convert.ToString(iPLId));

                            // The end-of-slot playlist id. It is computed after any +341 above, so
                            // entry 2 gives 2+127=129 on NMP and 343+341=684 on other models.
                            int iCurPLId;
                            // Both offsets come from the model constants by integer division.
                            iCurPLId = iPLId + (sModel == "NMP" ? c_NMP_MaxPLId/2 : c_HMP_MaxPLId/3);
                            bool isSet = false;
                            // A zone blanked by VideOff gets no end-of-slot playlist. Its loop
                            // just repeats the jump back to its start id.
                            if (!isInternalBlank)
                            {
                                string sUpPL;
                                if (m_oSchedule.GetMetaValue("_shceduleMode").ToLower().Equals("looping"))
                                {
                                    for (int ow = 0; ow < m_aPlayTimes[playtimes[k]].m_aStartTimes[0].Count; ow++)
                                    {
                                        if (m_aPlayTimes[playtimes[k]].m_aStartTimes[0][ow] < m_aPlayTimes[playtimes[k]].m_aEndTimes[0][ow])
                                        {
                                            int iHour = m_aPlayTimes[playtimes[k]].m_aEndTimes[0][ow].m_iHours;
                                            int iMin = m_aPlayTimes[playtimes[k]].m_aEndTimes[0][ow].m_iMins;
                                            int iSec = m_aPlayTimes[playtimes[k]].m_aEndTimes[0][ow].m_iSecs;

                                            // The end header is skipped when another slot with a
                                            // zone at this position starts at exactly this time,
                                            // since that slot's own start header takes over. For
                                            // example, slot 0 ending at 12:00 while slot 1 starts
                                            // at 12:00 writes no end header for slot 0.
                                            if (!check_continous_start_end(i, 0, iHour, iMin, iSec))
                                            {
                                                if (iHour == 24)
                                                {
                                                    iHour = 23;
                                                    iMin = 59;
                                                }

                                                //insert into playlist
                                                string sTime;
                                                string sHour, sMin, sSec;

                                                // Pads by hand to two digits, giving the same result
                                                // as ToString("00") for values from 0 to 99.
                                                sHour = iHour >= 10 ? Convert.ToString(iHour) : "0" + Convert.ToString(iHour);
                                                sMin = iMin >= 10 ? Convert.ToString(iMin) : "0" + Convert.ToString(iMin);
                                                sSec = iSec >= 10 ? Convert.ToString(iSec) : "0" + Convert.ToString(iSec);

                                                sTime = sHour + ":" + sMin + ":" + sSec;
                                                sUpPL = generate_timespec("*/*/*", "*", sTime);
                                                insert_header(i, Convert.ToString(iCurPLId), sUpPL);
                                                isSet = true;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Cyclic counterpart of the looping branch: one end header for
                                    // each enabled weekday and non-empty interval, all under
                                    // iCurPLId.
                                    for (int ow = 0; ow < 7; ow++)
                                    {
                                        if (m_aPlayTimes[playtimes[k]].m_bWeekDays[ow])
                                        {
                                            for (int ow1 = 0; ow1 < m_aPlayTimes[playtimes[k]].m_aStartTimes[ow].Count; ow1++)
                                            {
                                                if (m_aPlayTimes[playtimes[k]].m_aStartTimes[ow][ow1] < m_aPlayTimes[playtimes[k]].m_aEndTimes[ow][ow1])
                                                {
                                                    int iHour = m_aPlayTimes[playtimes[k]].m_aEndTimes[ow][ow1].m_iHours;
                                                    int iMin = m_aPlayTimes[playtimes[k]].m_aEndTimes[ow][ow1].m_iMins;
                                                    int iSec = m_aPlayTimes[playtimes[k]].m_aEndTimes[ow][ow1].m_iSecs;

                                                    // The continuity check uses the same weekday ow, so
                                                    // only a start on the same day suppresses this end.
                                                    if (!check_continous_start_end(i, ow, iHour, iMin, iSec))
                                                    {
                                                        if (iHour == 24)
                                                        {
                                                            iHour = 23;
                                                            iMin = 59;
                                                        }

                                                        string sHour, sMin, sSec;
                                                        string sTime;
                                                        string sTimeSpec;

                                                        sHour = iHour >= 10 ? Convert.ToString(iHour) : "0" + Convert.ToString(iHour);
                                                        sMin = iMin >= 10 ? Convert.ToString(iMin) : "0" + Convert.ToString(iMin);
                                                        sSec = iSec >= 10 ? Convert.ToString(iSec) : "0" + Convert.ToString(iSec);

                                                        sTime = sHour + ":" + sMin + ":" + sSec;
                                                        sTimeSpec = generate_timespec("*/*/*", m_aWeekDays[ow], sTime);

                                                        //insert into playlist
                                                        insert_header(i, Convert.ToString(iCurPLId), sTimeSpec);
                                                        isSet = true;
                                                    }
                                                }
                                            }
                                        }
                                    } 
                                }                                                              
                            }

                            // The end-of-slot playlist holds only its headers and a jump to
                            // itself. Once an end time is reached, the buffer loops there with
                            // nothing to play until another start header fires.
                            if (isSet)
                            {
                                insert_actionjump(i, Convert.ToString(iCurPLId));
                            }                            

                        }
                    }
                }
            }

        }

        /// <summary>
        /// export playlist
        /// </summary>
        /// <param name="index"></param>
        /// <param name="sFileName"></param>
        /// <returns></returns>
        public bool ExportPlaylist(int index, string sFileName)
        {
            // The index is a zone position from 0 to 3, and GeneratePlaylist must have filled the
            // buffers. A bad index throws rather than returning false.
            m_aPlaylistbuffer[index].SaveToFile(sFileName);
            return true;
        }

        public bool ExportSMIL(int index, string sFileName)
        {
            // index plays no part here. The whole schedule goes into one SMIL file, using the
            // settings field or defaults when it is null.
            GenerateSMIL(sFileName);
            return true;
        }

        /// <summary>
        /// As ExportSMIL(index, sFileName), but each media file is named by its file on the player
        /// in oDeviceFileMap (source path to device file, as the export list gives it), built-in
        /// widgets are looked up in oWidgetProfile, and oSettings is followed.
        /// </summary>
        public bool ExportSMIL(int index, string sFileName, ScheduleTranslatorSettings oSettings, Configuration.WidgetProfile oWidgetProfile, Dictionary<string, DeviceFile> oDeviceFileMap)
        {
            // These fields exist only for this one run. media_src, add_widget and the settings
            // check in GenerateSMIL read them.
            m_oSettings = oSettings;
            m_oWidgetProfile = oWidgetProfile;
            m_oDeviceFileMap = oDeviceFileMap;
            try
            {
                GenerateSMIL(sFileName);
            }
            finally
            {
                // Cleared even when generation throws, so a later plain ExportSMIL runs with
                // defaults and no widget profile or device file map.
                m_oSettings = null;
                m_oWidgetProfile = null;
                m_oDeviceFileMap = null;
            }
            return true;
        }

        /// <summary>
        /// The path of a content on the player: its device file from the map, e.g. "/media" and
        /// "1a2b3c4d_clip.mp4" give "media/1a2b3c4d_clip.mp4", or else "media/" and its file name.
        /// </summary>
        private string media_src(Content oContent)
        {
            DeviceFile oDeviceFile;
            // The map is keyed by the content's source FilePath. Any content missing from it, or
            // every content when no map was given, falls back to the "media/" path.
            if (m_oDeviceFileMap != null && m_oDeviceFileMap.TryGetValue(oContent.FilePath, out oDeviceFile))
            {
                return oDeviceFile.RelativePath;
            }
            return "media/" + oContent.FileName;
        }

        /// <summary>
        /// The zone ChildsCopy puts first when it holds a video item, otherwise null.
        /// </summary>
        private TimeslotChild video_zone(TimeSlot oTimeslot)
        {
            // Only the first zone counts. A video in any later zone does not make that zone the
            // video zone.
            List<TimeslotChild> aZones = oTimeslot.ChildsCopy;
            if (aZones.Count > 0)
            {
                foreach (Playitem oItem in aZones[0].Playlist.PlayitemsCopy)
                {
                    if (oItem.Type == PlayitemType.Video)
                    {
                        return aZones[0];
                    }
                }
            }
            return null;
        }

        private void add_cache_control(T_SMILUtil oSMILUtil, ref XmlElement oMedia, ScheduleTranslatorSettings oSettings)
        {
            // Adds a cacheControl param of "no-cache" to the given media element when
            // NoCacheContent is set. Otherwise the element is left as it is.
            if (oSettings.NoCacheContent)
            {
                oSMILUtil.AddParam(ref oMedia, "cacheControl", "no-cache");
            }
        }

        /// <summary>
        /// A widget item becomes a ref of type application/widget to the widget's file on the
        /// player, with the item's metas as params (a ticker made by TextToImage gives lines,
        /// interval, direction, color and foreColor). A built-in widget, an internal item, is found
        /// by its TypeId in the widget profile and its file in the device file map; one that either
        /// lacks is left out. With WebpageUseRef the webpage widget is a ref to its "url" meta.
        /// </summary>
        private void add_widget(T_SMILUtil oSMILUtil, ref XmlElement oSeq, Playitem oItem, string sRegion, ScheduleTranslatorSettings oSettings)
        {
            // An unset duration leaves dur empty, and any other value is written in invariant
            // culture with "s", for example "15s".
            string sDur = oItem.Duration != Playitem.NullDuration ? oItem.Duration.ToString(CultureInfo.InvariantCulture) + "s" : string.Empty;
            string sSrc;
            string sType = "application/widget";
            InternalPlayitem oInternal = oItem as InternalPlayitem;
            // Anything that is not an internal item is cast to FilePlayitem, so a widget of that
            // type must carry a Content file.
            if (oInternal == null)
            {
                sSrc = media_src(((FilePlayitem)oItem).Content);
            }
            else
            {
                // Built-in widgets need the profile, which only the ExportSMIL overload provides.
                // Without it they are left out of the SMIL.
                if (m_oWidgetProfile == null)
                {
                    return;
                }
                Configuration.Widget oWidget = m_oWidgetProfile[oInternal.TypeId];
                DeviceFile oDeviceFile;
                // The webpage shortcut applies only when WebpageUseRef is set, the TypeId matches
                // the profile's webpage widget and the item has a non-empty "url" meta. The page
                // is then referenced directly as text/html, and its widget file is never looked
                // up.
                if (oSettings.WebpageUseRef && oInternal.TypeId == m_oWidgetProfile.Webpage.Id
                    && oItem.GetMetaValue("url").Length > 0)
                {
                    sSrc = oItem.GetMetaValue("url");
                    sType = "text/html";
                }
                else if (oWidget != null && m_oDeviceFileMap != null && m_oDeviceFileMap.TryGetValue(oWidget.Source, out oDeviceFile))
                {
                    // The widget's Source must be a key in the device file map. Its player path is
                    // used the same way media_src does for contents.
                    sSrc = oDeviceFile.RelativePath;
                }
                else
                {
                    // A built-in widget that is missing from the profile, or whose file is not in
                    // the map, adds nothing to the seq.
                    return;
                }
            }

            XmlElement oRef = oSMILUtil.AddMediaItem(ref oSeq, sSrc, sDur, sRegion, T_MediaType.T_REF);
            oSMILUtil.SetAttr(ref oRef, "type", sType);
            // Metas become params only for application/widget refs. A text/html page ref carries
            // no params.
            if (sType != "text/html")
            {
                foreach (KeyValuePair<string, string> oMeta in oItem.GetMetas())
                {
                    oSMILUtil.AddParam(ref oRef, oMeta.Key, oMeta.Value);
                }
            }
            add_cache_control(oSMILUtil, ref oRef, oSettings);
        }

        public bool ExportFeatureCheckPlaylist(string sFeatureCheckPLFileName, string sLoadPLFileName, string sErrorImgFileName)
        {
            try
            {
                // A fixed two-playlist script. PL0, tagged "start", holds
                // "<<IF:FEATURE(weekly):PL1>>", then the error image for L(3600) if one is given
                // (an empty line otherwise), then loops to itself. PL1 loads the playlist file and
                // loops. Only file names are written, never their folders.
                string sPLCont = "[PL0:start]\n"
                    + "<<IF:FEATURE(weekly):PL1>>\n"
                    + (sErrorImgFileName.Length > 0
                        ? "<" + System.IO.Path.GetFileName(sErrorImgFileName) + ">,L(3600)" : string.Empty) + "\n"
                    + "^[PL0]\n"
                    + "[PL1]\n<<LOAD:" + System.IO.Path.GetFileName(sLoadPLFileName) + ">>\n"
                    + "^[PL1]\n";

                // FileMode.Create replaces any file already at that path.
                using (System.IO.FileStream fs = new System.IO.FileStream(sFeatureCheckPLFileName, System.IO.FileMode.Create))
                {

                    // ASCII encoding gives one byte per character, so the string length equals the
                    // byte count. Non-ASCII characters in file names are written as "?".
                    fs.Write(new System.Text.ASCIIEncoding().GetBytes(sPLCont), 0, sPLCont.Length);
                }

                return true;
            }
            catch (System.Exception)
            {
                // Any failure while building or writing the file is reported as false, not thrown.
                return false;
            }
        }
    }
}
