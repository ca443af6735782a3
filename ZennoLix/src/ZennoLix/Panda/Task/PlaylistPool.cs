/*
 * Keeps a schedule's playlists in a map keyed by Guid, and builds the play items inside each
 * playlist. A PlaylistPool creates, looks up and removes Playlist objects; before removing one, it
 * checks the owning Schedule's timeslots so that a playlist still used there stays. A Playlist
 * holds string metadata and an ordered list of play items. Items built from a file path get their
 * type from the extension and register their content with the schedule's ContentInfo, and removing
 * an item hands that content back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZennoLix.Panda.Task
{
    public class PlaylistPool
    {
        #region Public Properties

        private Schedule m_Owner;
        public Schedule Owner { get { return m_Owner; } }

        /// <summary>
        /// Only the list is new; it holds the same Playlist objects as the map.
        /// </summary>
        public List<Playlist> PlaylistsCopy { get { return new List<Playlist>(this.m_PlaylistMap.Values); } }

        #endregion

        #region Private Members
        private Dictionary<Guid, Playlist> m_PlaylistMap = new Dictionary<Guid, Playlist>();
        #endregion

        #region Public Methods

        public PlaylistPool(Schedule owner)
        {
            m_Owner = owner;
        }

        public Playlist NewPlaylist()
        {
            return this.NewPlaylist(Guid.NewGuid().ToString());
        }

        /// <summary>
        /// A uuid that does not parse as a Guid gets a random one from the Playlist constructor.
        /// Dictionary.Add throws if the map already holds that Guid, so passing the same valid uuid
        /// twice fails.
        /// </summary>
        public Playlist NewPlaylist(string uuid)
        {
            Playlist EditPL = new Playlist(this, uuid);
            this.m_PlaylistMap.Add(EditPL.UUID, EditPL);
            return EditPL;
        }

        /// <summary>
        /// Returns null for an unknown Guid instead of throwing.
        /// </summary>
        public Playlist SelectPlaylist(Guid UUID)
        {
            if (!m_PlaylistMap.ContainsKey(UUID))
                return null;

            return this.m_PlaylistMap[UUID];
        }

        /// <summary>
        /// A playlist that any timeslot child of the owning Schedule references is left in place.
        /// Otherwise it leaves the map and all its items are removed, which returns their file
        /// content to ContentInfo.
        /// </summary>
        public void RemovePlaylist(Playlist playlist)
        {
            bool isShared = false;
            foreach (TimeSlot ts in m_Owner.TimeslotPool.TimeslotList)
            {
                foreach (TimeslotChild tsc in ts.ChildsCopy)
                {
                    if (tsc.Playlist.UUID == playlist.UUID)
                    {
                        isShared = true;
                        break;
                    }
                }
            }
            if (!isShared)
            {
                this.m_PlaylistMap.Remove(playlist.UUID);
                playlist.RemoveAllPlayitem();
            }
        }

        public void LoadFromXmlNode()
        {
        }

        #endregion
    }

    public class Playlist
    {
        #region Public Properties

        private PlaylistPool m_Owner;
        public PlaylistPool Owner { get { return m_Owner; } }

        public Guid UUID { get { return this.mGuid; } }

        public List<Playitem> PlayitemsCopy { get { return new List<Playitem>(this.mPlayitems); } }

        #endregion

        #region Private Members
        private Guid mGuid = Guid.Empty;

        /// <summary>
        /// Free-form string metadata, such as the "name" key that GetName reads.
        /// </summary>
        private Dictionary<string, string> mMetas = new Dictionary<string, string>();

        /// <summary>
        /// Play order; the indexes used by PlayitemAt, RemovePlayitemAt and MovePlayitemOrder refer
        /// to this list.
        /// </summary>
        private List<Playitem> mPlayitems = new List<Playitem>();
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets Guid.Empty when owner is null and a random Guid otherwise; this constructor does
        /// not add the playlist to the owner's map.
        /// </summary>
        public Playlist(PlaylistPool owner)
        {
            m_Owner = owner;
            mGuid = m_Owner == null ? Guid.Empty : Guid.NewGuid();
        }

        /// <summary>
        /// A uuid in any format that new Guid(string) accepts is kept. Anything else, including
        /// null, throws inside the try and is replaced by a random Guid.
        /// </summary>
        public Playlist(PlaylistPool owner, string uuid)
        {
            m_Owner = owner;
            try
            {
               this.mGuid = new Guid(uuid);
            }
            catch
            {
                this.mGuid = Guid.NewGuid();
            }
        }

        public void SetMetaValue(string name, string value)
        {
            // The indexer assignment adds a missing key or overwrites an existing one.
            try { this.mMetas[name] = value; }
            catch { this.mMetas.Add(name, value); }
        }
        public string GetMetaValue(string name)
        {
            // A missing key throws KeyNotFoundException, which turns into an empty string, so an
            // unset meta and one set to "" look the same.
            try { return this.mMetas[name]; }
            catch { return string.Empty; }
        }
        public Dictionary<string, string> GetMetas()
        {
            // Returns the live dictionary, not a copy; changes made through it change this
            // playlist's metadata.
            return this.mMetas;
        }

        public string GetName()
        {
            return this.GetMetaValue("name");
        }

        /// <summary>
        /// Copies an item into this playlist by building a new item and copying its settings. A
        /// file item goes through AddPlayitem(string), so the new type comes from the extension and
        /// the content is registered again; any other item goes through AddPlayitem(PlayitemType).
        /// Returns null, with nothing copied, when no new item can be made.
        /// </summary>
        public Playitem AddPlayitem(Playitem playitem)
        {
            if (playitem.IsFilePlayitem)
            {
                Playitem newPlayitem = AddPlayitem(((FilePlayitem)playitem).Content.FilePath);
                if (newPlayitem == null)
                    return null;
                foreach (var itr in playitem.GetMetas())
                    newPlayitem.SetMetaValue(itr.Key,itr.Value);
                newPlayitem.Duration = playitem.Duration;
                // Audio and Widget file items are not listed here, so they keep only the metas and
                // duration copied above.
                switch (playitem.Type)
                {
                    case PlayitemType.Image:
                        ((ImagePlayitem)newPlayitem).DisplayMode = ((ImagePlayitem)playitem).DisplayMode;
                        ((ImagePlayitem)newPlayitem).Transition.Type = ((ImagePlayitem)playitem).Transition.Type;
                        ((ImagePlayitem)newPlayitem).Transition.ParamInt = ((ImagePlayitem)playitem).Transition.ParamInt;
                        break;
                    case PlayitemType.Video:
                        ((VideoPlayitem)newPlayitem).DisplayMode = ((VideoPlayitem)playitem).DisplayMode;
                        break;
                    case PlayitemType.PPT:
                        ((PPTPlayitem)newPlayitem).DisplayMode = ((PPTPlayitem)playitem).DisplayMode;
                        ((PPTPlayitem)newPlayitem).SlideClickDuration = ((PPTPlayitem)playitem).SlideClickDuration;
                        break;
                    // Unlike the non-file branch below, Text is not copied here.
                    case PlayitemType.Text:
                        ((TextPlayitem)newPlayitem).Effect = ((TextPlayitem)playitem).Effect;
                        ((TextPlayitem)newPlayitem).FontFamily = ((TextPlayitem)playitem).FontFamily;
                        ((TextPlayitem)newPlayitem).Foreground = ((TextPlayitem)playitem).Foreground;
                        ((TextPlayitem)newPlayitem).Background = ((TextPlayitem)playitem).Background;
                        ((TextPlayitem)newPlayitem).Speed = ((TextPlayitem)playitem).Speed;
                        break; 
                }
                return newPlayitem;
            }
            else
            {
                Playitem newPlayitem = AddPlayitem(playitem.Type);
                if (newPlayitem == null)
                    return null;
                foreach (var itr in playitem.GetMetas())
                    newPlayitem.SetMetaValue(itr.Key, itr.Value);
                newPlayitem.Duration = playitem.Duration;
                // Types not listed here get only the metas and duration copied above.
                switch (playitem.Type)
                {
                    case PlayitemType.Text:
                        ((TextPlayitem)newPlayitem).Effect = ((TextPlayitem)playitem).Effect;
                        ((TextPlayitem)newPlayitem).FontFamily = ((TextPlayitem)playitem).FontFamily;
                        ((TextPlayitem)newPlayitem).Foreground = ((TextPlayitem)playitem).Foreground;
                        ((TextPlayitem)newPlayitem).Background = ((TextPlayitem)playitem).Background;
                        ((TextPlayitem)newPlayitem).Speed = ((TextPlayitem)playitem).Speed;
                        ((TextPlayitem)newPlayitem).Text = ((TextPlayitem)playitem).Text; 
                        break;
                    case PlayitemType.Internal:
                        ((InternalPlayitem)newPlayitem).InternalPlayitemType = ((InternalPlayitem)playitem).InternalPlayitemType;
                        ((InternalPlayitem)newPlayitem).TypeId = ((InternalPlayitem)playitem).TypeId;
                        break;
                    case PlayitemType.VideoInput:
                        ((VideoInputPlayitem)newPlayitem).DisplayMode = ((VideoInputPlayitem)playitem).DisplayMode;
                        break;
                }
                return newPlayitem;
            }   
        }

        /// <summary>
        /// Returns null and adds nothing when the path has no extension, when no filter lists the
        /// extension, or when AddContent returns null. The extension is lowercased first, so
        /// "Clip.MP4" is tested as ".mp4".
        /// </summary>
        public Playitem AddPlayitem(string path)
        {
            Playitem newPlayitem = null;
            string ext = System.IO.Path.GetExtension(path).ToLower();
            if (ext.Length > 0)
            {
                // The first matching filter wins, checked in the order video, image, text, PPT,
                // audio, widget.
                if (_filter_has(VideoPlayitem.OpenFileFilter, ext))
                {
                    // Owner.Owner is the Schedule that owns this playlist's pool; its ContentInfo
                    // gets the path before the null check below.
                    newPlayitem = new VideoPlayitem(this);
                    ((VideoPlayitem)newPlayitem).Content = this.Owner.Owner.ContentInfo.AddContent(path);
                }


                else if (_filter_has(ImagePlayitem.OpenFileFilter, ext))
                {
                    newPlayitem = new ImagePlayitem(this);
                    ((ImagePlayitem)newPlayitem).Content = this.Owner.Owner.ContentInfo.AddContent(path);
                }

                else if (_filter_has(TextPlayitem.OpenFileFilter, ext))
                {
                    newPlayitem = new TextPlayitem(this);
                    ((TextPlayitem)newPlayitem).Content = this.Owner.Owner.ContentInfo.AddContent(path);
                }
                else if (_filter_has(PPTPlayitem.OpenFileFilter(true), ext))
                {
                    newPlayitem = new PPTPlayitem(this);
                    ((PPTPlayitem)newPlayitem).Content = this.Owner.Owner.ContentInfo.AddContent(path);
                }
                else if (_filter_has(AudioPlayitem.OpenFileFilter, ext))
                {
                    newPlayitem = new AudioPlayitem(this);
                    ((AudioPlayitem)newPlayitem).Content = this.Owner.Owner.ContentInfo.AddContent(path);
                }
                else if (_filter_has(WidgetPlayitem.OpenFileFilter, ext))
                {
                    newPlayitem = new WidgetPlayitem(this);
                    ((WidgetPlayitem)newPlayitem).Content = this.Owner.Owner.ContentInfo.AddContent(path);
                }
                // A file item whose content could not be added is dropped before it reaches the
                // list.
                FilePlayitem addedFile = newPlayitem as FilePlayitem;
                if (addedFile != null && addedFile.Content == null)
                    newPlayitem = null;
                if (newPlayitem != null)
                    this.mPlayitems.Add(newPlayitem);
            }
            return newPlayitem;
        }

        /// <summary>
        /// Builds an empty item of the given type with no content. A type not in the switch returns
        /// null and adds nothing.
        /// </summary>
        public Playitem AddPlayitem(PlayitemType type)
        {
            Playitem newPlayitem = null;
            switch (type)
            {
                case PlayitemType.Video:
                    newPlayitem = new VideoPlayitem(this);
                    break;
                case PlayitemType.Image:
                    newPlayitem = new ImagePlayitem(this);
                    break;
                case PlayitemType.PPT:
                    newPlayitem = new PPTPlayitem(this);
                    break;
                case PlayitemType.Text:
                    newPlayitem = new TextPlayitem(this);
                    break;
                case PlayitemType.Internal:
                    newPlayitem = new InternalPlayitem(this);
                    break;
                case PlayitemType.Audio:
                    newPlayitem = new AudioPlayitem(this);
                    break;
                case PlayitemType.VideoInput:
                    newPlayitem = new VideoInputPlayitem(this);
                    break;
                case PlayitemType.Widget:
                    newPlayitem = new WidgetPlayitem(this);
                    break;
            }
            if (newPlayitem != null)
                this.mPlayitems.Add(newPlayitem);
            return newPlayitem;
        }

        /// <summary>
        /// Matches a whole pattern of a filter such as "*.mpg;*.mp4", so ".mp" is not taken for
        /// ".mp4".
        /// </summary>
        private static bool _filter_has(string filter, string ext)
        {
            // Example: ext ".mp4" becomes "*.mp4" and must equal one split part exactly, including
            // case. Patterns written in upper case therefore never match the lowercased ext from
            // AddPlayitem(string).
            return Array.IndexOf(filter.Split(';'), "*" + ext) >= 0;
        }

        /// <summary>
        /// An out-of-range index is ignored. The content is read before RemoveAt, because after it
        /// the index points at the next item. The content goes to RemoveContent only after the item
        /// has left the list.
        /// </summary>
        public void RemovePlayitemAt(int index)
        {
            if (index < 0 || index >= this.mPlayitems.Count)
                return;
            
            FilePlayitem fp = this.mPlayitems[index] as FilePlayitem;
            Content content = null;
            if (fp != null)
                content = fp.Content;
            this.mPlayitems.RemoveAt(index);

            if (content != null)
                m_Owner.Owner.ContentInfo.RemoveContent(content);
        }

        public void RemoveAllPlayitem()
        {
            while (this.mPlayitems.Count > 0)
            {
                // Always removes index 0, so each removal goes through RemovePlayitemAt and
                // releases its file content.
                RemovePlayitemAt(0);
            }
        }

        public Playitem PlayitemAt(int index)
        {
            // An out-of-range index gives null instead of throwing.
            if (index < 0 || index >= mPlayitems.Count)
                return null;
            return this.mPlayitems[index];
        }

        /// <summary>
        /// Indexes are not checked, so both must be valid, and targetIndex counts within the list
        /// after the item is taken out. Example: [A,B,C] moving 0 to 2 gives [B,C], then [B,C,A];
        /// moving 2 to 0 gives [C,A,B].
        /// </summary>
        public void MovePlayitemOrder(int sourceIndex, int targetIndex)
        {
            Playitem temp = mPlayitems[sourceIndex];
            mPlayitems.Remove(temp);
            mPlayitems.Insert(targetIndex, temp);
        }
        #endregion
    }
}
