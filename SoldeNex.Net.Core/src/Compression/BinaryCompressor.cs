/*
 * Compresses UTF-8 XML bytes for BinaryDecompressor. Input bytes below 128 can stay as they are,
 * and a byte of 128 or more starts a code, which may be followed by a length, an index or raw
 * bytes. Compress reads the input with a ByteArrayReader. It sends control bytes to
 * CompressControlChars, and the strings between them to TryCompress, or to WriteUncompressed when
 * they are too long. Strings go into two 256-entry TagArray tables that are kept across calls, so
 * a later message can name a string by a one-byte index. A decompressor must therefore see this
 * compressor's messages in the same order.
 */
using System;

namespace SoldeNex.Net.Core.Compression
{
	public class BinaryCompressor
	{
		public TagArray StringTags { get { return this.stringTags;	} }
		public TagArray NumericTags { get {	return this.numericTags; } }
		
		private readonly int maxStringLength;

		private readonly TagArray stringTags = new TagArray();
		private readonly TagArray numericTags = new TagArray();
		
		public BinaryCompressor(int maxStringLength)
		{
			// Stored lengths are the length minus one, so 256 is the largest length that still
			// fits one byte.
			if (maxStringLength < 1 || maxStringLength > 256)
				throw new ArgumentOutOfRangeException("maxStringLength", "maxStringLength must be a positive number between 1 and 256");
			this.maxStringLength = maxStringLength;
		}
		
		public byte[] Compress(byte[] data)
		{
			return this.Compress(data, 0);
		}

		public byte[] Compress(byte[] data, int prefixLength)
		{
			if (data == null)
				throw new ArgumentNullException("data");

			// The reader may return one character more than maxStringLength, which is how
			// over-long strings are caught below; for 64 it reads up to 65.
			ByteArrayReader reader = new ByteArrayReader(data, Math.Min(maxStringLength + 1, 256));
			
			using (ByteArrayWriter writer = new ByteArrayWriter(data.Length))
			{
				for (int i = 0; i < prefixLength; i++)
					writer.WriteByte(0);

				while (!reader.Done)
				{
					// This is also true when the next byte is a control byte, so a lone
					// non-control byte is copied raw by CompressControlChars and a string read
					// here normally has two or more characters.
					if (reader.IsControlCharacter)
					{
						CompressControlChars(reader, writer);
					}
					else
					{
						string tag = reader.ReadString();
						if (tag.Length > maxStringLength)
						{
							WriteUncompressed(tag, reader, writer);
						}
						else
						{
							TryCompress(tag, reader, writer);
						}
					}
				}
				return writer.ToArray();
			}
		}
		
		/// <summary>
		/// Gathers the first byte and up to 15 more bytes of 128 or more, raising the code from
		/// Code.Utf by one per extra byte: three bytes give Utf plus two, and the decompressor
		/// copies back (code minus Utf) plus one, that is three.
		/// </summary>
		protected static void WriteUtf8Bytes(byte firstUtfCode, ByteArrayReader reader, ByteArrayWriter writer)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");
			if (writer == null)
				throw new ArgumentNullException("writer");
			
			Code code = Code.Utf;
			byte[] nextBytes = new byte[16];
			int nextCount = 1;
			
			// store the first UTF byte
			nextBytes[0] = firstUtfCode;
			
			while (nextCount < 16)
			{
				byte next = reader.Peek();
				if (next > 127)
				{
					nextBytes[nextCount++] = reader.ReadByte();
					code ++;
				}
				else
				{
					break;
				}
			}

			// write utf indicator with number of valid UTF bytes following...
			writer.WriteByte((byte)code);
			// ...followed by the UTF bytes
			for (int i = 0; i < nextCount; i++)
			{
				writer.WriteByte(nextBytes[i]);
			}
			writer.Flush();
		}

		/// <summary>
		/// Uses the last two output bytes as context: LF with its tabs becomes one code, CR is
		/// dropped, "/&gt;" and " /&gt;" become single codes, and any other byte is copied.
		/// </summary>
		private static void CompressControlChars(ByteArrayReader reader, ByteArrayWriter writer)
		{
			char lastChar = (char)writer.LastByte;
			char secondLastChar = (char)writer.SecondLastByte;
			byte controlChar = reader.ReadByte();

			if (controlChar > 127)
			{
				WriteUtf8Bytes(controlChar, reader, writer);
				return;
			}

			// LF followed by n tabs (at most 15) becomes NewLine plus n, and the decompressor
			// writes CR, LF and n tabs back: "\n\t\t" gives NewLine plus 2.
			if (controlChar == 10)
			{
				// trim any CR following the LF
				if (reader.Peek() == 13)
					reader.SkipByte();
							
				// replace NL/TAB's with compression codes
				Code code = Code.NewLine;
				int loopCount = 0;
				while (reader.Peek() == 9 && loopCount < 15)
				{
					code ++;
					loopCount ++;
					reader.SkipByte();
				}
				writer.WriteByte((byte)code);
				return;
			}
							
			if (controlChar == 62 && lastChar == '/')
			{
				// we have found a closing empty-element tag
				if (secondLastChar == ' ')
				{
					// ignore the space before the closing tag: saves us the 1 byte used for the space
					writer.ClearLast2Bytes();
					writer.WriteByte((byte)Code.SpaceClosingTag);
				}
				else
				{
					// no space between the tag and the '/'
					// store an empty-element tag closing code instead
					writer.ClearLastByte();
					writer.WriteByte((byte)Code.ClosingTag);
				}
				return;
			}

			// CR characters are dropped: the new-line codes restore them on decompression
			if (controlChar == 13)
			{
				return;
			}

			// finally write the original control char
			writer.WriteByte(controlChar);
		}

