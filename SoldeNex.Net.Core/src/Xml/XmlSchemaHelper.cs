using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using SoldeNex.Net.Core.Packets;

namespace SoldeNex.Net.Core.Xml
{
	/// <summary>
	/// Help class for getting exported XML schemas.
	/// </summary>
	class XmlSchemaHelper
	{
		#region Private Fields

		readonly XmlReflectionImporter importer;
		readonly XmlSchemaExporter exporter;

		/// <summary>
		/// One shared schema collects all added types, so GetXsd returns a single combined
		/// document.
		/// </summary>
		readonly XmlSchema schema = new XmlSchema();
		readonly XmlSchemas schemaCollection = new XmlSchemas();

		#endregion

		public XmlSchemaHelper()
		{
			schemaCollection.Add(schema);
			importer = new XmlReflectionImporter();
			exporter = new XmlSchemaExporter(schemaCollection);
		}

		#region Public Methods
		/// <summary>
		/// Adds a type definition with specified tag name to grow internal XSD document representation.
		/// </summary>
		/// <param name="tagName">Root tag name for type definition.</param>
		/// <param name="type">Type to export.</param>
		public void Add(string tagName, Type type)
		{
			// The given tag name overrides the type's own root element name.
			XmlTypeMapping xtm = importer.ImportTypeMapping(type, new XmlRootAttribute(tagName));
			exporter.ExportTypeMapping(xtm);
		}

		/// <summary>
		/// Fetches complete XML schema for types added for serializing purposes.
		/// </summary>
		/// <returns>
		/// XSD file
		/// </returns>
		public string GetXsd()
		{
			using (MemoryStream stream = new MemoryStream(65536))
			{
				schema.Write(stream);
				// ToArray still works after Close on a MemoryStream, so closing before reading is
				// fine.
				stream.Close();
				return System.Text.Encoding.UTF8.GetString(stream.ToArray());
			}
		}
		#endregion
	}
}
