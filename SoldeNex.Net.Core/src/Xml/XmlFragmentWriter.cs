using System.IO;
using System.Text;
using System.Xml;

namespace SoldeNex.Net.Core.Xml
{
	/// <summary>
	/// A serialization customization class for serializing a class info.
	/// </summary>
	class XmlFragmentWriter : XmlTextWriter
	{
		private bool skip = false;

		static readonly System.Text.Encoding encoding = System.Text.Encoding.UTF8;

		/// <summary>
		/// Gets the packet XML string by converting BaseStream using
		/// UTF8 encoding to the XML fragment string.
		/// </summary>
		public string Xml { get { return encoding.GetString(((MemoryStream)(BaseStream)).ToArray()); } }

		/// <summary>
		/// Constructs a new XmlFragmentWriter.
		/// </summary>
		public XmlFragmentWriter()
			: base(new MemoryStream(2048), null)
		{			
		}

		/// <summary>
		/// Overridden to remove XML header and xml schema declarations.
		/// </summary>
		public override void WriteStartAttribute(string prefix, string localName, string ns)
		{
			// Suppresses the xmlns:xsd and xmlns:xsi declarations that XmlSerializer writes by
			// default.
			if (prefix == "xmlns")
				if (localName == "xsd" || localName == "xsi")
				{
					// The flag makes WriteString and WriteEndAttribute swallow the rest of the
					// skipped attribute.
					skip = true;
					return;
				}

			base.WriteStartAttribute(prefix, localName, ns);
		}

		/// <summary>
		/// Overridden to remove XML header and xml schema declarations.
		/// </summary>
		public override void WriteString(string text)
		{
			if (!skip)
				base.WriteString(text);
		}

		/// <summary>
		/// Overridden to remove XML header and xml schema declarations.
		/// </summary>
		public override void WriteEndAttribute()
		{
			if (skip)
			{
				skip = false;
				return;
			}

			base.WriteEndAttribute();
		}

		/// <summary>
		/// Left empty so no XML declaration is written and the output is a bare fragment.
		/// </summary>
		public override void WriteStartDocument()
		{
		}
	}
}
