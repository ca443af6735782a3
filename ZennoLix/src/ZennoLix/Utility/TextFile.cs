using System;
using System.IO;
using System.Text;

namespace ZennoLix.Utility
{
    public class TextFile
    {
        private TextFile() { }

        /// <summary>
        /// A byte order mark decides the encoding; without one the text is read as UTF-8 when it
        /// is valid UTF-8, else in the system's ANSI code page.
        /// </summary>
        public static StreamReader StreamReaderWithEncodingDetection(Stream stream)
        {
            MemoryStream buffer = new MemoryStream();
            stream.CopyTo(buffer);
            byte[] bytes = buffer.ToArray();

            Encoding encoding = Encoding.Default;
            try
            {
                new UTF8Encoding(false, true).GetString(bytes);
                encoding = Encoding.UTF8;
            }
            catch (DecoderFallbackException)
            {
            }
            return new StreamReader(new MemoryStream(bytes), encoding, true);
        }
    }
}
