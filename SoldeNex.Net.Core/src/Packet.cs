/*
 * Abstract base for packets; XML conversion in both directions goes through one static serializer
 * collection, keyed by the given type.
 */
using System;
using System.Xml.Serialization;
using SoldeNex.Net.Core.Xml;

namespace SoldeNex.Net.Core
{
	[Serializable]
	public abstract class Packet
	{
		private static XmlSerializerCollection serializers = new XmlSerializerCollection();

		public static Packet FromXml(Type type, string xml)
		{
			return serializers.Deserialize(type, xml);
		}

		public static string ToXml(Type type, Packet packet)
		{
			return serializers.Serialize(type, packet);
		}

		public virtual string ToXml()
		{
			// GetType() selects the concrete subclass, not Packet.
			return serializers.Serialize(GetType(), this);
		}

		protected Packet()
		{
		}
	}
}
