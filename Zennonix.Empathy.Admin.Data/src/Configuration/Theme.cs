using System;
using System.Collections.Generic;

namespace Zennonix.Empathy.Admin.Data.Configuration
{
	/// <summary>
	/// Root of a theme file: its colours, templates and screenshots (as image bytes).
	/// </summary>
	[Serializable]
	public class Theme
	{
        public string Name { get; set; }
        public List<ThemeColor> Colors { get; set; }
        public List<ThemeTemplate> Templates { get; set; }
        public List<byte[]> Screenshots { get; set; }

        public Theme()
        {
            Colors = new List<ThemeColor>();
            Templates = new List<ThemeTemplate>();
            Screenshots = new List<byte[]>();
        }
	}

	/// <summary>
	/// A theme colour with its original and its replacement value (0xAARRGGBB).
	/// </summary>
	[Serializable]
	public class ThemeColor : IThemeColor
	{
        public int OriginalColor { get; set; }
        public int NewColor { get; set; }
        public String Name { get; set; }
        public String Status { get; set; }
	}
}
