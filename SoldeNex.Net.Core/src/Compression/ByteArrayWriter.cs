using System;

namespace SoldeNex.Net.Core.Compression
{
	/// <summary>
	/// Growable byte buffer for the compressor. Flush commits everything written so far:
	/// LastByte, SecondLastByte and the Clear calls see only the bytes written since then.
	/// </summary>
	public sealed class ByteArrayWriter : IDisposable
	{
		private byte[] data;
		private int length;
		private int flushed;

		/// <summary>
		/// The last byte written since the last Flush, or 0 when there is none.
		/// </summary>
		public byte LastByte
		{
			get { return this.length - this.flushed >= 1 ? this.data[this.length - 1] : (byte)0; }
		}

		/// <summary>
		/// The second last byte written since the last Flush, or 0 when there is none.
		/// </summary>
		public byte SecondLastByte
		{
			get { return this.length - this.flushed >= 2 ? this.data[this.length - 2] : (byte)0; }
		}

		public ByteArrayWriter(int capacity)
		{
			this.data = new byte[Math.Max(capacity, 16)];
		}

		public void WriteByte(byte value)
		{
			if (this.length == this.data.Length)
				Array.Resize(ref this.data, this.data.Length * 2);
			this.data[this.length++] = value;
		}

		/// <summary>
		/// Writes one byte per character.
		/// </summary>
		public void WriteString(string value)
		{
			for (int i = 0; i < value.Length; i++)
				WriteByte((byte)value[i]);
		}

		public void Flush()
		{
			this.flushed = this.length;
		}

		public void ClearLastByte()
		{
			if (this.length > this.flushed)
				this.length--;
		}

		public void ClearLast2Bytes()
		{
			ClearLastByte();
			ClearLastByte();
		}

		public byte[] ToArray()
		{
			byte[] result = new byte[this.length];
			Buffer.BlockCopy(this.data, 0, result, 0, this.length);
			return result;
		}

		public void Dispose()
		{
			this.data = null;
		}
	}
}
