/*
 * Implements LocalExport for XMP players on USB only. All export paths come from MediaRoot: the
 * SMIL folder under it holds the schedule and media, and firmware files sit in the root itself.
 * Set MediaRoot before calling any Get method, because those methods read the derived fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZennoLix.Device;

namespace ZennoLix.FenraRia.DeviceControlDriver
{
    public class XMP_LocalExport : LocalExport
    {
        private ZennoLix.Panda.DeviceType m_DeviceType = ZennoLix.Panda.DeviceType.Unknown;
        /// <summary>
        /// Rejects every type except XMP with an exception, so the value stays Unknown until a
        /// valid value is set.
        /// </summary>
        public override ZennoLix.Panda.DeviceType Device
        {
            get { return m_DeviceType; }
            set
            {
                if (value == ZennoLix.Panda.DeviceType.XMP)
                {
                    m_DeviceType = value;
                    return;
                }
                throw new Exception("Supprt XMP only");
            }
        }


        private ExportMedia m_ExportMedia;
        /// <summary>
        /// Accepts only USB; any other media type throws and leaves the field unchanged.
        /// </summary>
        public override ExportMedia MediaType
        {
            get { return m_ExportMedia; }
            set
            {
                if (value == ExportMedia.USB)
                {
                    m_ExportMedia = value;
                    return;
                }
                throw new Exception("XMP not supported " + value.ToString());
            }
        }


        private string m_TemporaryFolder = string.Empty;
        public override string TemporaryFolder
        {
            get { return m_TemporaryFolder; }
            set { m_TemporaryFolder = value; }
        }


        private string m_MediaPath = string.Empty;
        private string m_Root = string.Empty;

        /// <summary>
        /// Setting the root also recomputes the media path, so F:\ gives F:\SMIL.
        /// </summary>
        public override string MediaRoot
        {
            get { return m_Root; }
            set
            {
                m_Root = value;
                m_MediaPath = Path.Combine(m_Root, "SMIL");
            }
        }

        public override string MediaPath
        {
            get { return m_MediaPath; }
        }


        /// <summary>
        /// Both setters discard the value; the getters always return false and an empty string.
        /// </summary>
        public override bool NullPassword
        {
            get { return false; }
            set { return; }
        }

        public override string Password
        {
            get { return string.Empty; }
            set { return; }
        }


        /// <summary>
        /// Lists the SMIL folder if it exists, plus each file in the root whose name starts with
        /// the upgrade prefix. Any exception, such as a missing or empty root, clears the list and
        /// returns false.
        /// </summary>
        public override bool GetDeleteList(Dictionary<string, FileType> DeleteList)
        {
            try
            {
                DeleteList.Clear();

                if (Directory.Exists(m_MediaPath))
                    DeleteList.Add(m_MediaPath, FileType.Directory);

                foreach (string i in Directory.GetFiles(m_Root, "SMP863X-ADAPI-UPGRADE*"))
                    DeleteList.Add(i, FileType.File);
                return true;
            }
            catch
            {
                DeleteList.Clear();
                return false;
            }
        }

        /// <summary>
        /// The translator writes the schedule to a temporary file with a GUID name, which maps to
        /// SMIL\index.smil. Each content item with a non-empty FilePath maps to
        /// SMIL\media\&lt;FileName&gt;. A duplicate source path throws on Add and returns false,
        /// and entries added before that stay in the list.
        /// </summary>
        public override bool GetExportList(ZennoLix.Panda.Task.Schedule ScheduleObject, Dictionary<string, string> CopyList)
        {
            CopyList.Clear();

            try
            {
                string sm_Index = Path.Combine(m_TemporaryFolder, Guid.NewGuid().ToString());

                ZennoLix.Panda.Translator.ScheduleTranslator m_Translator = new ZennoLix.Panda.Translator.ScheduleTranslator(ScheduleObject);
                m_Translator.initilize_translator();
                m_Translator.ExportSMIL(0, sm_Index);
                CopyList.Add(sm_Index, Path.Combine(m_MediaPath, "index.smil"));

                string path = string.Empty;
                foreach (KeyValuePair<string, ZennoLix.Panda.Task.Content> pair in ScheduleObject.ContentInfo.GetAllContents())
                {
                    path = pair.Value.FilePath;
                    if (path.Length > 0) CopyList.Add(path, Path.Combine(m_MediaPath, Path.Combine("media", pair.Value.FileName)));
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Maps the firmware file to the same file name in the root; an exception returns false and
        /// leaves the list empty.
        /// </summary>
        public override bool GetExportFirmwareList(string FilePath, Dictionary<string, string> CopyList)
        {
            CopyList.Clear();
            try
            {
                CopyList.Add(FilePath, Path.Combine(m_Root, Path.GetFileName(FilePath)));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Configuration export is not handled for XMP; the method always reports failure.
        /// </summary>
        public override bool GetExportConfigList(DeviceConfiguration Config)
        {
            return false;
        }
    }
}
