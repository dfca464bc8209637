/*
 * Wraps the UTF-8 packet encoding with a byte-wise XOR against a repeating pass phrase. Encode
 * lets the base class turn the XML into bytes and then XORs them in place. Decode XORs the
 * incoming bytes into a fresh array and hands that array to the base decoder, which collects the
 * text. Each direction keeps its own running index, so the pass-phrase position carries over from
 * one packet to the next, and both ends must process the same bytes in the same order from
 * position zero.
 */
namespace SoldeNex.Net.Core.Encoding
{
    using System.Net;

    public class SimpleEncryptedPacketEncoding : UTF8PacketEncoding
    {
        #region Constructors

        /// <summary>
        /// passPhrase must be non-empty. An empty one leaves the length at zero, and the modulo in
        /// Encode and Decode then throws DivideByZeroException.
        /// </summary>
        public SimpleEncryptedPacketEncoding(string passPhrase)
        {
            this.passPhraseBytes = Encoding.GetBytes(passPhrase);
            this.passPhraseLength = this.passPhraseBytes.Length;
        }

        private SimpleEncryptedPacketEncoding(byte[] passPhraseBytes, int passPhraseLength)
        {
            this.passPhraseBytes = passPhraseBytes;
            this.passPhraseLength = passPhraseLength;
        }

        #endregion

        #region Public properties

        public override string Name
        {
            get { return "SimpleEncrypted"; }
        }

        public override string Description
        {
            get { return "Simple encrypted text encoding"; }
        }

        #endregion

        #region Public methods
        public override IPacketEncoding Create(IPAddress clientIPAddress)
        {
            // The new connection shares the converted pass-phrase bytes, but both of its indexes
            // start at zero.
            return new SimpleEncryptedPacketEncoding(passPhraseBytes, passPhraseLength);
        }

        public override byte[] Encode(string xml)
        {
            byte[] data = base.Encode(xml);
            for (int pos = 0; pos < data.Length; pos++)
            {
                // With a two-byte pass phrase, a 3-byte packet leaves the index at 3, so the next
                // packet starts at key byte 3 % 2 = 1.
                data[pos] ^= this.passPhraseBytes[this.passPhraseEncodeIndex % this.passPhraseLength];
                this.passPhraseEncodeIndex++;
            }
            return data;
        }

        public override void Decode(byte[] data, int index, int count)
        {
            byte[] newData = new byte[count];
            int pos1 = 0;
            int pos2 = index;
            while (pos1 < count)
            {
                newData[pos1] = (byte)(data[pos2] ^ this.passPhraseBytes[this.passPhraseDecodeIndex % this.passPhraseLength]);
                this.passPhraseDecodeIndex++;
                pos1++;
                pos2++;
            }
            base.Decode(newData, 0, count);
        }

        #endregion

        #region Private fields

        private readonly byte[] passPhraseBytes;
        private readonly int passPhraseLength;
        private int passPhraseEncodeIndex;
        private int passPhraseDecodeIndex;

        #endregion
    }
}
