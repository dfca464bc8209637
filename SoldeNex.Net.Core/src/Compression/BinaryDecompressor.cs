using System;
using System.Data;
using System.IO;

namespace SoldeNex.Net.Core.Compression
{
	public class BinaryDecompressor
	{
		#region Properties

		/// <summary>
		/// Gets the shared tag array that holds all decompressed strings. The content
		/// of this tag array may differ from the content of the corresponding array
		/// located in the compressor method for a single message. However, both arrays
		/// together hold all string values ever passed to the compressor.
		/// </summary>
		public TagArray StringTags
		{
			get { return stringTags; }
		}
		
		/// <summary>
		/// Gets the shared tag array that holds all decompressed numeric strings. The content
		/// of this tag array may differ from the content of the corresponding array
		/// located in the compressor method for a single message. However, both arrays
		/// together hold all string values ever passed to the compressor.
		/// </summary>
		public TagArray NumericTags
		{
			get { return numericTags; }
		}

		#endregion Properties

		#region Static data members

		// binary attribute strings
		/// <summary>
		/// =" Id="
		/// </summary>
		private static readonly byte[] attrIdEquals = new byte[] { 32, 73, 100, 61 };
		/// <summary>
		/// =" Name="
		/// </summary>
		private static readonly byte[] attrNameEquals = new byte[] { 32, 78, 97, 109, 101, 61 };

		// binary element strings
		/// <summary>
		/// =/>
		/// </summary>
		private static readonly byte[] closingTag = new byte[] { 47, 62 };

		/// <summary>
		/// =" />
		/// </summary>
		private static readonly byte[] closingTag2 = new byte[] { 32, 47, 62 };

		// XML entity strings
		/// <summary>
		/// =&lt;
		/// </summary>
		private static readonly byte[] entityLt = new byte[] { 38, 108, 116, 59 };
		
		/// <summary>
		/// =&gt;
		/// </summary>
		private static readonly byte[] entityGt = new byte[] { 38, 103, 116, 59 };
		
		/// <summary>
		/// =&amp;
		/// </summary>
		private static readonly byte[] entityAmp = new byte[] { 38, 97, 109, 112, 59 };
		
		/// <summary>
		/// =&quote;
		/// </summary>
		private static readonly byte[] entityQuote = new byte[] { 38, 113, 117, 111, 116, 101, 59 };
		
		/// <summary>
		/// =\r\n\t\t\t\t\t\t\t\t\t
		/// </summary>
		private static readonly byte[] crlfData = new byte[] { 13, 10, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9 };
		
		/// <summary>
		/// ="http://www.w3.org/2001/XMLSchema-instance"
		/// </summary>
		private static readonly byte[] quotedHttpXmlSchemaInstance = System.Text.Encoding.UTF8.GetBytes("\"http://www.w3.org/2001/XMLSchema-instance\"");
		
		/// <summary>
		/// ="http://www.w3.org/2001/XMLSchema"
		/// </summary>
		private static readonly byte[] quotedHttpXmlSchema = System.Text.Encoding.UTF8.GetBytes("\"http://www.w3.org/2001/XMLSchema\"");

		#endregion Static data members
		
		#region Instance data members
		
		private readonly TagArray stringTags = new TagArray();
		private readonly TagArray numericTags = new TagArray();

		#endregion Instance data members
		
