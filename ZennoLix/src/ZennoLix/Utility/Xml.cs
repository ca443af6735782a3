using System;
using System.IO;
using System.Xml.Serialization;

namespace ZennoLix.Utility
{
    public class Xml
    {
        /// <summary>
        /// Only static helpers; never instantiated.
        /// </summary>
        private Xml() { }

        public static object DeserializeToObject(Type type, FileInfo file)
        {
            using (FileStream stream = file.OpenRead())
            {
                return new XmlSerializer(type).Deserialize(stream);
            }
        }

        public static void SerializeToXml(object obj, string path)
        {
            SerializeToXml(obj, path, null);
        }

        /// <summary>
        /// Writes obj to path, with ns as the default namespace when one is given.
        /// </summary>
        public static void SerializeToXml(object obj, string path, string ns)
        {
            XmlSerializer serializer = ns == null ? new XmlSerializer(obj.GetType()) : new XmlSerializer(obj.GetType(), ns);
            // Replaces any existing file at path.
            using (FileStream stream = System.IO.File.Create(path))
            {
                if (ns == null)
                {
                    serializer.Serialize(stream, obj);
                }
                else
                {
                    // The empty prefix makes ns the default namespace. As the only entry, it also
                    // keeps XmlSerializer from adding its xsi and xsd declarations.
                    XmlSerializerNamespaces names = new XmlSerializerNamespaces();
                    names.Add(string.Empty, ns);
                    serializer.Serialize(stream, obj, names);
                }
            }
        }
    }
}
