using System;

namespace SoldeNex.Net.Core.Compression
{
	/// <summary>
	/// Reads a byte array from the front and splits its text into tokens at control characters, one
	/// char per byte.
	/// </summary>
	public sealed class ByteArrayReader
	{
		private readonly byte[] data;
		private int position;

		private readonly int length;
		/// <summary>
		/// Cached so PeekNext needs one bounds comparison; for an empty array it is -1, so PeekNext
		/// returns 0.
		/// </summary>
		private readonly int lengthMinus1;
		private readonly int maxStringLength;
		
		public int Position
		{
			get { return this.position; }
		}

		public bool Done
		{
			get { return this.position == this.length;	}
		}

		public bool IsControlCharacter
		{
			get
			{
				// The current byte is read unchecked, so this throws when Done is true; it is also
				// true when only the following byte is a control character.
				if (ControlCharacter(this.data[this.position])) 
					return true;
				if (this.position + 1 < this.length && ControlCharacter(this.data[this.position + 1])) 
					return true;
				return false;
			}
		}
		
		/// <summary>
		/// Creates a new ByteArrayReader object using the specified data array. The default
		/// value for the maxStringLength is set to be 255.
		/// </summary>
		/// <param name="data">the data to be read</param>
		public ByteArrayReader(byte[] data) : this(data, 255)
		{
		}

		/// <summary>
		/// Creates a new ByteArrayReader object using the specified data array. Maximum string length
		/// of returned strings is specified by maxStringLength parameter.
		/// </summary>
		/// <param name="data">the data to be read</param>
		/// <param name="maxStringLength">the maximum string length of returned strings</param>
		public ByteArrayReader(byte[] data, int maxStringLength)
		{
			if (data == null)
				throw new ArgumentNullException("data");

			if (maxStringLength < 1 || maxStringLength > 256)
				throw new ArgumentOutOfRangeException("maxStringLength", "maxStringLength must be a positive number between 1 and 256");
			
			this.data = data;
			this.length = data.Length;
			this.lengthMinus1 = this.length - 1;
			this.maxStringLength = maxStringLength;
		}

		/// <summary>
		/// Determines whether or not the specified value would represent a control character
		/// </summary>
		/// <param name="value">the value to check</param>
		/// <returns>true - if the value is a control character, false - otherwise</returns>
		/// <remarks>
		/// A control character is one of the following values:
		/// - All UTF-8 characters (all characters with code >= 128)
		/// - Carriage Return (CR, '\r), Linefeed (LF, '\n'), Horizontal Tab (TAB, '\t'), Blank (BLANK, ' ')
		/// - XML control characters: Less Than (LT, '&lt;'), Greater Than (GT, '>'), Slash (SLASH, '/'),
		///   Equals (EQUALS, '='), Quote (QUOTE, '&quot;'), Ampersand (AMP, '&amp;') and Semicolon (SEMI, ';')
		/// </remarks>
		public static bool ControlCharacter(byte value)
		{
			return
				(value >= 128) || // any UTF-8 multi-byte character
				(value == 13) || (value == 10) || (value == 9) || (value == 32) || // CR, NL, TAB, Blank
				(value == 60) || (value == 62) || (value == 47) || (value == 61) || // <, >, /, =
				(value == 34) || (value == 38) || (value == 59); // ", &, ;
		}

		public byte ReadByte()
		{
			// No bounds check: reading at the end throws IndexOutOfRangeException.
			return this.data[this.position++];
		}

		public void SkipByte()
		{
			// Can move past the end, and Done then stays false because it tests equality only.
			this.position ++;
		}
		
		public byte Peek()
		{
			if (this.position >= this.length)
				return 0;
			return this.data[this.position];
		}

		public byte PeekNext()
		{
			if (this.position >= this.lengthMinus1)
				return 0;
			return this.data[this.position + 1];
		}

		public string ReadString()
		{
			// A token longer than maxStringLength is cut there; the rest is left for the next
			// call.
			char[] buffer = new char[this.maxStringLength];
			int count = 0;
			byte nextByte = 0;

			while (this.position != this.length && count < this.maxStringLength)
			{
				nextByte = this.data[this.position];
				if (ControlCharacter(nextByte))
					break;
				// Only bytes below 128 reach here, since higher ones count as control characters,
				// so the char keeps the same code.
				buffer[count ++] = (char)nextByte;
				this.position ++;
			}
			
			// don't break URL patterns: continue reading past 'http:' including the slashes
			if (nextByte == '/' && count == 5 && // prefix match
				buffer[0] == 'h' && buffer[1] == 't' && buffer[2] == 't' && buffer[3] == 'p' && buffer[4] == ':')
			{
				buffer[count ++] = (char)nextByte;
				this.position ++;
				while (this.position != this.length && count < this.maxStringLength)
				{
					nextByte = this.data[this.position];
					if (nextByte != '/' && ControlCharacter(nextByte))
						break;
					buffer[count ++] = (char)nextByte;
					this.position ++;
				}
			}
			return new string(buffer, 0, count);
		}
	}
}
