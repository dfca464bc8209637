using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using SoldeNex.Net.Core.Packets;

namespace SoldeNex.Net.Core.Xml
{
	/// <summary>
	/// Collection of XML serializers instances, since XmlSerializer doesn't contain an XML schema
	/// importer (why not?!), we will have to keep track of XmlSerializers ourselves...
	/// </summary>
	class XmlSerializerCollection
	{
		private readonly Dictionary<Type, XmlSerializer> list = new Dictionary<Type, XmlSerializer>();

		/// <summary>
		/// Fetches a serializer for the given type.
		/// </summary>
		/// <param name="type">Type to fetch serializer for.</param>
		/// <returns>
		/// A serializer.
		/// </returns>
		XmlSerializer GetSerializer(Type type)
		{
			XmlSerializer retVal;
			lock (this)
			{
				// The cache matters because building an XmlSerializer generates code; the lock
				// keeps a type from getting a second serializer.
				if (!list.TryGetValue(type, out retVal))
				{
					retVal = new XmlSerializer(type);
					list[type] = retVal;
				}
			}
			return retVal;
		}

		public string Serialize(Type type, Packet packet)
		{
			XmlSerializer serializer = GetSerializer(type);
			string retVal;
			using (XmlFragmentWriter writer = new XmlFragmentWriter())
			{
				serializer.Serialize(writer, packet);
				retVal = writer.Xml;
				writer.Close();
			}
			return retVal;
		}

		/// <summary>
		/// Deserializes a packet with the given xml.
		/// </summary>
		/// <param name="type">Type of spacket instance.</param>
		/// <param name="xml">Xml to use for deserializing.</param>
		/// <returns>
		/// A deserialized packet.
		/// </returns>
		public Packet Deserialize(Type type, string xml)
		{
			XmlSerializer serializer = GetSerializer(type);
			object retVal;
			using (var reader = new StringReader(xml))
			{
				using (var xmlReader = new XmlTextReader(reader))
				{
					// A null resolver stops external entities and DTDs from being fetched while
					// reading.
					xmlReader.XmlResolver = null;
					retVal = serializer.Deserialize(xmlReader);
				}
			}
			// Returns null when the XML deserializes to something other than a Packet.
			return retVal as Packet;
		}
	}
}
