using System;

namespace Zennonix.Empathy.Admin.Data.Configuration
{
	/// <summary>
	/// Stored parameter values separate lines with "\n"; a multi-line text box uses "\r\n".
	/// </summary>
	public static class Model
	{
        public static string ToMultilineText(string stored)
        {
            return stored == null ? null : stored.Replace("\r\n", "\n").Replace("\n", "\r\n");
        }

        public static string FromMultilineText(string text)
        {
            return text == null ? null : text.Replace("\r\n", "\n");
        }
	}
}
