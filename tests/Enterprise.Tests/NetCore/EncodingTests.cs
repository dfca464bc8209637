/*
 * Runs packets through the compressed, encrypted and dynamic packet encodings over a live client
 * and server from NetFixture, and round-trips XML through the binary compressor. Client and server
 * must be given matching encodings before Login. The dynamic test shows that a switch takes effect
 * only after the response already sent in the old encoding. The compression test reuses one
 * compressor and one decompressor for all documents, so state built by earlier messages shapes the
 * later ones.
 */
using System.Linq;
using System.Net;
using System.Text;
using SoldeNex.Net.Core;
using SoldeNex.Net.Core.Compression;
using SoldeNex.Net.Core.Encoding;
using Xunit;

namespace Enterprise.Tests.NetCore
{
    public class EncodingTests
    {
        /// <summary>
        /// Any name other than compressed or encrypted gives the dynamic encoding; the encrypted
        /// one uses the same fixed pass phrase on both sides.
        /// </summary>
        static IPacketEncoding Make(string name) =>
            name == "compressed" ? new CompressedUTF8PacketEncoding() : name == "encrypted" ? (IPacketEncoding)new SimpleEncryptedPacketEncoding("pass")
            : new DynamicPacketEncoding();

        [Theory]
        [InlineData("compressed")]
        [InlineData("encrypted")]
        public void PacketsTravelInEachEncoding(string name)
        {
            using (var f = new NetFixture(s => s.PacketEncoding = Make(name)))
            using (var c = f.Client())
            {
                // The client gets its own instance of the same encoding the server uses.
                c.PacketEncoding = Make(name);
                c.Login("user", "secret");
                for (int i = 0; i < 3; i++)
                    Assert.Equal("h\u00e9llo <&> " + i + "!", NetFixture.Echo(c, "h\u00e9llo <&> " + i));
                // One CountRequest yields as many responses as its Count.
                Assert.Equal(12, c.MultiSend(new CountRequest { Count = 12 }).Length);
            }

            // A character whose first byte arrives alone in a read is still decoded whole.
            var bytes = Make(name).Encode("<a>\u00e9</a>");
            var receiver = Make(name);
            // Decode keeps partial input between calls, and ReceiveDecodedPacket returns the
            // packet once all of its parts have arrived.
            receiver.Decode(bytes, 0, 3);
            receiver.Decode(bytes, 3, 1);
            receiver.Decode(bytes, 4, bytes.Length - 4);
            Assert.Equal("<a>\u00e9</a>", receiver.ReceiveDecodedPacket());
        }

        [Fact]
        public void DynamicEncodingSwitchesOnBothSides()
        {
            var local = IPAddress.Loopback;
            using (var f = new NetFixture(s =>
            {
                s.PacketEncoding = Make("dynamic");
                s.Register(typeof(SwitchRequest), (conn, session, p) =>
                {
                    // The response is sent before the encoding changes, so the client can still
                    // read it with the old encoding.
                    conn.Send(new EchoResponse { Text = "switching" });
                    ((DynamicPacketEncoding)conn.PacketEncoding).CurrentEncoding = new CompressedUTF8PacketEncoding().Create(local);
                });
            }))
            using (var c = f.Client())
            {
                c.PacketEncoding = Make("dynamic");
                c.Login("user", "secret");
                Assert.Equal("switching", ((EchoResponse)c.Send(new SwitchRequest())).Text);
                var current = (DynamicPacketEncoding)c.CurrentEncoding;
                // The client switches only after reading the reply, so both ends use the
                // compressed encoding from the next packet on.
                current.CurrentEncoding = new CompressedUTF8PacketEncoding().Create(local);
                Assert.Equal("zip!", NetFixture.Echo(c, "zip"));
                // The dynamic encoding's name wraps the name of its current encoding.
                Assert.StartsWith("Dynamic (", current.Name);
            }
        }

        /// <summary>
        /// 100 space-separated words, t0 to t99, inside one element.
        /// </summary>
        static readonly string Words = "<r>" + string.Join(" ", Enumerable.Range(0, 100).Select(i => "t" + i)) + "</r>";

        [Fact]
        public void BinaryXmlCompressionRoundTrip()
        {
            // Created once so its tag table carries over from one document to the next; the
            // decompressor must see the same sequence to stay in step.
            var compressor = new BinaryCompressor(64);
            var decompressor = new BinaryDecompressor();
            string[] docs =
            {
                "<Echo Id=\"60\" Name=\"a b\">\r\n\t\t<Text>h\u00e9llo w\u00f6rld &lt;&amp;&gt;</Text>\r\n\t<Empty /><E2/></Echo>",
                "<Echo Id=\"32\" Name=\"a b\"><Text>" + new string('x', 100) + "</Text></Echo>",
                Words, Words, // the second time every word is a known tag, with indexes 32 (' ') and 60 ('<')
            };
            foreach (string doc in docs)
            {
                byte[] raw = Encoding.UTF8.GetBytes(doc);
                byte[] packed = compressor.Compress(raw);
                // The decompressed bytes must equal the input exactly, whitespace included.
                Assert.Equal(doc, Encoding.UTF8.GetString(decompressor.Decompress(packed)));
            }
            // The second message reuses the tag table, so it is much shorter than the text.
            Assert.True(compressor.Compress(Encoding.UTF8.GetBytes(docs[0])).Length < docs[0].Length / 2);
        }
    }

    public class SwitchRequest : SoldeNex.Net.Core.Packets.Request
    {
    }
}
