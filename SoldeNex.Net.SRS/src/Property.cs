/*
 * Key/value pair sent to and from the config service, mapped by SoapType to the service's
 * namespace.
 */
using System;
using System.Xml.Serialization;

namespace SoldeNex.Net.SRS
{
	/// <summary>
	/// A key/value pair of a configuration object.
	/// </summary>
	[SoapType("Property", "http://api.example/wsdl/srs")]
	[Serializable]
	public class Property
	{
		private string key;
		private string value;

		/// <summary>
		/// XmlSerializer needs this public parameterless constructor to create instances while
		/// reading replies.
		/// </summary>
		public Property() {
		}

		public Property(string key, string value) {
			this.key = key;
			this.value = value;
		}

		public string Key {
			get { return key; }
			set { key = value; }
		}

		public string Value {
			get { return value; }
			set { this.value = value; }
		}
	}
}
