/*
 * Packets for remote logging: Logging carries a log level, and LogMessage carries one entry's
 * type, calling method and text.
 */
using System;
using System.Xml.Serialization;
using SoldeNex.Net.Core.Log;

namespace SoldeNex.Net.Core.Packets
{
	[Serializable]
	public class Logging : Packet
	{
		[XmlAttribute]
		public LogLevel Level { get; set; }

		public Logging()
		{
		}

		public Logging(LogLevel level)
		{
			Level = level;
		}
	}

	[Serializable]
	public class LogMessage : Packet
	{
		[XmlAttribute]
		public DateTime Timestamp { get; set; }

		[XmlAttribute]
		public string Type { get; set; }
		
		[XmlAttribute]
		public string Method { get; set; }

		public string Message { get; set; }

		public LogMessage()
		{
		}

		public LogMessage(string type, string method, string message)
		{
			// Stamped in UTC here; the parameterless constructor leaves Timestamp at its default.
			Timestamp = DateTime.UtcNow;
			Type = type;
			Method = method;
			Message = message;
		}
	}
}
