/*
 * Fetches a device description document over HTTP and copies the child elements of its device
 * element into read-only string properties. Parse is the only way to get an instance. It first
 * records the address parts of the Uri and then loops. A fetch that does not return OK ends with
 * null. Text that fails to load as XML, or has no device element, is fetched again. After the
 * retry limit the result is null. Elements with names the switch does not list are ignored, so
 * their fields keep their empty defaults.
 */
using System;
using System.IO;
using System.Xml;
using ZennoLix.Utility;
using System.Net;

namespace ZennoLix.Net
{
    public class UpnpDeviceDescription
    {
        public string OriginalUrl
        {
            get { return m_OriginalUrl; }
        }
        public string Host
        {
            get { return m_Host; }
        }
        public int Port
        {
            get { return m_Port; }
        }
        public DateTime FetchedTime
        {
            get { return m_FetchedTime; }
        }
        public string DeviceType
        {
            get { return m_DeviceType; }
        }
        public string FriendlyName
        {
            get { return m_FriendlyName; }
        }
        public string Manufacturer
        {
            get { return m_Manufacturer; }
        }
        public string ManufacturerURL
        {
            get { return m_ManufacturerURL; }
        }
        public string ModelDescription
        {
            get { return m_ModelDescription; }
        }
        public string ModelName
        {
            get { return m_ModelName; }
        }
        public string ModelNumber
        {
            get { return m_ModelNumber; }
        }
        public string ModelURL
        {
            get { return m_ModelURL; }
        }
        public string SerialNumber
        {
            get { return m_SerialNumber; }
        }
        public string UDN
        {
            get { return m_UDN; }
        }
        public string UPC
        {
            get { return m_UPC; }
        }
        public string PresentationURL
        {
            get { return m_PresentationURL; }
        }
        /// <summary>
        /// Returns the text between the first '(' and the last ')' of FriendlyName. For "Player
        /// (Den)", '(' is at 7 and ')' is at 11, so the start is 8 and the length is 11 - 7 - 1 =
        /// 3, giving "Den".
        /// </summary>
        public string IANickname
        {
            get
            {
                try
                {
                    return FriendlyName.Substring(
                        FriendlyName.IndexOf('(') + 1,
                        FriendlyName.LastIndexOf(')') -  FriendlyName.IndexOf('(') - 1
                    );
                }
                catch(ArgumentOutOfRangeException)
                {
                    // Reached when the brackets are missing or out of order. With neither bracket
                    // both indexes are -1, so the start is 0 and the length is -1 - (-1) - 1 = -1;
                    // "A(b" gives length -1 - 1 - 1 = -3.
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// Parse assigns a field only when its element is present, so a property whose element is
        /// absent returns these defaults rather than null.
        /// </summary>
        private string m_OriginalUrl = string.Empty;
        private string m_Host = string.Empty;
        private int m_Port = 80;
        /// <summary>
        /// Passed by reference to Http.TryGet in Parse, which is where it can change.
        /// </summary>
        private DateTime m_FetchedTime = DateTime.MinValue;
        private string m_DeviceType = string.Empty;
        private string m_FriendlyName = string.Empty;
        private string m_Manufacturer = string.Empty;
        private string m_ManufacturerURL = string.Empty;
        private string m_ModelDescription = string.Empty;
        private string m_ModelName = string.Empty;
        private string m_ModelNumber = string.Empty;
        private string m_ModelURL = string.Empty;
        private string m_SerialNumber = string.Empty;
        private string m_UDN = string.Empty;
        private string m_UPC = string.Empty;
        private string m_PresentationURL = string.Empty;

        /// <summary>
        /// Private, so instances come only from Parse, with every field filled from one fetch.
        /// </summary>
        private UpnpDeviceDescription() { }

        public static UpnpDeviceDescription Parse(Uri uri)
        {
            string r = string.Empty;
            UpnpDeviceDescription udd = new UpnpDeviceDescription();
            XmlDocument xml = new XmlDocument();
            int max_tries = 1;

            udd.m_Host = uri.Host;
            udd.m_Port = uri.Port;
            udd.m_OriginalUrl = uri.OriginalString;

            // Each pass fetches the document again, writes it out and tries to load it. Only a
            // successful load returns an object.
            while (true)
            {
                // Any status other than OK ends at once with null, without a retry.
                if (HttpStatusCode.OK != Http.TryGet(uri, string.Empty, 2000, 1, ref r, ref udd.m_FetchedTime))
                {
                    return null;
                }
                // The response text is written as UTF-8 to a temporary file, and the XML is loaded
                // from that path. The file object is disposed at the end of each pass.
                using (TemporaryFile desc = new TemporaryFile())
                {
                    using (FileStream fs = desc.Open(FileMode.Create))
                    {
                        byte[] data = System.Text.Encoding.UTF8.GetBytes(r);
                        fs.Write(data, 0, data.Length);
                        fs.Flush();
                    }
                    try
                    {
                        // With no resolver, XmlDocument does not fetch external DTDs or entities
                        // named in the downloaded text.
                        xml.XmlResolver = null;
                        xml.Load(desc.FullName);
                        XmlNamespaceManager nm = new XmlNamespaceManager(xml.NameTable);
                        // Elements must be in this UPnP device namespace. A device element in
                        // another namespace, or in none, leaves node null.
                        nm.AddNamespace("urn", "urn:schemas-upnp-org:device-1-0");
                        XmlNode node = xml.SelectSingleNode("//urn:device", nm);
                        // Only the direct children of the first device element in document order
                        // are read. A null node makes this foreach throw NullReferenceException,
                        // which is caught below, so the pass is retried. n.Name is the qualified
                        // name, so a prefixed child such as "x:modelName" matches no case.
                        foreach (XmlNode n in node)
                        {
                            switch (n.Name)
                            {
                                case "deviceType":
                                    udd.m_DeviceType = n.InnerText;
                                    break;
                                case "friendlyName":
                                    udd.m_FriendlyName = n.InnerText;
                                    break;
                                case "manufacturer":
                                    udd.m_Manufacturer = n.InnerText;
                                    break;
                                case "manufacturerURL":
                                    udd.m_ManufacturerURL = n.InnerText;
                                    break;
                                case "modelDescription":
                                    udd.m_ModelDescription = n.InnerText;
                                    break;
                                case "modelName":
                                    udd.m_ModelName = n.InnerText;
                                    break;
                                case "modelNumber":
                                    udd.m_ModelNumber = n.InnerText;
                                    break;
                                case "modelURL":
                                    udd.m_ModelURL = n.InnerText;
                                    break;
                                case "serialNumber":
                                    udd.m_SerialNumber = n.InnerText;
                                    break;
                                case "UDN":
                                    udd.m_UDN = n.InnerText;
                                    break;
                                case "UPC":
                                    udd.m_UPC = n.InnerText;
                                    break;
                                case "presentationURL":
                                    udd.m_PresentationURL = n.InnerText;
                                    break;
                                default:
                                    break;
                            }
                        }
                        // Returns as soon as the document loads, even if no child element matched.
                        return udd;
                    }
                    catch (NullReferenceException) { }
                    catch (XmlException) { }
                }
                // Counts failed loads. The check runs after each one with values 1 through 11, and
                // only 11 > 10 is true, so there are at most 11 fetches.
                if (max_tries++ > 10) return null;
            }

        }
    }
}
