using System;
using System.Xml;

namespace SoldeNex.Net.Core.Xml
{
	class XmlParseHelper
	{
		#region Constructors

		private XmlParseHelper()
		{			
		}
		#endregion

		/// <summary>
		/// Returns the tag name of the leading element in the given XML.
		/// </summary>
		/// <param name="xml">XML document to parse.</param>
		/// <returns>
		/// Tag name.
		/// </returns>
		public static string GetTagName(string xml)
		{
			// Starts at 1 on the assumption that xml[0] is '<'; no whitespace is allowed before
			// it.
			int indx = 1, len = xml.Length;

			for (; indx < len; indx++)
			{
				char tmp = xml[indx];
				if (char.IsWhiteSpace(tmp) || tmp == '>' || tmp == '/')
					break;
			}
			// The name must be followed by a terminator; "<abc" with nothing after it throws.
			if (indx >= len)
				throw new XmlException("GetTagName failed to receive valid XML content.");

			// For "<Login user=...>" this returns "Login".
			return xml.Substring(1, indx - 1);
		}
	}
}