		public byte[] Decompress(byte[] data)
		{
			if (data == null)
				throw new ArgumentNullException("data");

			using (MemoryStream result = new MemoryStream(data.Length * 4))
			{
				int position = 0;
				while (position < data.Length)
				{
					byte controlChar = data[position++];
					
					if (controlChar < 128)
					{
						// we have a non-compressed character
						result.WriteByte(controlChar);
						continue;
					}

					// we have a compression code
					Code code = (Code)controlChar;
					
					switch (code)
					{
						// these codes rely on an already known tag value...
						case Code.String:
						case Code.StringSpace:
						case Code.QuotedString:
						case Code.OpeningTag:
						case Code.FullOpeningTag:
						case Code.FullClosingTag:
						case Code.AttributeEquals:
						case Code.SpaceAttributeEquals:
							DecompressString(data, ref position, code, result);
							break;
						
						// these codes define a new tag value and add it to the tag array...
						case Code.NewString:
						case Code.NewStringSpace:
						case Code.NewQuotedString:
						case Code.NewOpeningTag:
						case Code.NewFullOpeningTag:
						case Code.NewFullClosingTag:
						case Code.NewAttributeEquals:
						case Code.NewSpaceAttributeEquals:
							DecompressNewString(data, ref position, code, result);
							break;
						
						// these codes rely on an already known tag value...
						case Code.Numeric:
						case Code.QuotedNumeric:
							DecompressNumeric(data, ref position, code, result);
							break;

						// these codes define a new tag value and add it to the tag array...
						case Code.NewNumeric:
						case Code.NewQuotedNumeric:
							DecompressNewNumeric(data, ref position, code, result);
							break;

						// these new-line/tab counts are default codes..
						case Code.NewLine:
						case Code.NewLine1Tab:
						case Code.NewLine2Tab:
						case Code.NewLine3Tab:
						case Code.NewLine4Tab:
						case Code.NewLine5Tab:
						case Code.NewLine6Tab:
						case Code.NewLine7Tab:
						case Code.NewLine8Tab:
						case Code.NewLine9Tab:
						case Code.NewLine10Tab:
						case Code.NewLine11Tab:
						case Code.NewLine12Tab:
						case Code.NewLine13Tab:
						case Code.NewLine14Tab:
						case Code.NewLine15Tab:
							int tabCount = (int)code - (int)Code.NewLine;
							result.Write(crlfData, 0, tabCount + 2); 
							break;

						// these crlf's are dynamic codes...
						case Code.Utf:
						case Code.Utf2Chars:
						case Code.Utf3Chars:
						case Code.Utf4Chars:
						case Code.Utf5Chars:
						case Code.Utf6Chars:
						case Code.Utf7Chars:
						case Code.Utf8Chars:
						case Code.Utf9Chars:
						case Code.Utf10Chars:
						case Code.Utf11Chars:
						case Code.Utf12Chars:
						case Code.Utf13Chars:
						case Code.Utf14Chars:
						case Code.Utf15Chars:
						case Code.Utf16Chars:
							int count = ((int)code - (int)Code.Utf) + 1;
							result.Write(data, position, count);
							position += count;
							break;

						// these are static codes...
						default:
							byte[] staticData = GetStaticData(code);
							result.Write(staticData, 0, staticData.Length); 
							break;
					}
					
				}
				
				return result.ToArray();
			}
		}
		
		private static byte[] GetStaticData(Code code)
		{
			switch (code)
			{
				case Code.SpaceAttributeIdEquals: return attrIdEquals;
				case Code.SpaceAttributeNameEquals: return attrNameEquals;
				case Code.ClosingTag: return closingTag;
				case Code.SpaceClosingTag: return closingTag2;
				case Code.EntityLT: return entityLt;
				case Code.EntityGT: return entityGt;
				case Code.EntityAmp: return entityAmp;
				case Code.EntityQuote: return entityQuote;
				case Code.QuotedHttpXmlSchemaInstance: return quotedHttpXmlSchemaInstance;
				case Code.QuotedHttpXmlSchema: return quotedHttpXmlSchema;
				default: throw new DataException(String.Format("Binary data contains unexpected code (0x{0:X2})", (int)code));
			}
		}
		
