/*
 * Builds a SMIL document in memory and writes it to a file. InitialSMILDoc must run first, because
 * every other method works on the m_oDoc it creates. Callers find the head and body with
 * GetTagByName, then hand elements to the Add methods. Each Add method creates a child under the
 * given parent and returns it, so nested containers and media are built by chaining those returns.
 * toXML then saves the finished tree.
 */
using System.Xml;

namespace ZennoLix.Panda.Translator
{
    /// <summary>
    /// Builds a SMIL 3.0 document: InitialSMILDoc makes an empty smil element with head and body,
    /// the Add methods append a child to the given element and return it, and toXML writes the
    /// document. Attributes given as an empty string are not written.
    /// </summary>
    class T_SMILUtil
    {
        /// <summary>
        /// Every element is created in this namespace, so the root carries it as the default xmlns
        /// and its children need no declaration of their own.
        /// </summary>
        private const string c_SmilNs = "http://www.w3.org/ns/SMIL";

        private XmlDocument m_oDoc;

        /// <summary>
        /// Calling this again discards the document built so far and starts a new one.
        /// </summary>
        public void InitialSMILDoc()
        {
            m_oDoc = new XmlDocument();
            // The declaration names utf-8, which matches the encoding toXML writes.
            m_oDoc.AppendChild(m_oDoc.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement oSmil = m_oDoc.CreateElement("smil", c_SmilNs);
            oSmil.SetAttribute("version", "3.0");
            oSmil.SetAttribute("baseProfile", "Language");
            m_oDoc.AppendChild(oSmil);
            // Head is appended before body, so in the output the meta and layout elements come
            // before the timed content.
            add_child(oSmil, "head");
            add_child(oSmil, "body");
        }

        /// <summary>
        /// Matches by qualified name. Since no element has a prefix, GetTagByName("body")[0] is the
        /// body made by InitialSMILDoc. The list is live and in document order.
        /// </summary>
        public XmlNodeList GetTagByName(string sTagName)
        {
            return m_oDoc.GetElementsByTagName(sTagName);
        }

        /// <summary>
        /// e.g. &lt;meta name="application" content="1.2.0.0(abc)"/&gt; in the head.
        /// </summary>
        public XmlElement AddMeta(ref XmlElement oHead, string sName, string sContent)
        {
            XmlElement oMeta = add_child(oHead, "meta");
            SetAttr(ref oMeta, "name", sName);
            SetAttr(ref oMeta, "content", sContent);
            return oMeta;
        }

        public XmlElement AddLayout(ref XmlElement oHead)
        {
            return add_child(oHead, "layout");
        }

        /// <summary>
        /// Only non-empty values are written, so an empty sId and backgroundColor with width "1920"
        /// and height "1080" give a root-layout element carrying just width and height.
        /// </summary>
        public XmlElement AddRootLayout(ref XmlElement oLayout, string sId, string sBackgroundColor, string sWidth, string sHeight)
        {
            XmlElement oRootLayout = add_child(oLayout, "root-layout");
            SetAttr(ref oRootLayout, "id", sId);
            SetAttr(ref oRootLayout, "backgroundColor", sBackgroundColor);
            SetAttr(ref oRootLayout, "width", sWidth);
            SetAttr(ref oRootLayout, "height", sHeight);
            return oRootLayout;
        }

        /// <summary>
        /// Each geometry value is the literal text to write, such as "50%" or "120". A caller can
        /// give top, left, width and height and leave bottom and right empty, and then only the
        /// four given values appear.
        /// </summary>
        public XmlElement AddRegion(ref XmlElement oLayout, string sId, string sRegionName, string sTitle, string sBackgroundColor,
            string sTop, string sLeft, string sBottom, string sRight, string sWidth, string sHeight, string sZIndex, string sFit)
        {
            XmlElement oRegion = add_child(oLayout, "region");
            SetAttr(ref oRegion, "id", sId);
            SetAttr(ref oRegion, "regionName", sRegionName);
            SetAttr(ref oRegion, "title", sTitle);
            SetAttr(ref oRegion, "backgroundColor", sBackgroundColor);
            SetAttr(ref oRegion, "top", sTop);
            SetAttr(ref oRegion, "left", sLeft);
            SetAttr(ref oRegion, "bottom", sBottom);
            SetAttr(ref oRegion, "right", sRight);
            SetAttr(ref oRegion, "width", sWidth);
            SetAttr(ref oRegion, "height", sHeight);
            SetAttr(ref oRegion, "z-index", sZIndex);
            SetAttr(ref oRegion, "fit", sFit);
            return oRegion;
        }

        public XmlElement AddTimeContainer(ref XmlElement oParent, T_TimeContainerType eType)
        {
            // Any type other than T_PAR and T_EXCL produces a seq.
            switch (eType)
            {
                case T_TimeContainerType.T_PAR:
                    return add_child(oParent, "par");
                case T_TimeContainerType.T_EXCL:
                    return add_child(oParent, "excl");
                default:
                    return add_child(oParent, "seq");
            }
        }

        /// <summary>
        /// An empty value writes nothing and leaves an attribute already set as it is.
        /// </summary>
        public void SetAttr(ref XmlElement oElement, string sName, string sValue)
        {
            // A null value is skipped the same way as an empty one.
            if (string.IsNullOrEmpty(sValue))
            {
                return;
            }
            oElement.SetAttribute(sName, sValue);
        }

        public XmlElement AddPriorityClass(ref XmlElement oParent, string sPeers, string sHigher, string sLower)
        {
            XmlElement oPriorityClass = add_child(oParent, "priorityClass");
            SetAttr(ref oPriorityClass, "peers", sPeers);
            SetAttr(ref oPriorityClass, "higher", sHigher);
            SetAttr(ref oPriorityClass, "lower", sLower);
            return oPriorityClass;
        }

        public XmlElement AddMediaItem(ref XmlElement oParent, string sSrc, string sDur, string sRegion, T_MediaType eType)
        {
            string sTag;
            // Types with no case here produce the generic ref element.
            switch (eType)
            {
                case T_MediaType.T_IMAGE: sTag = "img"; break;
                case T_MediaType.T_TEXT: sTag = "text"; break;
                case T_MediaType.T_TEXTSTREAM: sTag = "textstream"; break;
                case T_MediaType.T_VIDEO: sTag = "video"; break;
                case T_MediaType.T_AUDIO: sTag = "audio"; break;
                default: sTag = "ref"; break;
            }
            XmlElement oMedia = add_child(oParent, sTag);
            SetAttr(ref oMedia, "src", sSrc);
            SetAttr(ref oMedia, "dur", sDur);
            SetAttr(ref oMedia, "region", sRegion);
            return oMedia;
        }

        /// <summary>
        /// e.g. &lt;param name="lines" value="..."/&gt; inside a media element.
        /// </summary>
        public XmlElement AddParam(ref XmlElement oMedia, string sName, string sValue)
        {
            XmlElement oParam = add_child(oMedia, "param");
            // Unlike SetAttr, both attributes are always set, so an empty value is written as
            // value="".
            oParam.SetAttribute("name", sName);
            oParam.SetAttribute("value", sValue);
            return oParam;
        }

        /// <summary>
        /// An animation of a media element's position, e.g. &lt;animate attributeName="left"
        /// from="0" to="-960" begin="0s" dur="12s" fill="freeze"/&gt;.
        /// </summary>
        public XmlElement AddAnimate(ref XmlElement oMedia, string sAttributeName, string sFrom, string sTo, string sBegin, string sDur)
        {
            XmlElement oAnimate = add_child(oMedia, "animate");
            SetAttr(ref oAnimate, "attributeName", sAttributeName);
            SetAttr(ref oAnimate, "from", sFrom);
            SetAttr(ref oAnimate, "to", sTo);
            SetAttr(ref oAnimate, "begin", sBegin);
            SetAttr(ref oAnimate, "dur", sDur);
            // With freeze, the media stays at the to position after dur ends instead of returning
            // to from.
            SetAttr(ref oAnimate, "fill", "freeze");
            return oAnimate;
        }

        /// <summary>
        /// Writes UTF-8 without a byte order mark, overwriting the file.
        /// </summary>
        public void toXML(string sFileName, T_XmlOutputMethod eMethod)
        {
            XmlWriterSettings oSettings = new XmlWriterSettings();
            oSettings.Encoding = new System.Text.UTF8Encoding(false);
            // Any method other than T_PRETTYXML writes the document with no added line breaks or
            // indentation.
            oSettings.Indent = eMethod == T_XmlOutputMethod.T_PRETTYXML;
            // Creates or truncates the file. The using block flushes and closes it even if Save
            // throws.
            using (XmlWriter oWriter = XmlWriter.Create(sFileName, oSettings))
            {
                m_oDoc.Save(oWriter);
            }
        }

        private XmlElement add_child(XmlElement oParent, string sTagName)
        {
            // Passing the shared namespace on every element keeps all children in the root's
            // default namespace, so no per-element xmlns attribute is written.
            XmlElement oChild = m_oDoc.CreateElement(sTagName, c_SmilNs);
            oParent.AppendChild(oChild);
            return oChild;
        }
    }
}
