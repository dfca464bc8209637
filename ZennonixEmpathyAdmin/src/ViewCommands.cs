/*
 * Holds the ordered list of document captions paired with the command channels that open them, and
 * the start page builds one tile per entry in this order. Each key is the caption shown to the
 * user, and each value is the channel name broadcast on a click. Every channel here begins with
 * "View.".
 */
using System.Collections.Generic;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The documents of the View menu and the start page tiles: caption and command channel.
	/// </summary>
	public static class ViewCommands
	{
		/// <summary>
		/// The array behind this IList has a fixed size: Add or Remove throws
		/// NotSupportedException, while an entry can still be replaced by index.
		/// </summary>
		public static readonly IList<KeyValuePair<string, string>> Documents = new[]
		{
			Entry("Tenants", "View.TenantEditor"),
			Entry("Users", "View.UserEditor"),
			Entry("Groups", "View.GroupEditor"),
			Entry("Roles", "View.RoleEditor"),
			Entry("Security settings", "View.Security"),
			Entry("Servers", "View.ServerConfiguration"),
			Entry("Module catalogue", "View.ModuleEditor"),
			Entry("Routings", "View.Routing"),
			Entry("Agendas", "View.AgendaEditor"),
			Entry("Invitations", "View.Invitation"),
			Entry("Surveys", "View.Survey"),
			Entry("Text blocks", "View.TextBlock"),
			Entry("Pop-up scripting", "View.PopUpScripting"),
			Entry("Localisation", "View.Localization"),
			Entry("Portal", "View.PortalEditor"),
			Entry("Static content", "View.StaticContentEditor"),
			Entry("Media library", "View.MediaEditor"),
			Entry("Theme switcher", "View.ThemeSwitcher"),
			Entry("TV background", "View.TvBackgroundEditor"),
			Entry("Chat transcript", "View.ChatTranscript"),
			Entry("Screen recording", "View.ScreenRecording"),
			Entry("Video ident", "View.VideoIdent"),
			Entry("Waiting time formula", "View.WaitingTimeFormula"),
			Entry("WhatsApp and Facebook", "View.WhatsAppConfiguration"),
			Entry("System usage", "View.SystemUsage"),
			Entry("Reported abuse", "View.ReportedAbuse"),
		};

		private static KeyValuePair<string, string> Entry(string caption, string channel)
		{
			return new KeyValuePair<string, string>(caption, channel);
		}
	}
}
