#pragma warning disable 1591

namespace SoldeNex.Net.Core.Log
{
	/// <summary>
	/// Represents a tag (or attribute) which may be associated with log data.
	/// </summary>
	public class XmlFileTag
	{
		private string tagName;
		private bool isAttribute;

		/// <summary>
		/// Gets or sets the name of the tag or attribute to write associated with a log entry.
		/// If the name is set to null or empty, the element or attribute is not written.
		/// </summary>
		public string TagName {
			get { return tagName; }
			// Empty names are stored as null, so one null check means "not written".
			set { tagName = string.IsNullOrEmpty(value) ? null : value; }
		}

		/// <summary>
		/// Gets or sets whether this instance a tag (if set to false) or an attribute (if set to true) for XmlFileLog.
		/// </summary>
		public bool IsAttribute {
			get { return isAttribute; }
			set { isAttribute = value; }
		}

		internal bool IsDefinedAsAttribute {
			get { return isAttribute && tagName != null; }
		}

		internal bool IsDefinedAsElement {
			get { return !isAttribute && tagName != null; }
		}
		
		internal XmlFileTag(string tagName, bool isAttribute)
		{
			// The constructor bypasses the setter, so an empty string passed here is kept as it is
			// and not turned into null.
			this.tagName = tagName;
			this.isAttribute = isAttribute;
		}
	}
}
