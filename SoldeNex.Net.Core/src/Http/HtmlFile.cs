/*
 * Holds one named file for an HTTP exchange as a name, a MIME type and a byte array. The
 * three-argument constructors reject null and fill the bytes from a string, an existing array or
 * the rest of a stream. The parameterless constructor leaves every field null until the setters
 * run. GetData and SetData hand over the array itself, so the stored buffer and the caller's
 * buffer are one object.
 */
using System;
using System.IO;

namespace SoldeNex.Net.Core.Http
{
    using System.Text;

    public class HtmlFile
    {
        private string name;
        private string mimeType;
        private byte[] data;

        public string Name
        {
            get { return name; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                name = value;
            }
        }

        public string MimeType
        {
            get { return mimeType; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                mimeType = value;
            }
        }

        public long Length
        {
            // A file built with the parameterless constructor and never given data reports zero,
            // the same as an empty array.
            get { return (data == null ? 0 : data.Length); }
        }

        public HtmlFile()
        {
        }

        public HtmlFile(string name, string mimeType, string text)
        {
            if (name == null) throw new ArgumentNullException("name");
            if (mimeType == null) throw new ArgumentNullException("mimeType");
            if (text == null) throw new ArgumentNullException("text");

            this.name = name;
            this.mimeType = mimeType;

            // Text is turned into bytes with the platform's default encoding, so Length counts
            // encoded bytes, not characters.
            data = Encoding.Default.GetBytes(text);
        }

        public HtmlFile(string name, string mimeType, byte[] data)
        {
            if (name == null) throw new ArgumentNullException("name");
            if (mimeType == null) throw new ArgumentNullException("mimeType");
            if (data == null) throw new ArgumentNullException("data");

            this.name = name;
            this.mimeType = mimeType;
            // The array is stored without copying, so later changes by the caller show through
            // GetData and Length.
            this.data = data;
        }

        public HtmlFile(string name, string mimeType, Stream stream)
        {
            if (name == null) throw new ArgumentNullException("name");
            if (mimeType == null) throw new ArgumentNullException("mimeType");
            if (stream == null) throw new ArgumentNullException("stream");

            this.name = name;
            this.mimeType = mimeType;
            // Only the bytes from the current position to the end are taken; e.g. a 100-byte
            // stream at position 40 yields a 60-byte array.
            int length = (int) (stream.Length - stream.Position);
            data = new byte[length];
            stream.Read(data, 0, length);
        }

        public byte[] GetData()
        {
            return data;
        }

        public void SetData(byte[] binaryData)
        {
            if (binaryData == null) throw new ArgumentNullException("binaryData");
            data = binaryData;
        }
    }
}
