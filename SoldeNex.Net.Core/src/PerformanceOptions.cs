using System;

namespace SoldeNex.Net.Core
{
	/// <summary>
	/// Peformance options flags. Describes how much information a packet
	/// should return in a response.
	/// </summary>
	/// <remarks>
	/// Currently only used in GetPerformancePacket.
	/// <seealso cref="SoldeNex.Net.Core.Packets.GetPerformancePacket"/>
	/// </remarks>
	[Flags]
	public enum PerformanceOptions
	{
		/// <summary>No additional information requested</summary>
		None = 0x00,
		/// <summary>Returns top 10 list</summary>
		Top10 = 0x01,
		/// <summary>Returns registrations during last hour.</summary>
		LastHour = 0x02
	}
}