		/// <summary>
		/// The '&amp;' is already in the output and the ';' is still unread; any other name returns
		/// false and TryCompress stores it as a plain string.
		/// </summary>
		private static bool CompressEntities(string tag, ByteArrayReader reader, ByteArrayWriter writer)
		{
			switch (tag)
			{
				case "lt":
					writer.ClearLastByte();	// we don't want the '&'
					reader.SkipByte();		// we don't want the ';'
					writer.WriteByte((byte)Code.EntityLT);
					return true;
				case "gt":
					writer.ClearLastByte();	// we don't want the '&'
					reader.SkipByte();		// we don't want the ';'
					writer.WriteByte((byte)Code.EntityGT);
					return true;
				case "amp":
					writer.ClearLastByte();	// we don't want the '&'
					reader.SkipByte();		// we don't want the ';'
					writer.WriteByte((byte)Code.EntityAmp);
					return true;
				case "quote":
					writer.ClearLastByte();	// we don't want the '&'
					reader.SkipByte();		// we don't want the ';'
					writer.WriteByte((byte)Code.EntityQuote);
					return true;
			}
			return false;
		}

		/// <summary>
		/// Further strings are copied until the current or next byte is a control byte, so none of
		/// this run enters the tag table.
		/// </summary>
		private static void WriteUncompressed(string tag, ByteArrayReader reader, ByteArrayWriter writer)
		{
			writer.WriteString(tag);
			while (!reader.IsControlCharacter)
			{
				tag = reader.ReadString();
				writer.WriteString(tag);
			}
			writer.Flush();
		}

		/// <summary>
		/// Picks a code from the last one or two output bytes and the next input byte, removing the
		/// punctuation the code implies from either side. The string is then written as code plus
		/// table index, or, if it is new, as code with the OrNew bit, length minus one and the
		/// characters.
		/// </summary>
		private void TryCompress(string tag, ByteArrayReader reader, ByteArrayWriter writer)
		{
			char lastChar = (char)writer.LastByte;
			char secondLastChar = (char)writer.SecondLastByte;

			int index = this.stringTags.IndexOf(tag);
			
			char peekChar = (char)reader.Peek();
			
			Code code = Code.String;
			// For "<Item>", the '<' already written and the '>' still to come are both dropped,
			// and FullOpeningTag plus one index byte stands for six bytes.
			if (lastChar == '<')
			{
				if (peekChar == '>')
				{
					code = Code.FullOpeningTag;
					writer.ClearLastByte();
					reader.SkipByte();
				}
				else
				{
					code = Code.OpeningTag;
					writer.ClearLastByte();
				}
			}
			else if (secondLastChar == '<' && lastChar == '/' && peekChar == '>')
			{
				code = Code.FullClosingTag;
				writer.ClearLast2Bytes();
				reader.SkipByte();
			}
			else if (lastChar == '"' && peekChar == '"')
			{
				code = Code.QuotedString;
				writer.ClearLastByte();
				reader.SkipByte();
				if (Char.IsDigit(tag[0]))
				{
					WriteNumericCode(tag, writer, true);
					return;
				}
				// ReadString keeps the slashes after "http:", so each of these URIs arrives as one
				// string and gets a fixed code.
				if (tag.Length == 41 && tag == "http://www.w3.org/2001/XMLSchema-instance")
				{
					writer.WriteByte((byte)Code.QuotedHttpXmlSchemaInstance);
					return;
				}
				if (tag.Length == 32 && tag == "http://www.w3.org/2001/XMLSchema")
				{
					writer.WriteByte((byte)Code.QuotedHttpXmlSchema);
					return;
				}
			}
			else if (lastChar == ' ' && peekChar == '=')
			{
				code = Code.SpaceAttributeEquals;
				writer.ClearLastByte();
				reader.SkipByte();
				if (tag == "Id")
				{
					writer.WriteByte((byte)Code.SpaceAttributeIdEquals);
					return;
				}
				if (tag == "Name")
				{
					writer.WriteByte((byte)Code.SpaceAttributeNameEquals);
					return;
				}
			}
			else if (peekChar == '=')
			{
				code = Code.AttributeEquals;
				reader.SkipByte();
			}
			else if (peekChar == ' ')
			{
				code = Code.StringSpace;
				reader.SkipByte();
			}
			else if (lastChar == '&' && peekChar == ';')
			{
				if (CompressEntities(tag, reader, writer))
					return;
			}
			else if (Char.IsDigit(tag[0]))
			{
				WriteNumericCode(tag, writer, false);
				return;
			}

			// Adding in output order keeps table positions in step with the decompressor, which
			// adds each new string in the same order.
			if (index < 0)
			{
				writer.WriteByte((byte)((byte)code | (byte)Code.OrNew));
				writer.WriteByte((byte)(tag.Length - 1));
				writer.WriteString(tag);
				writer.Flush();
				this.stringTags.Add(tag);
			}
			else
			{
				writer.WriteByte((byte)code);
				// A TagArray index is below 256; after 256 additions the oldest entries are
				// overwritten.
				writer.WriteByte((byte)index);
				writer.Flush();
			}
		}

		private void WriteNumericCode(string tag, ByteArrayWriter writer, bool quoted)
		{
			int index = numericTags.IndexOf(tag);
			if (index < 0)
			{
				writer.WriteByte((byte)(quoted ? Code.NewQuotedNumeric : Code.NewNumeric));
				writer.WriteByte((byte)(tag.Length - 1));
				writer.WriteString(tag);
				writer.Flush();
				this.numericTags.Add(tag);
			}
			else
			{
				writer.WriteByte((byte)(quoted ? Code.QuotedNumeric : Code.Numeric));
				writer.WriteByte((byte)index);
				writer.Flush();
			}
		}
	}
}
