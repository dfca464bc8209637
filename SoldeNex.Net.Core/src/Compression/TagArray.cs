using System;

namespace SoldeNex.Net.Core.Compression
{
	/// <summary>
	/// Ring of the last 256 tags, with a 1024-slot open-addressing hash index for lookup by string.
	/// </summary>
	public sealed class TagArray
	{
		private readonly string[] tags;
		/// <summary>
		/// Slots hold tag index + 1, so 0 marks an empty slot.
		/// </summary>
		private readonly int[] buckets;
		/// <summary>
		/// Slot + 1 for each tag, so a tag overwritten after wrap-around has its slot cleared.
		/// </summary>
		private readonly int[] bucketIndexes;
		
		private int position;
		
		public string this[int index]
		{
			get { return this.tags[index]; }
		}
		
		public int Position
		{
			get { return this.position; }
		}

		public TagArray()
		{
			this.tags = new string[256];
			this.buckets = new int[1024];
			this.bucketIndexes = new int[256];
		}

		public void Add(string tag)
		{
			if (tag == null)
				throw new ArgumentNullException("tag");

			// gurantee that the previously overwritten tag is removed from the hashtable
			int bucketIndex = this.bucketIndexes[this.position];
			if (bucketIndex > 0)
			{
				this.buckets[bucketIndex - 1] = 0;
			}

			// add the new tag to end of the array
			this.tags[this.position] = tag;

			// find an empty entry in the hash table
			int index = tag.GetHashCode() & 0x3FF;  // 0x3FF = 1023
			// At most 256 of the 1024 slots are ever filled, so probing always finds an empty one.
			while (this.buckets[index] != 0)
			{
				index = (index + 1) & 0x3FF;    // 0x3FF = 1023
			}

			// store the tag index in the hash table
			this.buckets[index] = this.position + 1;

			// store the hash index so that we remove the previous tag if overwritten
			this.bucketIndexes[this.position] = index + 1;
			
			// wrap-around at 256 (0x100)
			this.position = ((this.position + 1) & 0xFF);
		}

		public void Add(byte[] tag)
		{
			if (tag == null)
				throw new ArgumentNullException("tag");

			// Each byte becomes the char with the same code, so GetBytes returns the same bytes.
			char[] chars = new char[tag.Length];
			for (int i = 0; i < tag.Length; i++)
				chars[i] = (char)tag[i];
			this.Add(new String(chars));
		}

		public int IndexOf(string tag)
		{
			if (tag == null)
				throw new ArgumentNullException("tag");

			int index = tag.GetHashCode() & 0x3FF;  // 0x3FF = 1023;
			while (true)
			{
				int num = this.buckets[index];
				// An empty slot ends the probe: the tag is not present.
				if (num-- == 0)
					return -1;
				// Duplicate tags get separate entries; the first one found while probing is
				// returned.
				if (tag == this.tags[num])
					return num;
				index = (index + 1) & 0x3FF;   // 0x3FF = 1023
			}
		}
		
		public byte[] GetBytes(int index)
		{
			string tag = this.tags[index];
			byte[] bytes = new byte[tag.Length];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = (byte)tag[i];
			return bytes;
		}
	}
}
