/*
 * Writes bytes as text lines. Each line holds up to bytesPerLine bytes as two-digit hex values,
 * each followed by a space, and can add a text column after two more spaces. Write steps through
 * the data, and WriteHexValues and WriteTextValues each format the slice that starts at index and
 * runs for count bytes.
 */
using System;
using System.IO;

namespace SoldeNex.Net.Core.Compression
{
	public static class HexDump
	{
		public static void Write(byte[] data, TextWriter writer)
		{
			Write(data, writer, 16, true);
		}

		public static void Write(byte[] data, TextWriter writer, int bytesPerLine, bool includeText)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			if (writer == null)
				throw new ArgumentNullException("writer");

			for (int i = 0; i < data.Length; i+= bytesPerLine)
			{
				int count = Math.Min(bytesPerLine, data.Length - i);
				WriteHexValues(data, i, count, writer);
				if (includeText)
				{
					// Each missing byte is padded with three spaces, the width of one hex entry,
					// so the text column lines up: with 16 per line and 5 bytes left, that is 33
					// spaces.
					if (count < bytesPerLine)
						writer.Write(new string(' ', (bytesPerLine - count) * 3));
					writer.Write("  ");
					WriteTextValues(data, i, count, writer);
				}
				writer.WriteLine();
			}
		}
		
		public static void WriteHexValues(byte[] data, int index, int count, TextWriter writer)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			if (writer == null)
				throw new ArgumentNullException("writer");
			
			for (int i = 0; i < count; i ++)
			{
				writer.Write("{0:X2} ", data[index + i]);
			}
		}
		
		public static void WriteTextValues(byte[] data, int index, int count, TextWriter writer)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			if (writer == null)
				throw new ArgumentNullException("writer");
			
			char[] chars = new char[count];
			for (int i = 0; i < count; i++)
			{
				byte code = data[index + i];
				// Bytes below 32 print as '.', and all other bytes are cast straight to char.
				chars[i] = (code >= 32) ? (char)code : '.';
			}
			writer.Write(chars);
		}
	}
}
