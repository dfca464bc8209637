using System.Collections.Generic;
using System.Xml;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The texts of the program, read from the embedded text table Texts.xml. An unknown key gives
	/// null.
	/// </summary>
	public class LocalizationService : ILocalizationService
	{
		private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

		public LocalizationService()
		{
			var document = new XmlDocument();
			using (var stream = typeof(LocalizationService).Assembly.GetManifestResourceStream("Zennonix.Empathy.Admin.Texts.xml"))
			{
				document.Load(stream);
			}
			foreach (XmlElement text in document.DocumentElement.SelectNodes("Text"))
			{
				texts[text.GetAttribute("Key")] = text.InnerText;
			}
		}

		public string GetText(string key)
		{
			string text;
			return texts.TryGetValue(key, out text) ? text : null;
		}

		/// <summary>
		/// The names of the values 0 to count - 1 of an enumeration, looked up as the type name
		/// followed by the value, e.g. "State3"; a value without text keeps its number.
		/// </summary>
		public string[] CreateNames(string enumType, int count)
		{
			var names = new string[count];
			for (var i = 0; i < count; i++)
			{
				names[i] = GetText(enumType + i) ?? i.ToString();
			}
			return names;
		}
	}
}
