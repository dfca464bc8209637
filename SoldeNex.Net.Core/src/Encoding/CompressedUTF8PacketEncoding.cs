/*
 * Sends XML as UTF-8 that BinaryCompressor has packed, behind a six-byte header: 'C', 'X' and the
 * body length as 32-bit little-endian. Decode is a state machine fed with chunks of any size. It
 * checks the header, gathers the body across calls, decompresses it, and queues the text for
 * ReceiveDecodedPacket, which returns null when the queue is empty. The compressor and
 * decompressor keep their tables across messages, so Create gives each client its own instance.
 */
using System;
using System.Net;
using System.Text;
using System.Collections.Generic;
using SoldeNex.Net.Core.Compression;

namespace SoldeNex.Net.Core.Encoding
{
	public class CompressedUTF8PacketEncoding : IPacketEncoding
	{
		public string Name
		{
			get	{ return "Compressed UTF8"; }
		}

		public string Description
		{
			get { return "Compressed unicode text encoding using a stateful algorithm"; }
		}
		
		private readonly System.Text.Encoding encoding = System.Text.Encoding.UTF8;

		// data structures used in Decode
		private int readState = 0;
		private int readOffset = 0;
		private int readLength = 0;
		private byte[] readData = null;
		private readonly byte[] readLengthData = new byte[6];
		private readonly Queue<string> readQueue = new Queue<string>();

		// compressor/decompressor
		private readonly BinaryCompressor compressor = new BinaryCompressor(64);
		private readonly BinaryDecompressor decompressor = new BinaryDecompressor();
	
		public IPacketEncoding Create(IPAddress clientIPAddress)
		{
			return new CompressedUTF8PacketEncoding();
		}
		
		public byte[] Encode(string xml)
		{
			// For a 100-byte body, the header becomes C, X, 100, 0, 0, 0.
			byte[] compressed = compressor.Compress(encoding.GetBytes(xml), 6);
			int length = compressed.Length - 6;
			compressed[0] = (byte)'C';
			compressed[1] = (byte)'X';
			compressed[2] = (byte)(length);
			compressed[3] = (byte)(length >> 8);
			compressed[4] = (byte)(length >> 16);
			compressed[5] = (byte)(length >> 24);
			return compressed;
		}
	
		public void Decode(byte[] data, int index, int count)
		{
			int last = index + count;
			int pos = index;
			while (pos < last)
			{
				// States 0 to 5 count the header bytes already matched; a wrong first or second
				// byte starts the match again.
				if (readState < 6)
				{
					byte controlChar = data[pos++];
					if ((readState == 0 && controlChar != (byte)'C') ||
						(readState == 1 && controlChar != (byte)'X'))
					{
						readState = 0;
					}
					else
					{
						readLengthData[readState ++] = controlChar;
						if (readState == 6)
						{
							readLength = (int)readLengthData[2] | (int)readLengthData[3] << 8 | (int)readLengthData[4] << 16 | (int)readLengthData[5] << 24;
							// A negative length is dropped, and matching starts over at the next
							// byte.
							if (readLength < 0)
							{
								readState = 0;
								continue;
							}
							readOffset = 0;
							// The buffer starts at the bytes on hand and grows on later calls
							// through EnsureReadCapacity.
							readData = new byte[Math.Min(readLength, last - pos)];
						}
					}
				}
				else if (last - pos >= (readLength - readOffset))
				{
					EnsureReadCapacity(readLength);
					System.Array.Copy(data, pos, readData, readOffset, readLength - readOffset);
					pos += (readLength - readOffset);
					byte[] plain = decompressor.Decompress(readData);
					string result = encoding.GetString(plain);
					readQueue.Enqueue(result);
					readState = 0;
				}
				else
				{
					EnsureReadCapacity(readOffset + (last - pos));
					System.Array.Copy(data, pos, readData, readOffset, last - pos);
					readOffset += (last - pos);
					break;
				}
			}
		}

		private void EnsureReadCapacity(int required)
		{
			if (readData.Length >= required)
				return;
			// The buffer doubles but never grows past readLength: for length 1000, 300 held and
			// 400 more arriving, doubling gives 600, so it grows to 700.
			int grown = (int)Math.Min((long)readLength, (long)readData.Length * 2);
			System.Array.Resize(ref readData, Math.Max(required, grown));
		}
		
		public string ReceiveDecodedPacket()
		{
			if (readQueue.Count == 0) { return null; }

			return readQueue.Dequeue();
		}
	}
}
