/*
 * Maps the Id property to the standard xml:id attribute in the W3C XML namespace, so XmlSerializer
 * reads and writes it there.
 */
using System.Xml.Serialization;

namespace W3C.Xml
{
    //============================================================
    public class IdElement
    {
        //--------------------------------------------------------
        [XmlAttribute("id", Namespace = "http://www.w3.org/XML/1998/namespace")]
        public string Id
        {
            get;
            set;
        }
    }
}
