/*
 * Base for request packets, giving each a new Id from one shared counter.
 */
using System;
using System.Threading;
using System.Xml.Serialization;

namespace SoldeNex.Net.Core.Packets
{
	[Serializable]
	public abstract class Request : Packet
	{
		/// <summary>
		/// Seeded from the UTC time of day in tenths of a second, e.g. noon gives 432000.
		/// </summary>
		private static int uniqueId = (int)(DateTime.UtcNow.TimeOfDay.TotalMilliseconds * 0.01);

		protected static int UniqueId {
			get { return Interlocked.Increment(ref uniqueId); }
		}

		private int id = UniqueId;
		
		[XmlAttribute]
		public int Id {
			get { return id; }
			set { id = value; }
		}
		
		public virtual void GenerateNewId()
		{
			Id = UniqueId;
		}
		
		protected Request()
		{
		}
	}
}
