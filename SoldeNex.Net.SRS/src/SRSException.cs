using System;
using System.Runtime.Serialization;

namespace SoldeNex.Net.SRS
{
	/// <summary>
	/// The exception that is thrown for SRS related errors
	/// </summary>
	[Serializable]
	public class SRSException : Exception
	{
		public SRSException() {
		}

		public SRSException(string message)
			: base(message) {
		}

		public SRSException(string message, Exception innerException)
			: base(message, innerException) {
		}

		/// <summary>
		/// Lets the runtime rebuild this [Serializable] exception from serialized data during
		/// deserialization.
		/// </summary>
		protected SRSException(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}
	}
}
