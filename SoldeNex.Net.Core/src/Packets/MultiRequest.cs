using System;
using System.Xml.Serialization;

namespace SoldeNex.Net.Core.Packets
{
	/// <summary>
	/// Implements a request that can be sent multiple times and
	/// returns multiple responses.
	/// </summary>
	[Serializable]
	public abstract class MultiRequest : Request
	{
		#region Constructors

		/// <summary>
		/// Adds no members; the type alone marks requests that expect several responses.
		/// </summary>
		protected MultiRequest()
		{
		}

		#endregion
	}
}
