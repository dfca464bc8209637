using System;

namespace Zennonix.Empathy.Admin.Data.Configuration
{
	/// <summary>
	/// A Locale entry of the localization XML.
	/// </summary>
	[Serializable]
	public class LocaleDefinition
	{
		public string Name { get; set; }
	}

	/// <summary>
	/// A Module entry of the localization XML.
	/// </summary>
	[Serializable]
	public class LocaleModule
	{
		public string Name { get; set; }
	}
}
