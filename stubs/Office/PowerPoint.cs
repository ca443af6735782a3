// Stand-in for Microsoft.Office.Interop.PowerPoint: only the members that
// ZennoLix.Panda.Translator.PowerpointTranscoder calls. It does not start PowerPoint. It reads a
// .pptx file (a zip package) itself: one slide per ppt/slides/slideN.xml in N order, the slide size
// from ppt/presentation.xml, a slide's show="0" as hidden and its transition advTm as a timed
// advance; Slide.Export draws the slide's text in black on white at the asked size. Any other file,
// a .ppt included, cannot be opened (COMException, as the real interop gives for an unreadable
// file). See README, "Stand-ins".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class ApplicationClass
    {
        private readonly Presentations m_Presentations = new Presentations();

        public Presentations Presentations
        {
            get { return m_Presentations; }
        }

        /// <summary>
        /// The stand-in reads the .pptx format that PowerPoint 12.0 (2007) brought, so it reports
        /// that version.
        /// </summary>
        public string Version
        {
            get { return "12.0"; }
        }
    }

    public class Presentations
    {
        /// <summary>
        /// A new presentation with no slides and the default 4:3 page (720 x 540 points).
        /// </summary>
        public Presentation Add(MsoTriState WithWindow)
        {
            return new Presentation(new List<Slide>(), 720f, 540f);
        }

        /// <summary>
        /// Reads the slides of a .pptx file. ReadOnly, Untitled and WithWindow change nothing, as
        /// the file is only read.
        /// </summary>
        public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
        {
            try
            {
                using (ZipArchive package = new ZipArchive(File.OpenRead(FileName), ZipArchiveMode.Read))
                {
                    // 914400 EMU to the inch, 72 points to the inch.
                    float width = 720f, height = 540f;
                    XmlDocument presentation = Load(package, "ppt/presentation.xml");
                    if (presentation != null)
                    {
                        XmlElement size = FirstByLocalName(presentation.DocumentElement, "sldSz");
                        if (size != null)
                        {
                            width = long.Parse(size.GetAttribute("cx"), CultureInfo.InvariantCulture) / 12700f;
                            height = long.Parse(size.GetAttribute("cy"), CultureInfo.InvariantCulture) / 12700f;
                        }
                    }

                    SortedDictionary<int, string> parts = new SortedDictionary<int, string>();
                    foreach (ZipArchiveEntry entry in package.Entries)
                    {
                        Match m = Regex.Match(entry.FullName, @"^ppt/slides/slide(\d+)\.xml$");
                        if (m.Success)
                            parts[int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)] = entry.FullName;
                    }

                    List<Slide> slides = new List<Slide>();
                    foreach (string part in parts.Values)
                    {
                        XmlDocument xml = Load(package, part);
                        SlideShowTransition transition = new SlideShowTransition();
                        transition.Hidden = xml.DocumentElement.GetAttribute("show") == "0" ? MsoTriState.msoTrue : MsoTriState.msoFalse;
                        XmlElement advance = FirstByLocalName(xml.DocumentElement, "transition");
                        if (advance != null && advance.HasAttribute("advTm"))
                        {
                            transition.AdvanceOnTime = MsoTriState.msoTrue;
                            transition.AdvanceTime = int.Parse(advance.GetAttribute("advTm"), CultureInfo.InvariantCulture) / 1000f;
                        }

                        // One line per paragraph (a:p), made of its runs' text (a:t).
                        List<string> lines = new List<string>();
                        foreach (XmlNode p in xml.GetElementsByTagName("p", "http://schemas.openxmlformats.org/drawingml/2006/main"))
                        {
                            StringBuilder line = new StringBuilder();
                            foreach (XmlNode t in ((XmlElement)p).GetElementsByTagName("t", "http://schemas.openxmlformats.org/drawingml/2006/main"))
                                line.Append(t.InnerText);
                            if (line.Length > 0)
                                lines.Add(line.ToString());
                        }

                        slides.Add(new Slide(slides.Count + 1, transition, lines));
                    }
                    return new Presentation(slides, width, height);
                }
            }
            catch (Exception ex)
            {
                throw new COMException("PowerPoint stand-in cannot open " + FileName + ": " + ex.Message);
            }
        }

        private static XmlDocument Load(ZipArchive package, string name)
        {
            ZipArchiveEntry entry = package.GetEntry(name);
            if (entry == null)
                return null;
            XmlDocument xml = new XmlDocument();
            using (Stream stream = entry.Open())
                xml.Load(stream);
            return xml;
        }

        private static XmlElement FirstByLocalName(XmlElement root, string localName)
        {
            foreach (XmlNode node in root.GetElementsByTagName("*"))
                if (node.LocalName == localName)
                    return (XmlElement)node;
            return null;
        }
    }

    public class Presentation
    {
        private readonly Slides m_Slides;
        private readonly PageSetup m_PageSetup = new PageSetup();

        internal Presentation(List<Slide> slides, float width, float height)
        {
            m_Slides = new Slides(slides);
            m_PageSetup.SlideWidth = width;
            m_PageSetup.SlideHeight = height;
        }

        public Slides Slides
        {
            get { return m_Slides; }
        }

        public PageSetup PageSetup
        {
            get { return m_PageSetup; }
        }

        /// <summary>
        /// The file was read whole on Open, so there is nothing to release.
        /// </summary>
        public void Close()
        {
        }
    }

    public class Slides : IEnumerable
    {
        private readonly List<Slide> m_Slides;

        internal Slides(List<Slide> slides)
        {
            m_Slides = slides;
        }

        public IEnumerator GetEnumerator()
        {
            return m_Slides.GetEnumerator();
        }
    }

    public class Slide
    {
        private readonly int m_SlideIndex;
        private readonly SlideShowTransition m_SlideShowTransition;
        private readonly List<string> m_Lines;

        internal Slide(int slideIndex, SlideShowTransition transition, List<string> lines)
        {
            m_SlideIndex = slideIndex;
            m_SlideShowTransition = transition;
            m_Lines = lines;
        }

        /// <summary>
        /// 1 for the first slide.
        /// </summary>
        public int SlideIndex
        {
            get { return m_SlideIndex; }
        }

        public SlideShowTransition SlideShowTransition
        {
            get { return m_SlideShowTransition; }
        }

        /// <summary>
        /// Writes a ScaleWidth x ScaleHeight image of the slide: its text lines in black on white,
        /// one line to a twelfth of the height. FilterName is "jpg", "png" or "bmp".
        /// </summary>
        public void Export(string FileName, string FilterName, int ScaleWidth, int ScaleHeight)
        {
            ImageFormat format;
            switch (FilterName.ToLowerInvariant())
            {
                case "jpg": format = ImageFormat.Jpeg; break;
                case "png": format = ImageFormat.Png; break;
                case "bmp": format = ImageFormat.Bmp; break;
                default: throw new COMException("PowerPoint stand-in cannot export as " + FilterName);
            }

            using (Bitmap bmp = new Bitmap(ScaleWidth, ScaleHeight))
            {
                using (Graphics gfx = Graphics.FromImage(bmp))
                using (Font font = new Font(FontFamily.GenericSansSerif, ScaleHeight / 16f, GraphicsUnit.Pixel))
                {
                    gfx.Clear(Color.White);
                    float lineHeight = ScaleHeight / 12f;
                    for (int i = 0; i < m_Lines.Count; i++)
                        gfx.DrawString(m_Lines[i], font, Brushes.Black, ScaleWidth / 20f, lineHeight * (i + 1));
                }
                bmp.Save(FileName, format);
            }
        }
    }

    public class SlideShowTransition
    {
        public SlideShowTransition()
        {
            Hidden = MsoTriState.msoFalse;
            AdvanceOnTime = MsoTriState.msoFalse;
        }

        public MsoTriState Hidden { get; set; }

        public MsoTriState AdvanceOnTime { get; set; }

        /// <summary>
        /// Seconds.
        /// </summary>
        public float AdvanceTime { get; set; }
    }

    public class PageSetup
    {
        /// <summary>
        /// Points.
        /// </summary>
        public float SlideWidth { get; set; }

        public float SlideHeight { get; set; }
    }
}
