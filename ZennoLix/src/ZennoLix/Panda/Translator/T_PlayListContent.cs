using System.Collections.Generic;

namespace ZennoLix.Panda.Translator
{
    /// <summary>
    /// The lines of one player playlist script, written out by SaveToFile the way
    /// ExportFeatureCheckPlaylist writes its script: ASCII, each line ended by "\n".
    /// </summary>
    class T_PlayListContent
    {
        private List<string> m_aLines = new List<string>();

        /// <summary>
        /// True only while SaveToFile is writing the lines out.
        /// </summary>
        private bool m_bEditing = false;

        public bool IsEditing()
        {
            return m_bEditing;
        }

        public void add_line(string sLine)
        {
            m_aLines.Add(sLine);
        }

        /// <summary>
        /// Overwrites the file. A buffer with no lines gives an empty file.
        /// </summary>
        public void SaveToFile(string sFileName)
        {
            m_bEditing = true;
            try
            {
                System.Text.StringBuilder sContent = new System.Text.StringBuilder();
                foreach (string sLine in m_aLines)
                {
                    sContent.Append(sLine + "\n");
                }

                // Non-ASCII characters are written as '?'.
                System.IO.File.WriteAllText(sFileName, sContent.ToString(), new System.Text.ASCIIEncoding());
            }
            finally
            {
                m_bEditing = false;
            }
        }
    }
}
