/*
 * Converts outgoing XML to UTF-8 bytes and reassembles incoming bytes into complete XML elements.
 * Decode passes each received chunk through a stateful Decoder into a text buffer, so a multi-byte
 * character split between two chunks is completed on the next call. ReceiveDecodedPacket then cuts
 * the first complete element off the front of that buffer; if none is complete, it returns null
 * and keeps the text until more arrives. Each instance holds the state of one stream, which is why
 * Create hands out a new instance.
 */
namespace SoldeNex.Net.Core.Encoding
{
    using System;
    using System.Text;
    using System.Net;

    public class UTF8PacketEncoding : IPacketEncoding
    {
        #region Constructors

        public UTF8PacketEncoding()
        {
            this.decoder = encoding.GetDecoder();
        }

        #endregion

        #region Public properties

        public virtual string Name
        {
            get { return "UTF8"; }
        }

        public virtual string Description
        {
            get { return "Standard unicode text encoding"; }
        }

        public Encoding Encoding
        {
            get { return this.encoding; }
        }

        #endregion

        #region Public methods

        public virtual IPacketEncoding Create(IPAddress clientIPAddress)
        {
            return new UTF8PacketEncoding();
        }

        public virtual byte[] Encode(string xml)
        {
            return this.encoding.GetBytes(xml);
        }

        public virtual void Decode(byte[] data, int index, int count)
        {
            int charCount = this.decoder.GetCharCount(data, index, count);
            // The char array is reused across calls and replaced only when it is too small for the
            // current chunk.
            if (chars == null || chars.Length < charCount)
                chars = new char[charCount];
            charCount = this.decoder.GetChars(data, index, count, chars, 0);
            if (charCount > 0)
            {
                text.Append(chars, 0, charCount);
            }
        }

        public string ReceiveDecodedPacket()
        {
            int size = text.Length;
            int pos = 0;
            // Text before the first '<' is skipped, and it is removed together with the element
            // once one is returned.
            while ((pos < size) && (text[pos] != '<'))
                pos++;
            if (pos >= size)
                return null;
            int startPos = pos;
            int endPos = 0;
            pos++;
            while (pos < size)
            {
                char ch = text[pos];
                if ((ch == '>') || (ch == '/') || Char.IsWhiteSpace(ch))
                    break;
                pos++;
            }
            if (pos >= size)
                return null;
            string tag = text.ToString(startPos + 1, pos - startPos - 1);
            while ((pos < size) && (text[pos] != '>'))
                pos++;
            if (pos < size)
            {
                // A '/' just before the first '>' marks a self-closing element, which ends there.
                // Otherwise the element ends after the first "</tag>" found from its start.
                // Example: the buffer "x<Ping/><A>1</A>" yields "<Ping/>" and leaves "<A>1</A>".
                if (text[pos - 1] == '/')
                    endPos = pos + 1;
                else
                {
                    string endTag = String.Format("</{0}>", tag);
                    pos = text.ToString().IndexOf(endTag, startPos, StringComparison.Ordinal);
                    if (pos > 0)
                        endPos = pos + endTag.Length;
                }
            }
            // endPos stays zero while the tag name, its '>' or its closing tag has not arrived
            // yet, and the buffer is then left untouched.
            if (endPos == 0)
                return null;
            string xml = text.ToString(startPos, endPos - startPos);
            text.Remove(0, endPos);
            return xml;
        }

        #endregion

        #region Private fields

        private readonly Encoding encoding = Encoding.UTF8;
        private readonly Decoder decoder;
        private readonly StringBuilder text = new StringBuilder();
        private char[] chars;

        #endregion
    }
}
