/*
 * Models a schedule's time slots: a pool creates, orders, finds and removes slots for its owning
 * Schedule; each slot holds begin and end times, a weekday range, metadata and children; each
 * child pairs a playlist with a region of the slot's layout. Slots and children keep only the
 * UUIDs of their layout, playlist and region and resolve them on every access through the owner
 * chain (child, slot, pool, schedule's LayoutPool or PlaylistPool). Removing a slot first removes
 * its children, whose playlists and regions leave their pools, and then removes the slot's layout.
 */
namespace ZennoLix.Panda.Task
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// Keeps a schedule's slots in a list: new slots are appended, and "moving to top" also
    /// appends, so the top slot is the last in the list.
    /// </summary>
    public class TimeslotPool
    {
        private List<TimeSlot> m_TimeslotList = new List<TimeSlot>();
        private Schedule m_Owner;

        public TimeslotPool(Schedule owner)
        {
            this.m_Owner = owner;
        }

        /// <summary>
        /// Gives a slot covering the whole day on every day, on a fresh layout from the schedule's
        /// pool.
        /// </summary>
        public TimeSlot NewTimeslot()
        {
            return this.NewTimeslot(this.m_Owner.LayoutPool.NewLayout());
        }

        /// <summary>
        /// "24:00:00" goes through the integer path below and becomes new TimeSpan(24, 0, 0), a
        /// full day.
        /// </summary>
        public TimeSlot NewTimeslot(Layout layout)
        {
            return this.NewTimeslot("00:00:00", "24:00:00", "SUN-SAT", layout);
        }

        public TimeSlot NewTimeslot(string beginTime, string endTime, string weekdays)
        {
            return this.NewTimeslot(beginTime, endTime, weekdays, this.m_Owner.LayoutPool.NewLayout());
        }

        /// <summary>
        /// Times are "HH:MM" or "HH:MM:SS"; two fields get ":00" appended, so "08:30" becomes 8h
        /// 30m 0s. A first field that holds a dot, as in "1.02:30:00", sends the whole string to
        /// TimeSpan.Parse, giving 1 day 2h 30m. Non-numeric fields make int.Parse throw. Returns
        /// null when the pool has no owner.
        /// </summary>
        public TimeSlot NewTimeslot(string beginTime, string endTime, string weekdays, Layout layout)
        {
            if (this.m_Owner == null)
            {
                return null;
            }
            string[] args = beginTime.Split(new char[] { ':' });
            string[] strArray = endTime.Split(new char[] { ':' });
            TimeSpan startTime = TimeSpan.MinValue;
            TimeSpan stopTime = TimeSpan.MinValue;
            if (args.Length == 2)
            {
                args = (beginTime + ":00").Split(new char[] { ':' });
            }
            if (strArray.Length == 2)
            {
                strArray = (endTime + ":00").Split(new char[] { ':' });
            }
            if (args[0].Contains("."))
            {
                startTime = TimeSpan.Parse(beginTime);
            }
            else
            {
                startTime = new TimeSpan(int.Parse(args[0]), int.Parse(args[1]), int.Parse(args[2]));
            }
            if (strArray[0].Contains("."))
            {
                stopTime = TimeSpan.Parse(endTime);
            }
            else
            {
                stopTime = new TimeSpan(int.Parse(strArray[0]), int.Parse(strArray[1]), int.Parse(strArray[2]));
            }
            TimeSlot item = null;
            // A missing layout, or one with an empty UUID, is replaced by a new layout from the
            // schedule's pool. The slot keeps only the layout's UUID.
            if ((layout == null) || (layout.UUID == Guid.Empty))
            {
                Layout layout2 = this.m_Owner.LayoutPool.NewLayout();
                item = new TimeSlot(this, startTime, stopTime, weekdays.ToUpper(), layout2);
            }
            else
            {
                item = new TimeSlot(this, startTime, stopTime, weekdays.ToUpper(), layout);
            }
            this.m_TimeslotList.Add(item);
            return item;
        }

        /// <summary>
        /// Moves the slot to the end of the list, so [A, B, C] with A moved gives [B, C, A]. A slot
        /// not in the pool is ignored.
        /// </summary>
        public void MoveTimeslotToTop(TimeSlot timeslot)
        {
            if (this.m_TimeslotList.Contains(timeslot))
            {
                this.m_TimeslotList.Remove(timeslot);
                this.m_TimeslotList.Add(timeslot);
            }
        }

        /// <summary>
        /// Removes the first slot with this UUID; an unknown UUID changes nothing. Children go
        /// before the layout because RemoveChild reaches the layout through the slot's Layout
        /// property to drop each child's region.
        /// </summary>
        public void RemoveTimeslot(Guid uuid)
        {
            if (this.m_Owner == null)
            {
                return;
            }
            TimeSlot item = null;
            foreach (TimeSlot slot2 in this.m_TimeslotList)
            {
                if (slot2.UUID == uuid)
                {
                    item = slot2;
                    break;
                }
            }
            if (item != null)
            {
                this.m_TimeslotList.Remove(item);
                item.RemoveAllChild();
                this.m_Owner.LayoutPool.RemoveLayout(item.Layout);
            }
        }

        /// <summary>
        /// Linear search; returns the first slot with this UUID, or null.
        /// </summary>
        public TimeSlot SelectTimeslot(Guid uuid)
        {
            foreach (TimeSlot slot in this.m_TimeslotList)
            {
                if (slot.UUID == uuid)
                {
                    return slot;
                }
            }
            return null;
        }

        public Schedule Owner
        {
            get
            {
                return this.m_Owner;
            }
        }

        /// <summary>
        /// Returns a new list, so adding to or removing from it leaves the pool unchanged, though
        /// the slots in it are the pool's own objects.
        /// </summary>
        public List<TimeSlot> TimeslotList
        {
            get
            {
                return new List<TimeSlot>(this.m_TimeslotList);
            }
        }
    }

    public class TimeSlot
    {
        /// <summary>
        /// Index 0 is SUN through 6 for SAT; m_WDays uses the same indices.
        /// </summary>
        private static readonly string[] c_WDaysString = new string[] { "SUN", "MON", "TUE", "WED", "THU", "FRI", "SAT" };
        /// <summary>
        /// Defaults for the whole day; the constructor overwrites both.
        /// </summary>
        private System.TimeSpan m_BeginTime = new TimeSpan(0, 0, 0);
        private System.TimeSpan m_EndTime = new TimeSpan(24, 0, 0);
        /// <summary>
        /// Only the UUID is kept; the Layout property looks the layout up in the schedule's pool.
        /// </summary>
        private Guid m_LayoutUUID = Guid.Empty;
        private Dictionary<string, string> m_metas = new Dictionary<string, string>();
        /// <summary>
        /// Keyed by each child's own UUID.
        /// </summary>
        private Dictionary<Guid, TimeslotChild> m_TimeslotChildList = new Dictionary<Guid, TimeslotChild>();
        private TimeslotPool m_Owner;
        private Guid m_UUID = Guid.Empty;
        private bool[] m_WDays = new bool[] { true, true, true, true, true, true, true };
        private TimeSlotMode m_Mode = TimeSlotMode.Loop;
        private NeonLightingMode m_NeonLightingMode = NeonLightingMode.Blink;

        /// <summary>
        /// Each slot gets a new UUID. The layout must not be null, since its UUID is read here.
        /// </summary>
        public TimeSlot(TimeslotPool owner, System.TimeSpan beginTime, System.TimeSpan endTime, string days, Layout layout)
        {
            this.m_Owner = owner;
            this.m_UUID = Guid.NewGuid();
            this.m_LayoutUUID = layout.UUID;
            this.ParseWeekday(days);
            this.m_BeginTime = beginTime;
            this.m_EndTime = endTime;
        }

        /// <summary>
        /// Reads a "MON-FRI" style range: the first three characters give the first day, characters
        /// 4 to 6 the last. For "MON-FRI", first = 1 and last = 5, so MON to FRI are on and SUN and
        /// SAT are off. A string of four characters or fewer names one day. Any exception, such as
        /// null input, a string under three characters, or "MON-F" being too short for Substring(4,
        /// 3), turns all seven days on.
        /// </summary>
        public void ParseWeekday(string wday)
        {
            try
            {
                int num = 0;
                int num2 = 7;
                num = new List<string>(c_WDaysString).IndexOf(wday.Substring(0, 3).ToUpper(CultureInfo.InvariantCulture));
                if (wday.Length > 4)
                {
                    num2 = new List<string>(c_WDaysString).IndexOf(wday.Substring(4, 3).ToUpper(CultureInfo.InvariantCulture));
                }
                else
                {
                    num2 = num;
                }
                for (int i = 0; i < this.m_WDays.Length; i++)
                {
                    this.m_WDays[i] = (i >= num) && (i <= num2);
                }
            }
            catch
            {
                for (int j = 0; j < this.m_WDays.Length; j++)
                {
                    this.m_WDays[j] = true;
                }
            }
        }

        /// <summary>
        /// Returns the slot's own array, so a caller that changes it changes the slot's days.
        /// </summary>
        public bool[] GetDays()
        {
            return this.m_WDays;
        }

        /// <summary>
        /// Indexer assignment adds a new key or overwrites an existing one.
        /// </summary>
        public void SetMetaValue(string name, string value)
        {
            try
            {
                this.m_metas[name] = value;
            }
            catch
            {
                this.m_metas.Add(name, value);
            }
        }

        /// <summary>
        /// A missing key throws and is caught. "_BgColor" then gets "#FFFFFFFF" and any other name
        /// gets an empty string.
        /// </summary>
        public string GetMetaValue(string name)
        {
            try
            {
                return this.m_metas[name];
            }
            catch
            {
                if (name != "_BgColor")
                {
                    return string.Empty;
                }
                return "#FFFFFFFF";
            }
        }

        /// <summary>
        /// The child is built first; its constructor makes or takes a playlist and picks a region.
        /// It is then stored under its UUID.
        /// </summary>
        public TimeslotChild NewChild()
        {
            TimeslotChild child = new TimeslotChild(this);
            this.m_TimeslotChildList.Add(child.UUID, child);
            return child;
        }

        public TimeslotChild NewChild(Playlist playlist)
        {
            TimeslotChild child = new TimeslotChild(this, playlist);
            this.m_TimeslotChildList.Add(child.UUID, child);
            return child;
        }

        public TimeslotChild NewChild(int x, int y, int width, int height)
        {
            TimeslotChild child = new TimeslotChild(this, x, y, width, height);
            this.m_TimeslotChildList.Add(child.UUID, child);
            return child;
        }

        public TimeslotChild NewChild(Playlist playlist, int x, int y, int width, int height)
        {
            TimeslotChild child = new TimeslotChild(this, playlist, x, y, width, height);
            this.m_TimeslotChildList.Add(child.UUID, child);
            return child;
        }

        /// <summary>
        /// Takes a fresh snapshot of the keys on each pass because RemoveChild changes the
        /// dictionary, which must not change while it is enumerated. Each pass removes one present
        /// key, so the loop ends once the dictionary is empty.
        /// </summary>
        public void RemoveAllChild()
        {
            while (this.m_TimeslotChildList.Count > 0)
            {
                Guid[] array = new List<Guid>(this.m_TimeslotChildList.Keys).ToArray();
                this.RemoveChild(array[0]);
            }
        }

        /// <summary>
        /// An unknown UUID is ignored. After the dictionary entry is gone, the child still resolves
        /// its playlist and region through its owner, so both can be removed from the schedule's
        /// playlist pool and the slot's layout.
        /// </summary>
        public void RemoveChild(Guid uuid)
        {
            if (this.m_TimeslotChildList.ContainsKey(uuid))
            {
                TimeslotChild child = this.m_TimeslotChildList[uuid];
                this.m_TimeslotChildList.Remove(uuid);
                this.m_Owner.Owner.PlaylistPool.RemovePlaylist(child.Playlist);
                this.Layout.RemoveRegion(child.Region);
            }
        }

        /// <summary>
        /// A missing key throws and is caught, so an unknown UUID gives null.
        /// </summary>
        public TimeslotChild SelectChild(Guid uuid)
        {
            try
            {
                return this.m_TimeslotChildList[uuid];
            }
            catch
            {
                return null;
            }
        }

        public TimeslotPool Owner
        {
            get
            {
                return this.m_Owner;
            }
        }

        /// <summary>
        /// Name of the first day that is on, or an empty string if none is.
        /// </summary>
        public string BeginWeekday
        {
            get
            {
                for (int i = 0; i < this.m_WDays.Length; i++)
                {
                    if (this.m_WDays[i])
                    {
                        return c_WDaysString[i];
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the last day of the first unbroken run of days that are on. With MON to FRI on,
        /// the run starts at 1, index walks to 5 and day 6 is off, so the result is "FRI". With all
        /// days on it is "SAT". With MON and WED on it is "MON", because the run stops at TUE.
        /// </summary>
        public string EndWeekday
        {
            get
            {
                int num = -1;
                for (int i = 0; i < this.m_WDays.Length; i++)
                {
                    if (this.m_WDays[i])
                    {
                        num = i;
                        break;
                    }
                }
                if (num == -1)
                {
                    return string.Empty;
                }
                int index = num;
                for (int j = num + 1; j < this.m_WDays.Length; j++)
                {
                    if (!this.m_WDays[j])
                    {
                        return c_WDaysString[index];
                    }
                    index = j;
                }
                return c_WDaysString[index];
            }
        }

        /// <summary>
        /// Builds a new list with a child whose playlist holds a Video item first, then the rest in
        /// dictionary order. If several children have video, the last one found wins, because the
        /// break leaves only the inner loop. If none do, key stays Guid.Empty, which no child has
        /// since each gets Guid.NewGuid.
        /// </summary>
        public List<TimeslotChild> ChildsCopy
        {
            get
            {
                Guid key = Guid.Empty;
                List<TimeslotChild> list = new List<TimeslotChild>();
                foreach (TimeslotChild child2 in this.m_TimeslotChildList.Values)
                {
                    foreach (Playitem item in child2.Playlist.PlayitemsCopy)
                    {
                        if (item.Type == PlayitemType.Video)
                        {
                            key = child2.UUID;
                            break;
                        }
                    }
                }
                if (this.m_TimeslotChildList.ContainsKey(key))
                {
                    list.Add(this.m_TimeslotChildList[key]);
                }
                foreach (TimeslotChild child in this.m_TimeslotChildList.Values)
                {
                    if (child.UUID != key)
                    {
                        list.Add(child);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Absolute difference of the two times, without wrapping past midnight: 08:00 to 17:30
        /// gives 9h 30m, and 22:00 to 02:00 gives 20h.
        /// </summary>
        public System.TimeSpan Duration
        {
            get
            {
                if (this.m_EndTime < this.m_BeginTime)
                {
                    return this.m_BeginTime - this.m_EndTime;
                }
                return this.m_EndTime - this.m_BeginTime;
            }
        }

        public System.TimeSpan EndTime
        {
            get
            {
                return this.m_EndTime;
            }
            set
            {
                this.m_EndTime = value;
            }
        }

        /// <summary>
        /// Looked up in the schedule's layout pool on every access; no layout object is cached.
        /// </summary>
        public Layout Layout
        {
            get
            {
                return this.m_Owner.Owner.LayoutPool.SelectLayout(this.m_LayoutUUID);
            }
        }

        /// <summary>
        /// Returns the live dictionary, so edits through it change the slot's metadata.
        /// </summary>
        public Dictionary<string, string> Metas
        {
            get
            {
                return this.m_metas;
            }
        }

        public System.TimeSpan StartTime
        {
            get
            {
                return this.m_BeginTime;
            }
            set
            {
                this.m_BeginTime = value;
            }
        }

        public Guid UUID
        {
            get
            {
                return this.m_UUID;
            }
            // Only code in the same assembly can replace the ID. The pool searches by the current
            // UUID, so the slot is then found under its new value.
            internal set
            {
                this.m_UUID = value;
            }
        }

        public TimeSlotMode Mode
        {
            get
            {
                return this.m_Mode;
            }
            set
            {
                this.m_Mode = value;
            }
        }

        public NeonLightingMode NeonLightingMode
        {
            get
            {
                return this.m_NeonLightingMode;
            }
            set
            {
                this.m_NeonLightingMode = value;
            }
        }

        /// <summary>
        /// A screen-off slot is one whose playlists hold a VideOff item.
        /// </summary>
        public bool IsScreenOff
        {
            // Scans every child's playlist and stops at the first internal item of type VideOff.
            // The "as" cast skips items of other types.
            get
            {
                foreach (TimeslotChild child in this.m_TimeslotChildList.Values)
                {
                    foreach (Playitem item in child.Playlist.PlayitemsCopy)
                    {
                        InternalPlayitem intern = item as InternalPlayitem;
                        if (intern != null && intern.InternalPlayitemType == InternalPlayitemType.VideOff)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        [Obsolete("Implement in UI")]
        public string GetInfo()
        {
            return "Impelement in UI";
        }
    }

    /// <summary>
    /// Pairs a playlist with a region of its slot's layout, storing only their UUIDs and resolving
    /// both through the owner chain on access.
    /// </summary>
    public class TimeslotChild
    {
        private Guid m_PlaylistUUID = Guid.Empty;
        private Guid m_RegionUUID = Guid.Empty;
        private TimeSlot m_Owner;
        private Guid m_UUID = Guid.Empty;
        /// <summary>
        /// Starts as Auto until set.
        /// </summary>
        private ChannelBeginType m_BeginGpio = ChannelBeginType.Auto;

        /// <summary>
        /// Creates a new playlist in the schedule's pool and takes the full-screen region of the
        /// slot's layout. The slot must already resolve its layout.
        /// </summary>
        public TimeslotChild(TimeSlot owner)
        {
            this.m_Owner = owner;
            this.m_UUID = Guid.NewGuid();
            this.m_PlaylistUUID = this.m_Owner.Owner.Owner.PlaylistPool.NewPlaylist().UUID;
            this.m_RegionUUID = this.m_Owner.Layout.SelectRegionFullScreen().UUID;
        }

        /// <summary>
        /// Only the given playlist's UUID is stored, so Playlist resolves only while the schedule's
        /// pool holds a playlist with that UUID.
        /// </summary>
        public TimeslotChild(TimeSlot owner, Playlist playlist)
        {
            this.m_Owner = owner;
            this.m_UUID = Guid.NewGuid();
            this.m_PlaylistUUID = playlist.UUID;
            this.m_RegionUUID = this.m_Owner.Layout.SelectRegionFullScreen().UUID;
        }

        /// <summary>
        /// Creates a new playlist as the first constructor does, but takes the region the layout
        /// returns for these coordinates.
        /// </summary>
        public TimeslotChild(TimeSlot owner, int x, int y, int width, int height)
        {
            this.m_Owner = owner;
            this.m_UUID = Guid.NewGuid();
            this.m_PlaylistUUID = this.m_Owner.Owner.Owner.PlaylistPool.NewPlaylist().UUID;
            this.m_RegionUUID = this.m_Owner.Layout.SelectRegion(x, y, width, height).UUID;
        }

        /// <summary>
        /// Uses the given playlist's UUID together with the region the layout returns for these
        /// coordinates.
        /// </summary>
        public TimeslotChild(TimeSlot owner, Playlist playlist, int x, int y, int width, int height)
        {
            this.m_Owner = owner;
            this.m_UUID = Guid.NewGuid();
            this.m_PlaylistUUID = playlist.UUID;
            this.m_RegionUUID = this.m_Owner.Layout.SelectRegion(x, y, width, height).UUID;
        }

        public TimeSlot Owner
        {
            get
            {
                return this.m_Owner;
            }
        }

        /// <summary>
        /// Null without an owner; otherwise looked up in the schedule's playlist pool on each
        /// access.
        /// </summary>
        public Playlist Playlist
        {
            get
            {
                if (this.m_Owner == null)
                {
                    return null;
                }
                return this.m_Owner.Owner.Owner.PlaylistPool.SelectPlaylist(this.m_PlaylistUUID);
            }
        }

        /// <summary>
        /// Null without an owner; otherwise looked up in the slot's current layout on each access.
        /// </summary>
        public Region Region
        {
            get
            {
                if (this.m_Owner == null)
                {
                    return null;
                }
                return this.m_Owner.Layout.SelectRegion(this.m_RegionUUID);
            }
        }

        public Guid UUID
        {
            get
            {
                return this.m_UUID;
            }
        }

        /// <summary>
        /// What starts this child's playlist: Auto plays it in the loop, the others on a button
        /// or on audience.
        /// </summary>
        public ChannelBeginType BeginGpio
        {
            get
            {
                return this.m_BeginGpio;
            }
            set
            {
                this.m_BeginGpio = value;
            }
        }
    }
}