		private void DecompressString(byte[] data, ref int pos, Code code, Stream result)
		{
			int index = data[pos++];
			byte[] tag = stringTags.GetBytes(index);
				switch (code)
			{
				case Code.String:
					result.Write(tag, 0, tag.Length);
					break;
				case Code.StringSpace:
					result.Write(tag, 0, tag.Length);
					result.WriteByte((byte)' ');
					break;
				case Code.QuotedString:
					result.WriteByte((byte)'\"');
					result.Write(tag, 0, tag.Length);
					result.WriteByte((byte)'\"');
					break;
				case Code.OpeningTag:
					result.WriteByte((byte)'<');
					result.Write(tag, 0, tag.Length);
					break;
				case Code.FullOpeningTag:
					result.WriteByte((byte)'<');
					result.Write(tag, 0, tag.Length);
					result.WriteByte((byte)'>');
					break;
				case Code.FullClosingTag:
					result.WriteByte((byte)'<');
					result.WriteByte((byte)'/');
					result.Write(tag, 0, tag.Length);
					result.WriteByte((byte)'>');
					break;
				case Code.AttributeEquals:
					result.Write(tag, 0, tag.Length);
					result.WriteByte((byte)'=');
					break;
				case Code.SpaceAttributeEquals:
					result.WriteByte((byte)' ');
					result.Write(tag, 0, tag.Length);
					result.WriteByte((byte)'=');
					break;
				default:
					throw new DataException(String.Format("Binary data contains unexpected code (0x{0:X2})", (int)code));
			}
		}
		
		private void DecompressNewString(byte[] data, ref int pos, Code code, Stream result)
		{
			int length = data[pos++] + 1;
			byte[] tag = new byte[length];
			Array.Copy(data, pos, tag, 0, length);
			pos += length;
			this.stringTags.Add(tag);

			switch (code)
			{
				case Code.NewString:
					result.Write(tag, 0, length);
					break;
				case Code.NewStringSpace:
					result.Write(tag, 0, length);
					result.WriteByte((byte)' ');
					break;
				case Code.NewQuotedString:
					result.WriteByte((byte)'\"');
					result.Write(tag, 0, length);
					result.WriteByte((byte)'\"');
					break;
				case Code.NewOpeningTag:
					result.WriteByte((byte)'<');
					result.Write(tag, 0, length);
					break;
				case Code.NewFullOpeningTag:
					result.WriteByte((byte)'<');
					result.Write(tag, 0, length);
					result.WriteByte((byte)'>');
					break;
				case Code.NewFullClosingTag:
					result.WriteByte((byte)'<');
					result.WriteByte((byte)'/');
					result.Write(tag, 0, length);
					result.WriteByte((byte)'>');
					break;
				case Code.NewAttributeEquals:
					result.Write(tag, 0, length);
					result.WriteByte((byte)'=');
					break;
				case Code.NewSpaceAttributeEquals:
					result.WriteByte((byte)' ');
					result.Write(tag, 0, length);
					result.WriteByte((byte)'=');
					break;
				default:
					throw new DataException(String.Format("Binary data contains unexpected code (0x{0:X2})", (int)code));
			}
		}
		
		private void DecompressNumeric(byte[] data, ref int pos, Code code, Stream result)
		{
			int index = data[pos++];
			byte[] tag = numericTags.GetBytes(index);
			switch (code)
			{
				case Code.Numeric:
					result.Write(tag, 0, tag.Length);
					break;
				case Code.QuotedNumeric:
					result.WriteByte((byte)'\"');
					result.Write(tag, 0, tag.Length);
					result.WriteByte((byte)'\"');
					break;
				default:
					throw new DataException(String.Format("Binary data contains unexpected code (0x{0:X2})", (int)code));
			}
		}
		
		private void DecompressNewNumeric(byte[] data, ref int pos, Code code, Stream result)
		{
			int length = data[pos++] + 1;
			byte[] tag = new byte[length];
			Array.Copy(data, pos, tag, 0, length);
			pos += length;
			this.numericTags.Add(tag);

			switch (code)
			{
				case Code.NewNumeric:
					result.Write(tag, 0, length);
					break;
				case Code.NewQuotedNumeric:
					result.WriteByte((byte)'\"');
					result.Write(tag, 0, length);
					result.WriteByte((byte)'\"');
					break;
				default:
					throw new DataException(String.Format("Binary data contains unexpected code (0x{0:X2})", (int)code));
			}
		}
	}
}
