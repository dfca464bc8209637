/*
 * Holds a case-insensitive dictionary of string settings that can be stored as XML or through
 * runtime serialization. Load and Save hand the work to XmlSerializer, which calls ReadXml and
 * WriteXml. Each entry becomes an element named after its key, with its text in a value attribute.
 */
namespace SoldeNex.Net.Core
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using System.IO;
    using System.Security.Permissions;

    [Serializable]
    public class Settings : Dictionary<string, string>, IXmlSerializable
    {
        #region Constructors

        /// <summary>
        /// Keys compare ordinally and ignore case, so "Port" and "PORT" name the same setting.
        /// </summary>
        public Settings()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        protected Settings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The entries are restored by the base class once the whole graph is read; adding any
            // here would leave the dictionary corrupt afterwards.
        }

        #endregion

        #region Public methods

        public static Settings Load(string fileName)
        {
            using (FileStream fileStream = System.IO.File.OpenRead(fileName))
                return Load(fileStream);
        }

        public static Settings Load(Stream stream)
        {
#pragma warning disable 0618
            return new XmlSerializer(typeof(Settings)).Deserialize(stream) as Settings;
#pragma warning restore 0618
        }

        public void Save(string fileName)
        {
            using (FileStream fileStream = System.IO.File.Create(fileName))
                Save(fileStream);
        }

        public void Save(Stream stream)
        {
#pragma warning disable 0618
            new XmlSerializer(typeof(Settings)).Serialize(stream, this);
#pragma warning restore 0618
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Each entry is added under its own key before the base class adds its data.
            if (info != null)
                foreach (KeyValuePair<string, string> item in this)
                    info.AddValue(item.Key, item.Value);
            base.GetObjectData(info, context);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            // Reads every node after the current one up to the end of the reader. Any element
            // carrying a value attribute becomes an entry named after that element, and a repeated
            // name keeps its last value. Example: <Settings><Port value="80"/></Settings> yields
            // Port = 80.
            while (reader.Read())
            {
                string value = reader.GetAttribute("value");
                if (value != null)
                    base[reader.Name] = value;
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            foreach (KeyValuePair<string, string> item in this)
            {
                // Keys are written as element names, which ReadXml reads back as keys.
                writer.WriteStartElement(item.Key);
                writer.WriteAttributeString("value", item.Value);
                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
