using System;
using System.IO;
using System.Text;
using System.Xml;

using SoldeNex.Net.Core;
using SoldeNex.Net.Core.Log;
using SoldeNex.Net.Core.Encoding;

namespace SoldeNex.Net.Core.Xml
{
	/// <summary>
	/// Helper class for easy handling of buffering xml buffers incoming to ServerSocket.
	/// </summary>
	class XmlBuffer
	{
		private readonly MemoryStream dataStream;

		readonly IPacketEncoding packetEncoding;
		public IPacketEncoding PacketEncoding { get { return packetEncoding; } }

		bool xmlReceived;

		/// <summary>
		/// The raw buffer is read as ASCII for line and content extraction; XML documents go
		/// through the packet encoding instead.
		/// </summary>
		readonly System.Text.Encoding textEncoding = System.Text.Encoding.ASCII;

		#region Constructors

		/// <summary>
		/// Constructs a new instance of buffer using UTF8 packet encoding.
		/// </summary>
		public XmlBuffer()
		{
			packetEncoding = new UTF8PacketEncoding();
			dataStream = new MemoryStream(16384);
		}

		/// <summary>
		/// Constructs a new instance of buffer using specified packet encoding.
		/// </summary>
		/// <param name="packetEncoding">Packet encoding instance to use.</param>
		public XmlBuffer(IPacketEncoding packetEncoding)
		{
			this.packetEncoding = packetEncoding;
			dataStream = new MemoryStream(16384);
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Clears buffer so that all data are lost.
		/// </summary>
		public void Clear()
		{
			lock (this)
			{
				dataStream.SetLength(0);
				dataStream.Position = 0;
			}
		}

		/// <summary>
		/// Appends new data to buffer.
		/// </summary>
		/// <param name="data">Buffer</param>
		/// <param name="offset">Start position.</param>
		/// <param name="count">Number of bytes.</param>
		public void Append(byte[] data, int offset, int count)
		{
			lock (this)
			{
				if (!xmlReceived)
					dataStream.Write(data, offset, count);
				packetEncoding.Decode(data, offset, count);
			}
		}

		/// <summary>
		/// Extracts an exact number of bytes from buffer.
		/// </summary>
		/// <param name="length">Number of bytes to extract.</param>
		/// <returns>
		/// Content asked for or content currently in buffer (without extracting if it's more than what's asked for).
		/// </returns>
		public string ExtractContent(int length)
		{
			lock (this)
			{
				// Reads the stream under the lock, so no Append can run between the read and the
				// following Clear.
				byte[] data = dataStream.ToArray();

				// When the buffer holds enough bytes, the rest after length is kept; otherwise
				// everything is returned and the buffer is emptied.
				if (data.Length >= length)
				{
					string retVal = textEncoding.GetString(data, 0, length);
					Clear();
					dataStream.Write(data, length, data.Length - length);
					return retVal;
				}

				string hlp = textEncoding.GetString(data);
				Clear();
				return hlp;
			}
		}

		/// <summary>
		/// Extracts all currently complete newline terminatted strings from buffer.
		/// </summary>
		/// <returns>
		/// String array or null if no terminated lines was found in buffer after last
		/// invoke.
		/// </returns>
		public string[] ExtractTextLines()
		{
			lock (this)
			{
				byte[] data = dataStream.ToArray();
				int totalLength = 0;
				if (Array.IndexOf(data, (byte)'\n') < 0)
					return null;
				string hlp = textEncoding.GetString(data);
				// The text after the last '\n' is incomplete, so it is dropped from the result and
				// stays in the buffer.
				string[] retVal = hlp.Split('\n');
				if (retVal.Length > 0)
				{
					string[] hlp2 = new string[retVal.Length - 1];
					Array.Copy(retVal, hlp2, hlp2.Length);
					retVal = hlp2;
				}

				if (retVal.Length == 0)
					return null;

				for (int idxPacket = 0; idxPacket < retVal.Length; idxPacket++)
				{
					totalLength += retVal[idxPacket].Length;
					// Adds one for the '\n' consumed after each line; with ASCII, characters and bytes
					// count the same.
					++totalLength;
				}

				Clear();
				dataStream.Write(data, totalLength, data.Length - totalLength);

				return retVal;
			}
		}

		/// <summary>
		/// Extracts next XML buffer in stream by removing initial white-space.
		/// </summary>
		/// <returns>
		/// An XML document.
		/// </returns>
		public string ExtractXmlDocument()
		{
			string retVal = packetEncoding.ReceiveDecodedPacket();
			if (retVal == null)
				return null;

			xmlReceived = true;
			return retVal;
		}
		#endregion
	}
}
