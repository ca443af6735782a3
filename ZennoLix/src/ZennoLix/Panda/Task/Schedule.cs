/*
 * Reads and writes a display schedule as namespaced XML, either plain or gzip-compressed. The
 * schedule holds document metadata, layouts with regions, a content library, playlists of typed
 * play items, and timeslots. Schedule owns four pools and replaces them in Reset, which both the
 * constructor and LoadFile call, so every load starts from empty state. SaveFile walks the pools
 * and writes the sections in a fixed order. LoadFile reads them back in the same order, because
 * later sections refer to earlier ones by GUID: items refer to content, and timeslots to layouts,
 * playlists and regions. Clone and compressed saving both go through a temporary plain XML file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Linq.Expressions;
using System.Xml;
using System.IO;
using System.IO.Compression;
using System.Globalization;

namespace ZennoLix.Panda.Task
{
    #region Schedule
    public class Schedule
    {
        /// <summary>
        /// Plain is the XML text; Compressed is the same text in a gzip stream, as task files are
        /// saved.
        /// </summary>
        public enum FormatType { Plain, Compressed }

        /// <summary>
        /// Document-level name/value pairs, written as meta children of the document element and
        /// restored by LoadFile through SetMetaValue.
        /// </summary>
        private Dictionary<String, String> m_Metas = new Dictionary<String, String>();
        /// <summary>
        /// Calling Reset here means the pool properties are non-null from the moment a Schedule
        /// exists.
        /// </summary>
        public Schedule()
        {
            Reset();
        }
        /// <summary>
        /// Replaces the meta dictionary and all four pools with new empty instances, each pool
        /// given this schedule as its owner. Objects taken from the old pools are not moved over,
        /// so after Reset they no longer belong to this schedule. LoadFile relies on this to
        /// rebuild from nothing.
        /// </summary>
        public void Reset()
        {
            m_Metas = new Dictionary<String, String>();
            m_ContentInfo = new ContentLibrary(this);
            m_TimeslotPool = new TimeslotPool(this);
            m_PlaylistPool = new PlaylistPool(this);
            m_LayoutPool = new LayoutPool(this);


        }
        /// <summary>
        /// A deep copy made through the file format, so every id stays the same in the copy.
        /// </summary>
        public Schedule Clone()
        {
            string temp = Path.GetTempFileName();
            try
            {
                Schedule clone = new Schedule();
                // Saved with indentation -1, which gives compact output. If either the save or the
                // reload reports failure, null is returned instead of a partly filled clone.
                if (!SaveFile(temp, -1) || !clone.LoadFile(temp))
                    return null;
                return clone;
            }
            finally
            {
                // Runs on every exit from the try block, including the null return, so the
                // temporary file is removed whether or not cloning worked.
                File.Delete(temp);
            }
        }
        /// <summary>
        /// Plain delegates to the int overload with an indentation of two. Compressed first writes
        /// compact XML to a temporary file, then streams that file through gzip into path, creating
        /// or overwriting it. Any exception during compression returns false, and the temporary
        /// file is deleted in every case.
        /// </summary>
        public bool SaveFile(string path, FormatType format)
        {
            if (format == FormatType.Plain)
                return SaveFile(path, 2);

            string temp = Path.GetTempFileName();
            try
            {
                if (!SaveFile(temp, -1))
                    return false;
                // The usings dispose in reverse order, so the gzip stream is finished before the
                // target file closes. The output then starts with the two gzip header bytes that
                // LoadFile checks for.
                using (FileStream plain = File.OpenRead(temp))
                using (FileStream file = File.Create(path))
                using (GZipStream zip = new GZipStream(file, CompressionMode.Compress))
                {
                    plain.CopyTo(zip);
                }
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                File.Delete(temp);
            }
        }
        #region External Properties
        /// <summary>
        /// All four pool properties are read-only, but Reset and LoadFile swap in new instances, so
        /// callers should read them again after a load rather than keep an earlier reference.
        /// </summary>
        public LayoutPool LayoutPool
        {
            get { return m_LayoutPool; }
        }
        private LayoutPool m_LayoutPool;

        public ContentLibrary ContentInfo
        {
            get{ return m_ContentInfo; }
        }
        private ContentLibrary m_ContentInfo;

        public PlaylistPool PlaylistPool
        {
            get { return m_PlaylistPool; }
        }
        private PlaylistPool m_PlaylistPool;

        public TimeslotPool TimeslotPool
        {
            get { return m_TimeslotPool; }
        }
        private TimeslotPool m_TimeslotPool;
        #endregion

        #region Xml Parsing Engine
        // xml string constant
        private const string c_XmlNs = "urn:schemas-britedex-org:fenraria-1-0";
        // value string
        private const string c_XmlStr_Id = "id";
        /// <summary>
        /// These names are used by both SaveFile and LoadFile. Renaming one changes the format on
        /// both sides at once, and files already written with the old name would then no longer
        /// match the reader.
        /// </summary>
        private const string c_XmlStr_Meta = "meta";
        private const string c_XmlStr_Name = "name";
        private const string c_XmlStr_Value = "value";
        private const string c_XmlStr_Root = "root";
        private const string c_XmlStr_Document = "document";
        private const string c_XmlStr_Layout = "layout";
        private const string c_XmlStr_Region = "region";
        private const string c_XmlStr_Width = "width";
        private const string c_XmlStr_Height = "height";
        private const string c_XmlStr_Left = "left";
        private const string c_XmlStr_Top = "top";
        private const string c_XmlStr_ContentInfo = "contentInfo";
        private const string c_XmlStr_PlaylistInfo = "playlistInfo";
        private const string c_XmlStr_Schedule = "schedule";
        private const string c_XmlStr_Content = "content";
        private const string c_XmlStr_Duration = "dur";
        private const string c_XmlStr_Playlist = "playlist";
        private const string c_XmlStr_Timeslot = "timeslot";
        // time value : xx:xx:xx
        private const string c_XmlStr_BeginTime = "beginTime";
        private const string c_XmlStr_EndTime = "endTime";
        /// <summary>
        /// Writes the whole schedule to path as UTF-8 XML. It returns false only when the
        /// XmlTextWriter cannot be created; exceptions raised later are not caught here. A negative
        /// indentation gives compact output, while zero or more turns on indented formatting with
        /// that many indent characters, e.g. 2 for FormatType.Plain. The sections follow in the
        /// order document, layoutInfo, contentInfo, playlistInfo, schedule.
        /// </summary>
        public bool SaveFile(string path, int indentation)
        {
            // Every negative value collapses to -1, so the single check below decides whether
            // formatting is switched on.
            if (indentation < 0)
            {
                indentation = -1;
            }

            XmlTextWriter xml_file;
            try
            {
                xml_file = new XmlTextWriter(path, System.Text.Encoding.UTF8);
            }
            catch
            {
                return false;
            }

            if (indentation > -1)
            {
                xml_file.Formatting = Formatting.Indented;
                xml_file.Indentation = indentation;
            }
            // head
            xml_file.WriteStartDocument();
            // Only the root is given the namespace explicitly. The section elements below are
            // written without one, so they fall into the root's default namespace, which is where
            // LoadFile's "ad:" XPath queries look for them.
            xml_file.WriteStartElement(c_XmlStr_Root, c_XmlNs);

            // document
            xml_file.WriteStartElement(c_XmlStr_Document);
            foreach (KeyValuePair<String, String> kvPair in m_Metas)
            {
                insert_xml_element_meta(xml_file, kvPair.Key, kvPair.Value);
            }
            xml_file.WriteEndElement();

            // layoutInfo
            xml_file.WriteStartElement("layoutInfo");
            // Each layout writes its size and rotation, then one region element per region with
            // position, size, stacking order, sound level and metas.
            foreach (Layout layout in m_LayoutPool.Layouts)
            {
                xml_file.WriteStartElement(c_XmlStr_Layout);
                xml_file.WriteAttributeString(c_XmlStr_Id, layout.UUID.ToString());
                xml_file.WriteAttributeString(c_XmlStr_Width, layout.Size.Width.ToString());
                xml_file.WriteAttributeString(c_XmlStr_Height, layout.Size.Height.ToString());
                xml_file.WriteAttributeString("screenRotation", layout.ScreenRotation.ToString());
                foreach (Region region in layout.Regions)
                {
                    xml_file.WriteStartElement(c_XmlStr_Region);
                    xml_file.WriteAttributeString(c_XmlStr_Id, region.UUID.ToString());
                    xml_file.WriteAttributeString(c_XmlStr_Left, region.Location.X.ToString());
                    xml_file.WriteAttributeString(c_XmlStr_Top, region.Location.Y.ToString());
                    xml_file.WriteAttributeString(c_XmlStr_Width, region.Size.Width.ToString());
                    xml_file.WriteAttributeString(c_XmlStr_Height, region.Size.Height.ToString());
                    xml_file.WriteAttributeString("z-index", region.ZIndex.ToString());
                    // Invariant culture writes fractional sound levels with a dot on every locale,
                    // matching the invariant parse in _get_xnode_double on load.
                    xml_file.WriteAttributeString("soundLevel", region.SoundLevel.ToString(CultureInfo.InvariantCulture));
                    foreach (KeyValuePair<String, String> kvPair in region.Metas)
                    {
                        insert_xml_element_meta(xml_file, kvPair.Key, kvPair.Value);
                    }
                    xml_file.WriteEndElement();
                }
                xml_file.WriteEndElement();
            }
            xml_file.WriteEndElement();

            // contentInfo
            xml_file.WriteStartElement(c_XmlStr_ContentInfo);
            foreach (KeyValuePair<string, Content> kvPair in m_ContentInfo.GetAllContents())
            {
                xml_file.WriteStartElement(c_XmlStr_Content);
                xml_file.WriteAttributeString(c_XmlStr_Id, kvPair.Value.UUID);
                // If reading FilePath throws, the src attribute is left out but the content
                // element is still written. LoadFile then registers that content by id alone.
                try
                {
                    xml_file.WriteAttributeString("src", kvPair.Value.FilePath);
                }
                catch
                {
                }
                foreach (KeyValuePair<string, string> kvPair2 in kvPair.Value.GetMetas())
                {
                    insert_xml_element_meta(xml_file, kvPair2.Key, kvPair2.Value);
                }
                xml_file.WriteEndElement();
            }
            xml_file.WriteEndElement();

            // playlistInfo
            xml_file.WriteStartElement(c_XmlStr_PlaylistInfo);
            foreach (Playlist playlist in m_PlaylistPool.PlaylistsCopy)
            {
                xml_file.WriteStartElement(c_XmlStr_Playlist);
                xml_file.WriteAttributeString(c_XmlStr_Id, playlist.UUID.ToString());
                foreach (KeyValuePair<String, String> kvPair in playlist.GetMetas())
                {
                    insert_xml_element_meta(xml_file, kvPair.Key, kvPair.Value);
                }
                foreach (Playitem playitem in playlist.PlayitemsCopy)
                {
                    // Each item type gets its own element name and attribute set. Optional values
                    // equal to the type's null sentinel are omitted, and on load a missing
                    // attribute gives back that same sentinel, so the value survives a round trip.
                    // A type not listed in this switch produces no element.
                    switch (playitem.Type)
                    {
                        case PlayitemType.Video:
                            VideoPlayitem video = playitem as VideoPlayitem;
                            xml_file.WriteStartElement("video");
                            xml_file.WriteAttributeString(c_XmlStr_Content, video.Content.UUID);
                            if (video.Duration != VideoPlayitem.NullDuration)
                                xml_file.WriteAttributeString(c_XmlStr_Duration, video.Duration.ToString());
                            xml_file.WriteAttributeString("displayMode", video.DisplayMode.ToString());
                            insert_xml_element_metas(xml_file, playitem.GetMetas());
                            xml_file.WriteEndElement();
                            break;
                        case PlayitemType.Image:
                            ImagePlayitem image = playitem as ImagePlayitem;
                            xml_file.WriteStartElement("img");
                            xml_file.WriteAttributeString(c_XmlStr_Content, image.Content.UUID);
                            if (image.Duration != ImagePlayitem.NullDuration)
                                xml_file.WriteAttributeString(c_XmlStr_Duration, image.Duration.ToString());
                            xml_file.WriteAttributeString("displayMode", image.DisplayMode.ToString());
                            xml_file.WriteAttributeString("transition", image.Transition.Type.ToString());
                            if (image.Transition.ParamInt != ImageTransition.NullParamInt)
                                xml_file.WriteAttributeString("transitionParamInt", image.Transition.ParamInt.ToString());
                            insert_xml_element_metas(xml_file, playitem.GetMetas());
                            xml_file.WriteEndElement();
                            break;
                        case PlayitemType.Text:
                            TextPlayitem text = playitem as TextPlayitem;
                            xml_file.WriteStartElement("text");
                            if (text.Content != null)
                                xml_file.WriteAttributeString(c_XmlStr_Content, text.Content.UUID);
                            else
                                xml_file.WriteAttributeString("text", text.Text);
                            // Colors are written as #AARRGGBB with two uppercase hex digits per
                            // channel, alpha first. For example, opaque white becomes #FFFFFFFF
                            // and fully transparent black becomes #00000000.
                            xml_file.WriteAttributeString("foregroundColor",
                                "#" + text.Foreground.A.ToString("X2")
                                    + text.Foreground.R.ToString("X2")
                                    + text.Foreground.G.ToString("X2")
                                    + text.Foreground.B.ToString("X2")
                                );
                            xml_file.WriteAttributeString("backgroundColor",
                                "#" + text.Background.A.ToString("X2")
                                    + text.Background.R.ToString("X2")
                                    + text.Background.G.ToString("X2")
                                    + text.Background.B.ToString("X2")
                                );
                            xml_file.WriteAttributeString("effect", text.Effect.ToString());
                            xml_file.WriteAttributeString("speed", text.Speed.ToString());
                            // A duration of int.MaxValue is also left out, so such an item reloads
                            // with TextPlayitem.NullDuration.
                            if (text.Duration != TextPlayitem.NullDuration
                                && text.Duration < int.MaxValue)
                                xml_file.WriteAttributeString(c_XmlStr_Duration, text.Duration.ToString());
                            insert_xml_element_metas(xml_file, playitem.GetMetas());
                            xml_file.WriteEndElement();
                            break;
                        case PlayitemType.PPT:
                            PPTPlayitem ppt = playitem as PPTPlayitem;
                            xml_file.WriteStartElement("ppt");
                            xml_file.WriteAttributeString(c_XmlStr_Content, ppt.Content.UUID);
                            if (ppt.SlideClickDuration != PPTPlayitem.NullSlideClickDuration)
                                xml_file.WriteAttributeString("slideClickDuration", ppt.SlideClickDuration.ToString());
                            xml_file.WriteAttributeString("displayMode", ppt.DisplayMode.ToString());
                            insert_xml_element_metas(xml_file, playitem.GetMetas());
                            xml_file.WriteEndElement();
                            break;
                        case PlayitemType.Internal:
                            InternalPlayitem intern = playitem as InternalPlayitem;
                            xml_file.WriteStartElement("internal");
                            xml_file.WriteAttributeString("type", intern.InternalPlayitemType.ToString());
                            // An empty TypeId is not written, and LoadFile sets TypeId only when
                            // the attribute is present, so the empty value round-trips.
                            if (intern.TypeId != Guid.Empty)
                                xml_file.WriteAttributeString("typeId", intern.TypeId.ToString());
                            if (intern.Duration != Playitem.NullDuration)
                                xml_file.WriteAttributeString(c_XmlStr_Duration, intern.Duration.ToString());
                            insert_xml_element_metas(xml_file, playitem.GetMetas());
                            xml_file.WriteEndElement();
                            break;
                        case PlayitemType.Audio:
                        case PlayitemType.Widget:
                            FilePlayitem file = playitem as FilePlayitem;
                            // Audio and widget items share FilePlayitem handling and differ only
                            // in element name, which LoadFile maps back to the item type.
                            xml_file.WriteStartElement(playitem.Type == PlayitemType.Audio ? "audio" : "widget");
                            xml_file.WriteAttributeString(c_XmlStr_Content, file.Content.UUID);
                            if (file.Duration != Playitem.NullDuration)
                                xml_file.WriteAttributeString(c_XmlStr_Duration, file.Duration.ToString());
                            insert_xml_element_metas(xml_file, playitem.GetMetas());
                            xml_file.WriteEndElement();
                            break;
                        case PlayitemType.VideoInput:
                            VideoInputPlayitem input = playitem as VideoInputPlayitem;
                            xml_file.WriteStartElement("videoInput");
                            if (input.Duration != Playitem.NullDuration)
                                xml_file.WriteAttributeString(c_XmlStr_Duration, input.Duration.ToString());
                            xml_file.WriteAttributeString("displayMode", input.DisplayMode.ToString());
                            insert_xml_element_metas(xml_file, playitem.GetMetas());
                            xml_file.WriteEndElement();
                            break;
                    }
                }

                xml_file.WriteEndElement();
            }
            xml_file.WriteEndElement();

            // schedule
            xml_file.WriteStartElement(c_XmlStr_Schedule);
            // A fixed value; LoadFile never reads this attribute back.
            xml_file.WriteAttributeString("target", "display:0");
            foreach (TimeSlot timeslot in m_TimeslotPool.TimeslotList)
            {
                xml_file.WriteStartElement(c_XmlStr_Timeslot);
                // Hours come from Math.Floor(TotalHours) rather than Hours, so a span of a day or
                // more keeps its full hour count. A one-day span is written 24:00:00 instead of
                // 00:00:00, and 1 h 30 min 5 s gives 01:30:05.
                xml_file.WriteAttributeString(c_XmlStr_BeginTime,
                    Math.Floor(timeslot.StartTime.TotalHours).ToString("00")
                    + ":" + timeslot.StartTime.Minutes.ToString("00")
                    + ":" + timeslot.StartTime.Seconds.ToString("00")
                    );
                xml_file.WriteAttributeString(c_XmlStr_EndTime,
                    Math.Floor(timeslot.EndTime.TotalHours).ToString("00")
                    + ":" + timeslot.EndTime.Minutes.ToString("00")
                    + ":" + timeslot.EndTime.Seconds.ToString("00")
                    );
                // A single weekday is written when begin and end match; otherwise a begin-end
                // range such as "MON-FRI".
                if (timeslot.BeginWeekday == timeslot.EndWeekday)
                    xml_file.WriteAttributeString("days", timeslot.BeginWeekday);
                else
                    xml_file.WriteAttributeString("days", timeslot.BeginWeekday + "-" + timeslot.EndWeekday);
                xml_file.WriteAttributeString(c_XmlStr_Layout, timeslot.Layout.UUID.ToString());
                xml_file.WriteAttributeString(c_XmlStr_Id, timeslot.UUID.ToString());
                xml_file.WriteAttributeString("mode", timeslot.Mode.ToString());
                xml_file.WriteAttributeString("neonLightingMode", timeslot.NeonLightingMode.ToString());
                foreach (KeyValuePair<String, String> kvPair in timeslot.Metas)
                {
                    insert_xml_element_meta(xml_file, kvPair.Key, kvPair.Value);
                }
                // Each child points to a playlist and a region by id. LoadFile resolves these
                // against the loaded playlists and the timeslot's own layout.
                foreach (TimeslotChild timeslotChild in timeslot.ChildsCopy)
                {
                    xml_file.WriteStartElement("play");
                    xml_file.WriteAttributeString(c_XmlStr_Playlist, timeslotChild.Playlist.UUID.ToString());
                    xml_file.WriteAttributeString("defaultRegion", timeslotChild.Region.UUID.ToString());
                    xml_file.WriteAttributeString("beginGpio", timeslotChild.BeginGpio.ToString());
                    xml_file.WriteEndElement();
                }
                xml_file.WriteEndElement();
            }
            xml_file.WriteEndElement();

            // tail
            xml_file.WriteEndDocument();
            // Close flushes the buffered XML to disk, which Clone and the compressed SaveFile
            // depend on before they read the file back.
            xml_file.Close();
            return true;
        }
        /// <summary>
        /// Clears the schedule with Reset, reads path as plain or gzip XML, and rebuilds the pools
        /// section by section. It returns false if the file cannot be opened or parsed, or if the
        /// document, contentInfo, playlistInfo or schedule section is missing. Everything loaded
        /// before such a check stays in the schedule. layoutInfo may be absent, and ids from the
        /// file are kept.
        /// </summary>
        public bool LoadFile(string path)
        {
            Reset();

            // access xml document
            var xml_document = new XmlDocument();
            // With no resolver, DTDs and external entities referenced by the file are not fetched.
            xml_document.XmlResolver = null;
            // Folder under the user's Documents folder, used to resolve content src values that
            // are bare file names.
            string m_stdResMediaContentsFolder = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Digital Signage");
            try
            {
                // A task file is the XML in a gzip stream; a template is the plain XML.
                using (FileStream file = File.OpenRead(path))
                {
                    // 0x1F 0x8B are the gzip magic bytes. If the first byte does not match, the
                    // second is not read. Position is reset either way so the parser sees the
                    // stream from its start. An empty file reads as plain, and the parse failure
                    // returns false.
                    bool compressed = file.ReadByte() == 0x1F && file.ReadByte() == 0x8B;
                    file.Position = 0;
                    if (compressed)
                    {
                        using (GZipStream zip = new GZipStream(file, CompressionMode.Decompress))
                            xml_document.Load(zip);
                    }
                    else
                        xml_document.Load(file);
                }
            }
            catch
            {
                return false;
            }
            var xmlnsManager = new XmlNamespaceManager(xml_document.NameTable);
            xmlnsManager.AddNamespace("ad", c_XmlNs);
            // root
            var xml_root = xml_document.SelectSingleNode("//ad:document", xmlnsManager);
            // The document element is required. Only its meta children with a non-empty name are
            // kept, and because SetMetaValue overwrites, a repeated name keeps its last value.
            if (xml_root == null) return false;
            // meta
            foreach (XmlNode xml_meta in xml_root)
            {
                if (xml_meta.Name == c_XmlStr_Meta)
                {
                    string name = _get_xnode_attribute(xml_meta, c_XmlStr_Name);
                    if (name.Length > 0)
                    {
                        SetMetaValue(name, _get_xnode_attribute(xml_meta, c_XmlStr_Value));
                    }
                }
            }

            // layoutInfo
            var xml_layoutInfo = xml_document.SelectSingleNode("//ad:layoutInfo", xmlnsManager);
            if (xml_layoutInfo != null)
            {
                foreach (XmlNode xml_layout in xml_layoutInfo)
                {
                    if (xml_layout.Name == c_XmlStr_Layout)
                    {
                        // The layout is registered under the GUID from the file. Width and height
                        // are parsed directly, with no fallback.
                        Layout layout = m_LayoutPool.RegisterLayout(
                            new Guid(_get_xnode_attribute(xml_layout, c_XmlStr_Id))
                            );
                        layout.Size = new System.Drawing.Size(
                            int.Parse(_get_xnode_attribute(xml_layout, c_XmlStr_Width)),
                            int.Parse(_get_xnode_attribute(xml_layout, c_XmlStr_Height))
                            );
                        // screenRotation falls back to 0 when it is missing or not an integer.
                        layout.ScreenRotation = _get_xnode_int(xml_layout, "screenRotation", 0);
                        foreach (XmlNode xml_region in xml_layout)
                        {
                            if (xml_region.Name == c_XmlStr_Region)
                            {
                                // Missing or empty region geometry falls back to a 1280x720 region
                                // at 0,0.
                                string left = _get_xnode_attribute(xml_region, c_XmlStr_Left, "0");
                                string top = _get_xnode_attribute(xml_region, c_XmlStr_Top, "0");
                                string width = _get_xnode_attribute(xml_region, c_XmlStr_Width, "1280");
                                string height = _get_xnode_attribute(xml_region, c_XmlStr_Height, "720");
                                Region region = layout.RegisterRegion(
                                    new Guid(_get_xnode_attribute(xml_region, c_XmlStr_Id)),
                                    int.Parse(left),
                                    int.Parse(top),
                                    int.Parse(width),
                                    int.Parse(height)
                                    );
                                region.ZIndex = _get_xnode_int(xml_region, "z-index", 0);
                                // The default is the region's current level, so a region with no
                                // soundLevel attribute keeps the value it was registered with.
                                region.SoundLevel = _get_xnode_double(xml_region, "soundLevel", region.SoundLevel);
                                // Any child node here with a non-empty name attribute is read as a
                                // meta, whatever its element name. Text and comment nodes have no
                                // attributes, so they read as empty and are skipped.
                                foreach (XmlNode xml_meta in xml_region)
                                {
                                    string name = _get_xnode_attribute(xml_meta, c_XmlStr_Name);
                                    if (name.Length > 0)
                                    {
                                        region.SetMetaValue(name, _get_xnode_attribute(xml_meta, c_XmlStr_Value));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // contentInfo
            var xml_contentInfo = xml_document.SelectSingleNode("//ad:contentInfo", xmlnsManager);
            if (xml_contentInfo == null) return false;
            foreach (XmlNode xml_content in xml_contentInfo)
            {
                // Content entries without an id are skipped.
                string id = _get_xnode_attribute(xml_content, c_XmlStr_Id);
                if (id.Length == 0) continue;
                // Content with this one fixed id is never registered, so items that refer to it
                // find no content when playlists are read below.
                if (id == @"6af6a6d5-f379-48a9-b588-dce8ce000000") continue;
                string filePath = _get_xnode_attribute(xml_content, "src");
                // A src with no directory part, e.g. "clip.mp4", is placed in the Documents media
                // folder. A src that includes a directory is kept as written.
                if (filePath.Length > 0 && Path.GetDirectoryName(filePath).Length == 0)
                {
                    filePath = Path.Combine(m_stdResMediaContentsFolder, filePath);
                }
                Content content;
                if (filePath.Length > 0)
                    content = m_ContentInfo.AddContent(id, filePath);
                else
                    content = m_ContentInfo.AddContent(id);
                // When AddContent returns null, the entry's metas are skipped and the id stays
                // unknown to GetContent.
                if (content != null)
                {
                    foreach (XmlNode xml_meta in xml_content)
                    {
                        if (xml_meta.Name == c_XmlStr_Meta)
                        {
                            string name = _get_xnode_attribute(xml_meta, c_XmlStr_Name);
                            if (name.Length > 0)
                            {
                                content.SetMetaValue(name, _get_xnode_attribute(xml_meta, c_XmlStr_Value));
                            }
                        }
                    }
                }
            }

            // playlistInfo
            var xml_playlistInfo = xml_document.SelectSingleNode("//ad:playlistInfo", xmlnsManager);
            if (xml_playlistInfo == null) return false;
            // Each playlist child with an id becomes a new playlist. Its children are dispatched
            // by element name, and names not matched below are ignored.
            foreach (XmlNode xml_playlist in xml_playlistInfo)
            {
                string id = _get_xnode_attribute(xml_playlist, c_XmlStr_Id);
                if (id.Length == 0) continue;
                Playlist playlist = m_PlaylistPool.NewPlaylist(id);
                foreach (XmlNode xml_node in xml_playlist)
                {
                    if (xml_node.Name == c_XmlStr_Meta)
                    {
                        string name = _get_xnode_attribute(xml_node, c_XmlStr_Name);
                        if (name.Length > 0)
                        {
                            playlist.SetMetaValue(name, _get_xnode_attribute(xml_node, c_XmlStr_Value));
                        }
                    }
                    else if (xml_node.Name == "play")
                    {
                        // Older "play" entries carry a content id and an optional dur; an absent
                        // or invalid dur gives -1, and the > -1 checks below then skip it. A known
                        // content becomes an item built from its file path, and the returned
                        // item's Type decides whether dur sets Duration (video, image) or
                        // SlideClickDuration (PPT). An unknown content id instead adds an internal
                        // item of type VideOff.
                        int duration = _get_xnode_dur(xml_node, c_XmlStr_Duration, -1);
                        string contentUUID = _get_xnode_attribute(xml_node, c_XmlStr_Content);
                        Content content = m_ContentInfo.GetContent(contentUUID);
                        if (content != null)
                        {
                            Playitem playitem = playlist.AddPlayitem(content.FilePath);
                            if (playitem == null) continue;
                            switch (playitem.Type)
                            {
                                case PlayitemType.Video:
                                    if (duration > -1)
                                        (playitem as VideoPlayitem).Duration = duration;
                                    break;
                                case PlayitemType.Image:
                                    if (duration > -1)
                                        (playitem as ImagePlayitem).Duration = duration;
                                    break;
                                case PlayitemType.PPT:
                                    if (duration > -1)
                                        (playitem as PPTPlayitem).SlideClickDuration = duration;
                                    break;
                            }
                        }
                        else
                        {
                            // Must be internal
                            Playitem intern = playlist.AddPlayitem(PlayitemType.Internal);
                            (intern as InternalPlayitem).InternalPlayitemType = InternalPlayitemType.VideOff;
                        }
                    }
                    else if (xml_node.Name == "video")
                    {
                        // A video element whose content id is not in the library is dropped
                        // entirely; the same holds for img, ppt, audio and widget below.
                        string contentUUID = _get_xnode_attribute(xml_node, c_XmlStr_Content);
                        Content content = m_ContentInfo.GetContent(contentUUID);
                        if (content != null)
                        {
                            VideoPlayitem video = (VideoPlayitem)playlist.AddPlayitem(PlayitemType.Video);
                            video.Content = content;
                            video.Duration = _get_xnode_dur(xml_node, c_XmlStr_Duration, VideoPlayitem.NullDuration);
                            video.DisplayMode = (DisplayMode)_get_xnode_enum(
                                xml_node, "displayMode", typeof(DisplayMode), VideoPlayitem.DefaultDisplayMode
                                );
                            read_xml_element_metas(xml_node, video);
                        }
                    }
                    else if (xml_node.Name == "img")
                    {
                        string contentUUID = _get_xnode_attribute(xml_node, c_XmlStr_Content);
                        Content content = m_ContentInfo.GetContent(contentUUID);
                        if (content != null)
                        {
                            ImagePlayitem image = (ImagePlayitem)playlist.AddPlayitem(PlayitemType.Image);
                            image.Content = content;
                            image.Duration = _get_xnode_dur(xml_node, c_XmlStr_Duration, ImagePlayitem.NullDuration);
                            image.DisplayMode = (DisplayMode)_get_xnode_enum(
                                xml_node, "displayMode", typeof(DisplayMode), ImagePlayitem.DefaultDisplayMode
                                );
                            // The transition type and its integer parameter fall back to the
                            // ImageTransition defaults, the parameter to its null sentinel.
                            image.Transition.Type = (TransitionType)_get_xnode_enum(
                                xml_node, "transition", typeof(TransitionType), ImageTransition.DefaultType
                                );
                            image.Transition.ParamInt = _get_xnode_int(xml_node, "transitionParamInt",
                                ImageTransition.NullParamInt);
                            read_xml_element_metas(xml_node, image);
                        }
                    }
                    else if (xml_node.Name == "ppt")
                    {
                        string contentUUID = _get_xnode_attribute(xml_node, c_XmlStr_Content);
                        Content content = m_ContentInfo.GetContent(contentUUID);
                        if (content != null)
                        {
                            PPTPlayitem ppt = (PPTPlayitem)playlist.AddPlayitem(PlayitemType.PPT);
                            ppt.Content = content;
                            ppt.SlideClickDuration = _get_xnode_dur(xml_node, "slideClickDuration", PPTPlayitem.NullSlideClickDuration);
                            // Here the fallback display mode is the value the new PPT item already
                            // has.
                            ppt.DisplayMode = (DisplayMode)_get_xnode_enum(
                                xml_node, "displayMode", typeof(DisplayMode), ppt.DisplayMode
                                );
                            read_xml_element_metas(xml_node, ppt);
                        }
                    }
                    else if (xml_node.Name == "text")
                    {
                        // A text item is always added. It links to library content when the id
                        // resolves, and otherwise takes its literal text from the text attribute.
                        TextPlayitem text = (TextPlayitem)playlist.AddPlayitem(PlayitemType.Text);
                        string contentUUID = _get_xnode_attribute(xml_node, c_XmlStr_Content);
                        Content content = m_ContentInfo.GetContent(contentUUID);
                        if (content != null)
                        {
                            text.Content = content;
                        }
                        else
                        {
                            text.Text = _get_xnode_attribute(xml_node, "text");
                        }
                        // A color string that ColorTranslator.FromHtml rejects with an exception
                        // is replaced by the TextPlayitem default.
                        text.Foreground = _get_xnode_color(xml_node, "foregroundColor", TextPlayitem.DefaultForeground);
                        text.Background = _get_xnode_color(xml_node, "backgroundColor", TextPlayitem.DefaultBackground);
                        text.Effect = (TextEffect)_get_xnode_enum(
                            xml_node, "effect", typeof(TextEffect), TextPlayitem.DefaultEffect
                            );
                        text.Speed = (TextSpeed)_get_xnode_enum(
                            xml_node, "speed", typeof(TextSpeed), TextPlayitem.DefaultSpeed
                            );
                        text.Duration = _get_xnode_dur(xml_node, c_XmlStr_Duration, TextPlayitem.NullDuration);
                        read_xml_element_metas(xml_node, text);
                    }
                    else if (xml_node.Name == "internal")
                    {
                        // The internal type defaults to VideOff, and typeId is parsed as a Guid
                        // only when the attribute is non-empty.
                        InternalPlayitem intern = (InternalPlayitem)playlist.AddPlayitem(PlayitemType.Internal);
                        intern.InternalPlayitemType = (InternalPlayitemType)_get_xnode_enum(
                            xml_node, "type", typeof(InternalPlayitemType), InternalPlayitemType.VideOff
                        );
                        string typeId = _get_xnode_attribute(xml_node, "typeId");
                        if (typeId.Length > 0)
                            intern.TypeId = new Guid(typeId);
                        intern.Duration = _get_xnode_dur(xml_node, c_XmlStr_Duration, Playitem.NullDuration);
                        read_xml_element_metas(xml_node, intern);
                    }
                    else if (xml_node.Name == "audio" || xml_node.Name == "widget")
                    {
                        string contentUUID = _get_xnode_attribute(xml_node, c_XmlStr_Content);
                        Content content = m_ContentInfo.GetContent(contentUUID);
                        if (content != null)
                        {
                            FilePlayitem file = (FilePlayitem)playlist.AddPlayitem(
                                xml_node.Name == "audio" ? PlayitemType.Audio : PlayitemType.Widget);
                            file.Content = content;
                            file.Duration = _get_xnode_dur(xml_node, c_XmlStr_Duration, Playitem.NullDuration);
                            read_xml_element_metas(xml_node, file);
                        }
                    }
                    else if (xml_node.Name == "videoInput")
                    {
                        // Video input needs no content, so this item is always added.
                        VideoInputPlayitem input = (VideoInputPlayitem)playlist.AddPlayitem(PlayitemType.VideoInput);
                        input.Duration = _get_xnode_dur(xml_node, c_XmlStr_Duration, Playitem.NullDuration);
                        input.DisplayMode = (DisplayMode)_get_xnode_enum(
                            xml_node, "displayMode", typeof(DisplayMode), VideoInputPlayitem.DefaultDisplayMode
                            );
                        read_xml_element_metas(xml_node, input);
                    }
                }
            }

            // schedule
            var xml_schedule = xml_document.SelectSingleNode("//ad:schedule", xmlnsManager);
            if (xml_schedule == null) return false;
            foreach (XmlNode xml_timeslot in xml_schedule)
            {
                // A timeslot with no times or days covers the whole week, from 00:00:00 to
                // 24:00:00 on SUN-SAT.
                string beginTime = _get_xnode_attribute(xml_timeslot, c_XmlStr_BeginTime, "00:00:00");
                string endTime = _get_xnode_attribute(xml_timeslot, c_XmlStr_EndTime, "24:00:00");
                string days = _get_xnode_attribute(xml_timeslot, "days", "SUN-SAT");
                string layout_id = _get_xnode_attribute(xml_timeslot, c_XmlStr_Layout);
                // Without a layout attribute a new layout is created, and its id is then resolved
                // through SelectLayout like any other.
                if (layout_id == String.Empty)
                {
                    layout_id = m_LayoutPool.NewLayout().UUID.ToString();
                }
                // days is upper-cased, so "mon-fri" in the file is treated as "MON-FRI".
                TimeSlot timeslot = m_TimeslotPool.NewTimeslot(beginTime, endTime, days.ToUpper(),
                    m_LayoutPool.SelectLayout(new Guid(layout_id)));
                string timeslot_id = _get_xnode_attribute(xml_timeslot, c_XmlStr_Id);
                // The file's id replaces the UUID that NewTimeslot assigned, so references to the
                // timeslot keep matching across save and load.
                if (timeslot_id.Length > 0)
                    timeslot.UUID = new Guid(timeslot_id);
                // Missing or unknown values fall back to Loop mode and Blink lighting.
                timeslot.Mode = (TimeSlotMode)_get_xnode_enum(xml_timeslot, "mode", typeof(TimeSlotMode), TimeSlotMode.Loop);
                timeslot.NeonLightingMode = (NeonLightingMode)_get_xnode_enum(
                    xml_timeslot, "neonLightingMode", typeof(NeonLightingMode), NeonLightingMode.Blink);
                foreach (XmlNode xml_timeslotChild in xml_timeslot)
                {
                    if (xml_timeslotChild.Name == c_XmlStr_Meta)
                    {
                        string name = _get_xnode_attribute(xml_timeslotChild, c_XmlStr_Name);
                        if (name.Length > 0)
                        {
                            timeslot.SetMetaValue(name, _get_xnode_attribute(xml_timeslotChild, c_XmlStr_Value));
                        }
                    }
                    else if (xml_timeslotChild.Name == "play")
                    {
                        // Try all available method
                        if (_get_xnode_attribute(xml_timeslotChild, c_XmlStr_Content).Length > 0)
                        { // Fallback: without region
                            // Here the content attribute is read as a playlist id, and the child
                            // is created without region geometry or a beginGpio value.
                            timeslot.NewChild(this.PlaylistPool.SelectPlaylist(
                                new Guid(_get_xnode_attribute(xml_timeslotChild, c_XmlStr_Content))));
                        }
                        else
                        { // Our method
                            // The region is looked up in this timeslot's layout, and its location
                            // and size are copied into the new child. beginGpio falls back to
                            // Auto.
                            Playlist playlist = m_PlaylistPool.SelectPlaylist(
                                new Guid(_get_xnode_attribute(xml_timeslotChild, c_XmlStr_Playlist)));
                            Region region = timeslot.Layout.SelectRegion(new Guid(_get_xnode_attribute(xml_timeslotChild, "defaultRegion")));
                            TimeslotChild child = timeslot.NewChild(playlist, region.Location.X, region.Location.Y, region.Size.Width, region.Size.Height);
                            child.BeginGpio = (ChannelBeginType)_get_xnode_enum(
                                xml_timeslotChild, "beginGpio", typeof(ChannelBeginType), ChannelBeginType.Auto);
                        }
                    }
                }
            }

            return true;
        }
        // private region
        private void insert_xml_element_metas(XmlTextWriter xml_writer, Dictionary<string, string> metas)
        {
            // Each pair becomes one meta element, in the dictionary's enumeration order.
            foreach (KeyValuePair<string, string> kvPair in metas)
            {
                insert_xml_element_meta(xml_writer, kvPair.Key, kvPair.Value);
            }
        }
        /// <summary>
        /// Only elements named meta with a non-empty name are passed to the item's SetMetaValue;
        /// other children are ignored.
        /// </summary>
        private void read_xml_element_metas(XmlNode xnode, Playitem playitem)
        {
            foreach (XmlNode xml_meta in xnode)
            {
                if (xml_meta.Name == c_XmlStr_Meta)
                {
                    string name = _get_xnode_attribute(xml_meta, c_XmlStr_Name);
                    if (name.Length > 0)
                    {
                        playitem.SetMetaValue(name, _get_xnode_attribute(xml_meta, c_XmlStr_Value));
                    }
                }
            }
        }
        /// <summary>
        /// Writes the name and value attributes that every meta reader in LoadFile looks for.
        /// </summary>
        private void insert_xml_element_meta(XmlTextWriter xml_writer, string name, string value)
        {
            xml_writer.WriteStartElement(c_XmlStr_Meta);
            xml_writer.WriteAttributeString(c_XmlStr_Name, name);
            xml_writer.WriteAttributeString(c_XmlStr_Value, value);
            xml_writer.WriteEndElement();
        }
        /// <summary>
        /// The default applies both when the attribute is missing and when it is present but empty,
        /// e.g. endTime="" reads as "24:00:00".
        /// </summary>
        private string _get_xnode_attribute(XmlNode xnode, string name, string strDefault)
        {
            string res = _get_xnode_attribute(xnode, name);
            if (res != string.Empty) return res;
            else return strDefault;
        }
        /// <summary>
        /// Attributes[name] is null when the attribute is absent, and Attributes itself is null on
        /// non-element nodes such as text or comments. The resulting exception is caught and an
        /// empty string is returned, which is why the loaders can call this on any child node.
        /// </summary>
        private string _get_xnode_attribute(XmlNode xnode, string name)
        {
            string res = string.Empty;
            try
            {
                res = xnode.Attributes[name].Value;
            }
            catch
            {
                res = string.Empty;
            }
            return res;
        }
        /// <summary>
        /// One trailing "s" or "S" is stripped before parsing: "30s" and "30S" give 30, and "15"
        /// gives 15. An empty attribute, "s" alone, or any non-integer such as "1.5s" gives
        /// defaultDuration.
        /// </summary>
        private int _get_xnode_dur(XmlNode xnode, string dur_tag, int defaultDuration)
        {
            try
            {
                string dur_str = _get_xnode_attribute(xnode, dur_tag);
                int dur = defaultDuration;
                if (dur_str.Length > 0)
                {
                    if (dur_str.ToLower()[dur_str.Length - 1] == 's')
                        dur_str = dur_str.Substring(0, dur_str.Length - 1);
                    dur = int.Parse(dur_str);
                }
                return dur;
            }
            catch
            {
                return defaultDuration;
            }
        }
        /// <summary>
        /// An empty or non-integer attribute makes int.Parse throw, and the caught exception yields
        /// defaultInt.
        /// </summary>
        private int _get_xnode_int(XmlNode xnode, string tag, int defaultInt)
        {
            try {
                return int.Parse(_get_xnode_attribute(xnode, tag));
            }
            catch {
                return defaultInt;
            }
        }
        /// <summary>
        /// Parsed with invariant culture, so "0.5" reads as one half on every locale. A missing or
        /// unparsable value yields defaultDouble.
        /// </summary>
        private double _get_xnode_double(XmlNode xnode, string tag, double defaultDouble)
        {
            try {
                return double.Parse(_get_xnode_attribute(xnode, tag), CultureInfo.InvariantCulture);
            }
            catch {
                return defaultDouble;
            }
        }
        /// <summary>
        /// defaultColor is returned only when FromHtml throws on the attribute text.
        /// </summary>
        private System.Drawing.Color _get_xnode_color(XmlNode xnode, string tag, System.Drawing.Color defaultColor)
        {
            try
            {
                return System.Drawing.ColorTranslator.FromHtml(_get_xnode_attribute(xnode, tag));
            }
            catch 
            {
                return defaultColor;
            }
        }
        /// <summary>
        /// Enum.Parse matches member names case-sensitively, which suits the ToString output
        /// SaveFile writes. An empty or unknown name throws and yields the default. The result is
        /// boxed, so callers cast it.
        /// </summary>
        private object _get_xnode_enum(XmlNode xnode, string tag, Type enumType, object defaultEnumValue)
        {
            try
            {
                return Enum.Parse(enumType, _get_xnode_attribute(xnode, tag));
            }
            catch
            {
                return defaultEnumValue;
            }
        }
        #endregion
        #region Meta
        /// <summary>
        /// Indexer assignment adds a new name or overwrites an existing one, so setting the same
        /// name twice keeps the last value.
        /// </summary>
        public void SetMetaValue(String name, String value)
        {
            try
            {
                m_Metas[name] = value;
            }
            catch
            {
                m_Metas.Add(name, value);
            }
        }
        /// <summary>
        /// A missing name returns an empty string, so to callers an absent meta and one with an
        /// empty value look the same.
        /// </summary>
        public String GetMetaValue(String name)
        {
            try
            {
                return m_Metas[name];
            }
            catch
            {
                return string.Empty;
            }
        }
        #endregion
    }
    #endregion
}
