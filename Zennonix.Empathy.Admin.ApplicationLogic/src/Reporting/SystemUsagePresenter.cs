/*
 * Presents system usage: it turns reporting statistics and live session lists into display items,
 * and builds embeddable HTML snippets for the selected tenant and its groups. Injected services
 * supply all data. Sessions are cached in a dictionary keyed by session id, refreshed with deltas
 * through lastAccess and rebuilt in full once nextFullRefresh has passed. OnViewShown sets the
 * global and agent-name flags, and FetchSessions reads them to decide which names to hide.
 * agentSessions, customerSessions and groupNames keep anonymized labels stable across calls, and
 * both fragment builders resolve script hosts through GetCachingServer.
 */
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.ApplicationLogic.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.ReportingClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Reporting
{
	/// <summary>
	/// Maintains the system overview.
	/// </summary>
	public class SystemUsagePresenter : PresenterBase<ISystemUsageView>, ISystemUsagePresenter
	{
		[Inject]
		public IReportingService
			ReportingService { get; set; }
		[Inject]
		public ISystemService
			SystemService { get; set; }
		[Inject]
		public ITenantRepository
			TenantRepository { get; set; }
		[Inject]
		public IGroupRepository
			GroupRepository { get; set; }
		[Inject]
		public ILocalizationService
			LocalizationService { get; set; }
		[Inject]
		public IConfigurationService
			ConfigurationService { get; set; }
		[Inject]
		public IExceptionHandler
			ExceptionHandler { get; set; }
		
		[Inject]
		public ICurrentAccess
			CurrentAccess { get; set; }

		#region Fields

		/// <summary>
		/// Cache of reported sessions keyed by session id. RefreshSessions merges each delta into
		/// it, drops stale entries, and clears it on a full refresh or when any call fails.
		/// </summary>
		private readonly Dictionary<string, ReportSession>
			sessions = new Dictionary<string, ReportSession>();
		/// <summary>
		/// Logins seen as agents, in first-seen order; a login's position plus one is the number in
		/// its "Agent n" label. Entries are only ever added, so a login keeps its number for as
		/// long as the presenter lives.
		/// </summary>
		private readonly List<string>
			agentSessions = new List<string>();
		/// <summary>
		/// Customer session ids in first-seen order, giving the number in "Customer n". The offline
		/// branch of AnonymizeSession searches this list by login.
		/// </summary>
		private readonly List<string>
			customerSessions = new List<string>();
		/// <summary>
		/// Display group per raw group name, fixed by the first session anonymized in that group;
		/// later sessions of the same group reuse it.
		/// </summary>
		private readonly Dictionary<string, string>
			groupNames = new Dictionary<string, string>();

		/// <summary>
		/// UTC time after which RefreshSessions discards the cache and fetches everything again;
		/// DateTime.MinValue forces this on the next call.
		/// </summary>
		private DateTime
			nextFullRefresh;
		/// <summary>
		/// Marker passed to GetSessions so that only changes since then come back;
		/// DateTime.MinValue requests all sessions.
		/// </summary>
		private DateTime
			lastAccess;
		/// To add a language to the list of languages add an item with the following format :
		/// 	("TwoLetter_CountryCode" , "LanguageDisplayName"),
		private Dictionary<string, string>
			Languages = new Dictionary<string, string> { { "de-DE", "Deutsch" }, { "en-EN", "English" }, { "nl-NL", "Nederlands" }, { "fr-FR", "Français" }, { "it-IT", "Italiano" }, { "es-ES", "Español" }, { "hu-HU", "Magyar" } };

		#endregion

		#region Properties

		/// <summary>
		/// Set only by OnViewShown, when Shift is held and the user is a super user. When true,
		/// sessions of every tenant are fetched and no names are anonymized; nothing here sets it
		/// back to false.
		/// </summary>
		public bool ShowGlobalSessions
		{
			get;
			private set;
		}

		/// <summary>
		/// True when the tenant parameter allows real agent names. It exempts only agent-type
		/// sessions from anonymization.
		/// </summary>
		public bool ShowAgentSessions
		{
			get;
			private set;
		}

		/// <summary>
		/// Culture name used for the pv_language_ class in generated fragments; null or empty falls
		/// back to the current thread's UI culture.
		/// </summary>
		private string SelectedLanguage
		{
			get;
			set;
		}

		public IEnumerable<IGroup> AllGroups
		{
			get
			{
				// Resolved on every read, so it always follows the currently selected tenant.
				return GroupRepository.FindByTenantId(TenantRepository.SelectedTenantId);
			}
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// In global mode the flags are left as they are, because that view already spans all
		/// tenants; otherwise OnViewShown reads the new tenant's parameter.
		/// </summary>
		[Subscribe("Tenant.Changed", Thread = DeliveryThread.UserInterface)]
		public void OnTenantChanged(object sender, EventArgs e)
		{
			// The new tenant's sessions are fetched in full, and its own parameter decides on
			// agent names.
			nextFullRefresh = DateTime.MinValue;
			ShowAgentSessions = false;
			if (!ShowGlobalSessions)
				OnViewShown();
			View.UpdateContent();
		}

		/// <summary>
		/// Shift with super-user access switches to global mode and returns before the tenant
		/// parameter is read. The parameter is compared to "True" ignoring case; a missing
		/// parameter or any other value leaves ShowAgentSessions unchanged and does not set it to
		/// false.
		/// </summary>
		protected override void OnViewShown()
		{
			if (Control.ModifierKeys == Keys.Shift && CurrentAccess.IsSuperUser)
			{
				ShowGlobalSessions = true;

				return;
			}

			var parameters = ConfigurationService.GetTenantParameters(TenantRepository.SelectedTenantId);
			var showAgentSessionsParameter = parameters.FirstOrDefault(p => p.Name == "ShowAgentSessions");

			if (showAgentSessionsParameter != null && String.Equals(showAgentSessionsParameter.Value, "True", StringComparison.OrdinalIgnoreCase))
			{
				ShowAgentSessions = true;
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Fetches statistics per category and localizes group names and some keys in place. The
		/// raw GroupBy is saved before localization so the Host and Flash checks still compare
		/// untranslated names. Within a Host group, keys starting with "ws-" are renumbered in
		/// order (first Machine1, next Machine2), and counter restarts for each group.
		/// </summary>
		public IEnumerable<SystemStatistics> FetchSystemUsage(DateTime startDate, DateTime endDate, string clientType)
		{
			var q = new StatisticsQuery() { StartDate = startDate, EndDate = endDate, ClientType = clientType };
			var data = ReportingService.GetSystemStatistics(q).ToList();

			foreach (var statList in data)
			{
				var counter = 1;
				var groupBy = statList.GroupBy;

				statList.GroupBy = Localize(groupBy);

				foreach (var stat in statList.Statistics)
				{
					if (groupBy == "Host" && stat.Key.StartsWith("ws-", StringComparison.OrdinalIgnoreCase))
					{
						stat.Key = Localize("Machine") + (counter++);
					}
					else if (groupBy == "Flash" && stat.Key == "0")
					{
						stat.Key = Localize("NoFlash");
					}
					else if (stat.Key == "Unknown")
					{
						stat.Key = Localize("Unknown");
					}
					else if (stat.Key == "Other")
					{
						stat.Key = Localize("Other");
					}
				}
			}

			return data;
		}

		public bool TenantHasWebRtcModules()
		{
			return TenantModuleCheck.TenantHasWebRtcModules(TenantRepository, ConfigurationService);
		}

		public bool TenantHasMultiChatModule()
		{
			return TenantModuleCheck.TenantHasMultiChatModule(TenantRepository, ConfigurationService);
		}

		/// <summary>
		/// Looks up "Usage" plus the key, for example "Host" becomes "UsageHost", and returns the
		/// key itself when the lookup yields null.
		/// </summary>
		private string Localize(string defaultValue)
		{
			var text = LocalizationService.GetText("Usage" + defaultValue);

			return text ?? defaultValue;
		}

		/// <summary>
		/// An iterator: the refresh, filtering and mapping run only when the result is enumerated,
		/// and each new enumeration refreshes the cache again. Sessions are sorted by their raw
		/// group name before being mapped to display items.
		/// </summary>
		public IEnumerable<ReportSessionItem> FetchSessions(string filter)
		{
			RefreshSessions();

			IEnumerable<ReportSession> list = sessions.Values;

			// Case-insensitive substring match against group, login, display name and status; a
			// null or empty filter keeps every session.
			if (!string.IsNullOrEmpty(filter))
				list = list.Where(s => Match(filter, s.Group, s.Login, s.DisplayName, s.Status));

			foreach (var session in list.OrderBy(s => s.Group))
			{
				var item = new ReportSessionItem
				{
					Name = session.DisplayName,
				};

				// StatusTime is treated as UTC: it is shown in local time, and its age feeds the
				// {1:D02}:{2:D02} timer as minutes and seconds. For example, 125 seconds gives 2
				// and 5, shown as "02:05"; minutes above 99 print more digits.
				var date = session.StatusTime.ToLocalTime();
				var secondsRunning = (int)(DateTime.UtcNow - session.StatusTime).TotalSeconds;
				// The group prefix up to the first underscore is stripped for display: "grp_Sales"
				// becomes "Sales"; a name without "_" stays whole.
				var index = session.Group.IndexOf('_');

				item.Group = index >= 0
					? session.Group.Substring(index + 1)
					: session.Group;

				item.RealId = session.Id;

				// Vidiac sessions are classified by Status text, login and group prefix; all other
				// sessions by IsOffline and ClientType.
				if (session.ClientType == ClientType.Vidiac)
				{
					if (session.Status == "Offline")
					{
						item.SessionType = ReportSessionType.Offline;
						item.StatusText = string.Format(CultureInfo.CurrentUICulture, LocalizationService.GetText("ReportStatusOffline"), date, secondsRunning / 60, secondsRunning % 60);
					}
					else if (session.Login != null)
					{
						string format;

						if (session.Status != null)
						{
							// Status is a comma list: part 0 selects the video-state text, part 1
							// the text-state text, and part 2 is inserted as is. "1,2,Busy" gives
							// ReportTextState2 text, "Busy", ReportVideoState1 text, then the
							// timer. With fewer than three parts only part 0 is used.
							var parts = session.Status.Split(',');
							if (parts.Length >= 3)
								format = LocalizationService.GetText("ReportTextState" + parts[1]) + " " + parts[2] + "  " + LocalizationService.GetText("ReportVideoState" + parts[0]) + " [{1:D02}:{2:D02}]";
							else
								format = LocalizationService.GetText("ReportVideoState" + parts[0]) + " [{1:D02}:{2:D02}]";
						}
						else
						{
							// With no status the format is empty, so the status text is empty too.
							format = string.Empty;
						}

						item.SessionType = ReportSessionType.Agent;
						item.StatusText = string.Format(CultureInfo.CurrentUICulture, format, date, secondsRunning / 60, secondsRunning % 60);
					}
					else if (session.Group.StartsWith("grp_"))
					{
						// A session with no login is connected when its group starts with "grp_";
						// otherwise it is waiting, or blocked when its group starts with
						// "blocked_".
						item.SessionType = ReportSessionType.Customer;
						item.StatusText = string.Format(CultureInfo.CurrentUICulture, LocalizationService.GetText("ReportStatusConnected"), date, secondsRunning / 60, secondsRunning % 60);
					}
					else
					{
						item.SessionType = ReportSessionType.WaitingCustomer;
						item.StatusText = string.Format(CultureInfo.CurrentUICulture, LocalizationService.GetText("ReportStatusWaiting"), date, secondsRunning / 60, secondsRunning % 60);

						if (session.Group.StartsWith("blocked_"))
						{
							item.SessionType = ReportSessionType.Blocked;
						}
					}
				}
				else
				{
					// A non-Vidiac session that is neither offline, agent nor customer gets no
					// type or status text here; its item keeps whatever values it was created
					// with.
					if (session.IsOffline)
					{
						item.SessionType = ReportSessionType.Offline;
						item.StatusText = string.Format(CultureInfo.CurrentUICulture, LocalizationService.GetText("ReportStatusOffline"), date, secondsRunning / 60, secondsRunning % 60);
					}
					else if (session.ClientType == ClientType.Agent)
					{
						string format;

						if (session.Status != null)
						{
							var parts = session.Status.Split(',');
							if (parts.Length >= 3)
								format = LocalizationService.GetText("ReportTextState" + parts[1]) + " " + parts[2] + "  " + LocalizationService.GetText("ReportVideoState" + parts[0]) + " [{1:D02}:{2:D02}]";
							else
								format = LocalizationService.GetText("ReportVideoState" + parts[0]) + " [{1:D02}:{2:D02}]";
						}
						else
						{
							format = string.Empty;
						}

						item.SessionType = ReportSessionType.Agent;
						item.StatusText = string.Format(CultureInfo.CurrentUICulture, format, date, secondsRunning / 60, secondsRunning % 60);
					}
					else if (session.Group.StartsWith("grp_")
					 && session.ClientType == ClientType.Customer)
					{
						item.SessionType = ReportSessionType.Customer;
						item.StatusText = string.Format(CultureInfo.CurrentUICulture, LocalizationService.GetText("ReportStatusConnected"), date, secondsRunning / 60, secondsRunning % 60);
					}
					else if (session.ClientType == ClientType.Customer)
					{

						item.SessionType = ReportSessionType.WaitingCustomer;
						item.StatusText = string.Format(CultureInfo.CurrentUICulture, LocalizationService.GetText("ReportStatusWaiting"), date, secondsRunning / 60, secondsRunning % 60);

						if (session.Group.StartsWith("blocked_"))
						{
							item.SessionType = ReportSessionType.Blocked;
						}
					}
				}

				// Real names are kept only in global mode, or for agent sessions when the tenant
				// allows them. Every other session goes through AnonymizeSession, which can also
				// replace the group.
				if (!ShowAgentSessions || session.ClientType != ClientType.Agent)
				{
					if (!ShowGlobalSessions)
					{
						AnonymizeSession(session, item);
					}
				}

				if (item.SessionType != ReportSessionType.Offline)
				{
					var features = string.Empty;

					// Options is a bit set: 1 adds camera text and 2 adds microphone text, giving
					// "camera, microphone" when both are set. Features stays empty when neither is
					// set, and offline items get none.
					if ((session.Options & 1) != 0)
						features = LocalizationService.GetText("ReportCamera");
					if ((session.Options & 2) != 0)
					{
						if (features.Length != 0)
							features += ", ";
						features += LocalizationService.GetText("ReportMicrophone");
					}

					item.Features = features;
				}

				if (session.CurrentStats != null)
				{
					// CurrentStats holds second counts in the order login, ready, not ready, busy
					// and AcwTime; each is formatted by FormatSeconds.
					var values = session.CurrentStats.Split(',');
					item.LoginTime = FormatSeconds(values[0]);
					item.ReadyTime = FormatSeconds(values[1]);
					item.NotReadyTime = FormatSeconds(values[2]);
					item.BusyTime = FormatSeconds(values[3]);
					item.AcwTime = FormatSeconds(values[4]);
				}

				yield return item;
			}
		}

		/// <summary>
		/// Offline sessions only look up existing numbers and never assign new ones. Agents are
		/// numbered by login and customers by session id, and new entries are appended. Blocked
		/// sessions show the group suffix as their name and return before the group cache is used.
		/// </summary>
		private void AnonymizeSession(ReportSession session, ReportSessionItem item)
		{
			int index;

			if (item.SessionType == ReportSessionType.Offline)
			{
				// An offline login found in neither list is shown simply as the localized
				// "Offline".
				index = agentSessions.IndexOf(session.Login);

				if (index < 0)
				{
					index = customerSessions.IndexOf(session.Login);

					if (index < 0)
						item.Name = LocalizationService.GetText("Offline");
					else
						item.Name = LocalizationService.GetText("Customer") + " " + (index + 1);
				}
				else
				{
					item.Name = LocalizationService.GetText("Agent") + " " + (index + 1);
				}
			}
			else if (item.SessionType == ReportSessionType.Agent)
			{
				index = agentSessions.IndexOf(session.Login);

				if (index < 0)
				{
					// The index is taken before Add, so a new login gets the next number: with two
					// agents already known, a third becomes "Agent 3".
					index = agentSessions.Count;
					agentSessions.Add(session.Login);
				}

				item.Name = LocalizationService.GetText("Agent") + " " + (index + 1);
			}
			else if (item.SessionType == ReportSessionType.Blocked)
			{
				// For the group "blocked_X" the name shown is "X", and the group becomes the
				// localized "Blocked".
				item.Name = session.Group.Substring("blocked_".Length);
				item.Group = LocalizationService.GetText("Blocked");

				return;
			}
			else
			{
				index = customerSessions.IndexOf(session.Id);

				if (index < 0)
				{
					index = customerSessions.Count;
					customerSessions.Add(session.Id);
				}

				item.Name = LocalizationService.GetText("Customer") + " " + (index + 1);
			}

			string group;

			// A group not yet cached takes localized "Global" or the current item's name. If
			// "Customer 3" is the first anonymized in "grp_a", every later session in "grp_a"
			// shows the group "Customer 3".
			if (!groupNames.TryGetValue(session.Group, out group))
			{
				group = session.Group == "Global" ? LocalizationService.GetText("Global") : item.Name;
				groupNames[session.Group] = group;
			}

			item.Group = group;
		}

		/// <summary>
		/// Returns true as soon as any non-null value contains the filter, ignoring case; null
		/// values are skipped.
		/// </summary>
		private static bool Match(string filter, params string[] values)
		{
			foreach (var value in values)
			{
				if (value != null && value.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Hours are unpadded and minutes and seconds use two digits, so 3725 becomes "1:02:05".
		/// Text that does not parse as an invariant integer gives "--:--".
		/// </summary>
		private static string FormatSeconds(string secondsText)
		{
			int seconds;

			if (int.TryParse(secondsText, NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds))
			{
				return string.Format(
					CultureInfo.InvariantCulture,
					"{0}:{1:D02}:{2:D02}",
					seconds / 3600,
					(seconds % 3600) / 60,
					seconds % 60);
			}
			else
			{
				return "--:--";
			}
		}

		/// <summary>
		/// After nextFullRefresh passes, the cache is cleared and lastAccess reset so the complete
		/// list is fetched, and the next full refresh is set one minute ahead. Between full
		/// refreshes only changes since lastAccess are merged. Any exception clears the cache and
		/// lastAccess and is swallowed, so the caller sees no sessions for that call.
		/// </summary>
		private void RefreshSessions()
		{
			try
			{
				ReportSessionsResult result;
				if (DateTime.UtcNow > nextFullRefresh)
				{
					lastAccess = DateTime.MinValue;
					nextFullRefresh = DateTime.UtcNow.AddMinutes(1);
					sessions.Clear();
				}

				if (ShowGlobalSessions)
				{
					// Each tenant is queried with the same marker, and " (tenant name)" is
					// appended to group names so that groups of different tenants stay apart. The
					// earliest LastAccess across tenants becomes the next marker, so no tenant
					// skips changes. With no tenants, min stays DateTime.MaxValue until the next
					// full refresh.
					var globalSessions = new List<ReportSession>();
					var min = DateTime.MaxValue;

					foreach (var tenant in TenantRepository.AllTenants)
					{
						var postfix = " (" + tenant.Name + ")";
						result = ReportingService.GetSessions(tenant.Id, lastAccess);

						if (result.Sessions != null)
						{
							foreach (var session in result.Sessions)
							{
								session.Group += postfix;
							}

							globalSessions.AddRange(result.Sessions);
						}

						if (result.LastAccess < min)
						{
							min = result.LastAccess;
						}
					}

					result = new ReportSessionsResult
					{
						LastAccess = min,
						Sessions = globalSessions.ToArray()
					};
				}
				else
				{
					result = ReportingService.GetSessions(0, lastAccess);
				}

				lastAccess = result.LastAccess;

				// A session id already cached is overwritten, so a delta updates entries in place.
				foreach (var session in result.Sessions)
					sessions[session.Id] = session;

				// Ids are collected first and removed after the loop, because a Dictionary cannot
				// be modified while its values are being enumerated.
				var removeSessions = new List<string>();

				foreach (var session in sessions.Values)
				{
					var isVidiacSession = session.ClientType == ClientType.Vidiac;
					if(isVidiacSession)
					{
						// Vidiac sessions are dropped five minutes after going "Offline".
						if(session.Status == "Offline")
							if(session.StatusTime < DateTime.UtcNow.AddMinutes(-5))
								removeSessions.Add(session.Id);
					}
					else
					{
						// Other sessions are dropped at once when bit 1 of Flags is set, or after
						// being offline for more than five minutes.
						var isUiOrTtsSession = ((int)session.Flags & 1) != 0;
						if(isUiOrTtsSession || (session.IsOffline && session.StatusTime < DateTime.UtcNow.AddMinutes(-5)))
							removeSessions.Add(session.Id);
					}
				}

				removeSessions.ForEach(id => this.sessions.Remove(id));
			}
			catch
			{
				lastAccess = DateTime.MinValue;
				sessions.Clear();
			}
		}

		/// <summary>
		/// On servers of at least the given version, reads the caching server list and returns the
		/// first url whose comma-separated type list contains the fragment type name (trimmed,
		/// ignoring case), with "/" appended when missing. An empty section, no node list or no
		/// match falls back to the tenant-based server address.
		/// </summary>
		public string GetCachingServer(HtmlFragmentType fragmentType)
		{
			if (SystemService.IsMinServerVersion("2.12"))
			{
				// A null XmlResolver stops LoadXml from resolving external resources.
				var xmlDoc = new XmlDocument { XmlResolver = null };
				var sectionString = ConfigurationService.GetEmpathyConfigSection("empathy/environment/caching/servers");
				var url = string.Empty;

				if (string.IsNullOrEmpty(sectionString))
					return TenantRepository.GetTenantBasedServerAddress();

				ExceptionHandler.TrySync(() => xmlDoc.LoadXml(sectionString));

				XmlNodeList nodeList = xmlDoc.SelectNodes("servers/add");

				if (nodeList == null)
					return TenantRepository.GetTenantBasedServerAddress();

				foreach (XmlNode xmlNode in nodeList)
				{
					if (xmlNode.Attributes != null)
					{
						var types = (xmlNode.Attributes["type"].Value ?? "").Split(',');
						url = xmlNode.Attributes["url"].Value;
						if (url != null && !url.EndsWith("/"))
						{
							url += "/";
						}
						if (types.Any(type => string.Equals(type.Trim(), fragmentType.ToString(), StringComparison.OrdinalIgnoreCase)
											  && !string.IsNullOrEmpty(url)))
						{
							return url;
						}
					}
				}
			}
			return TenantRepository.GetTenantBasedServerAddress();
		}

		/// <summary>
		/// Builds snippet text for one fragment type. For Portal without a group, a tenant-level
		/// embed uses the tenant hash; with a group, the group hash is used plus a pv_tenant_
		/// class. Item 0 turns on text-chat start for LinkConnect and chooses video over text for
		/// SimpleConnect. Any other type returns "No code defined".
		/// </summary>
		public string GenerateHtmlFragment(HtmlFragmentType fragmentType, IGroup group, Dictionary<int, bool> items)
		{
			var portalServer = GetCachingServer(HtmlFragmentType.Portal);
			var linkConnectServer = GetCachingServer(HtmlFragmentType.LinkConnect);
			var simpleConnectServer = GetCachingServer(HtmlFragmentType.SimpleConnect);

			var language = !String.IsNullOrEmpty(SelectedLanguage) ? SelectedLanguage : Thread.CurrentThread.CurrentUICulture.Name;
			var languageTag = "pv_language_" + language;

			if (fragmentType == HtmlFragmentType.Portal)
			{
				var typeClass = group == null ? "pv_tenant" : "pv_group";
				var typeHash = group == null ? TenantRepository.SelectedTenant.Hash : group.Hash;
				var tenantTag = group == null ? "" : "pv_tenant_" + TenantRepository.SelectedTenant.Hash;

				return string.Format(CultureInfo.InvariantCulture,
@"<body>
	<div id=""pv_{1}"" class=""pv_portal {2} {3} {4}"" style=""width:550px; height:560px;""></div>
	<script src=""{0}core/pv_Frontend.js"" type=""text/javascript""></script>
	<script src=""{0}portal/pv_portal.min.js"" type=""text/javascript"" id=""pv_portal_src""></script>
</body>", portalServer, typeHash, typeClass, languageTag, tenantTag);
			}

			if (fragmentType == HtmlFragmentType.LinkConnect)
			{
				var typeHash = group.Hash;
				var startAsTextChatParameter = items[0] ? "&mode=startAsTextChat" : "";

				return string.Format(CultureInfo.InvariantCulture,
@"Link:
{0}link/index.aspx?group={1}{2}

HTML tag:
<a href=""{0}link/index.aspx?group={1}{2}"">Hier klicken</a>", linkConnectServer, typeHash, startAsTextChatParameter);
			}

			if (fragmentType == HtmlFragmentType.SimpleConnect)
			{
				var typeHash = group.Hash;
				// SimpleConnect uses the tenant hash of the group's own tenant, not that of the
				// selected tenant.
				var tenantHash = TenantRepository.Get(group.TenantId).Hash;
				var videoOrTextParameter = items[0] ? "video" : "text";

				// The doubled braces are string.Format escapes and come out as single braces in
				// the JavaScript.
				return string.Format(CultureInfo.InvariantCulture,
@"Link:
{0}connect{1}/{2}/{3}

HTML:
<a href=""{0}connect{1}/{2}/{3}"" target=""_blank"">Chat starten</a>

HTML+JS:
<a href=""{0}connect{1}/{2}/{3}"" target=""_blank"" onclick=""return !window.open(this.href, this.target, 'width=333,height=550,scrollbars=no,resizable=yes,toolbar=no,status=no,menubar=no');"">Chat starten</a>

PIN Connect HTML+JS:
<form action=""#"" onsubmit=""return !window.open('{0}connect{1}/{2}/{3}/pin'+document.getElementById('simpleconnectcode').value, '_blank', 'width=333,height=550,scrollbars=no,resizable=yes,toolbar=no,status=no,menubar=no');"">
  <input id=""simpleconnectcode"" type=""number"" />
  <input type=""submit"" value=""Verbinden"" />
</form>

JavaScript: (example)
<a href=""{0}connect{1}/{2}/{3}"" target=""_blank"" onclick=""javascript:simpleConnect();"">Chat starten</a>
<script type=""text/javascript"">
  function simpleConnect() {{
    if (this.href && this.target) {{
      var url = this.href;
      var w = window.open(url, this.target, ""width=333,height=550,scrollbars=no,resizable=yes,toolbar=no,status=no,menubar=no"");
      if (w)
        w.focus();
      return false;
    }}
    return true;
  }}
</script>", simpleConnectServer, videoOrTextParameter, tenantHash, typeHash);
			}

			if (fragmentType == HtmlFragmentType.SystemCheck)
			{
				// SystemCheck links to the tenant-based server address instead of a caching
				// server, and adds the group hash parameter only when a group is given.
				var typeHash = group != null ? "&groupHash=" + group.Hash : "";
				var tenantHash = TenantRepository.SelectedTenant.Hash;

				return string.Format(CultureInfo.InvariantCulture,
@"Link:
{0}check/index.aspx?th={1}{2}

HTML tag:
<a href=""{0}check/index.aspx?th={1}{2}"">Systemcheck</a>", TenantRepository.GetTenantBasedServerAddress(), tenantHash, typeHash);
			}

			return "No code defined";
		}


		/// <summary>
		/// Wraps one embed in a body element. Option indices mean different things per type:
		/// PopupConnect reads 0 to 6, GroupConnect reads 0 to 4 and 6, and PinConnect reads 0 to 2,
		/// where index 1 is videoRequired. With no videoGroup, the selected tenant's hash is used,
		/// and an unknown type yields an empty body.
		/// </summary>
		public string GenerateHtmlFragmentWithOptions(HtmlFragmentType fragmentType, Dictionary<int, bool> items, IGroup videoGroup, IGroup textGroup)
		{
			var language = !String.IsNullOrEmpty(SelectedLanguage) ? SelectedLanguage : Thread.CurrentThread.CurrentUICulture.Name;
			var languageTag = "pv_language_" + language;

			var videoGroupHash = videoGroup == null ? TenantRepository.SelectedTenant.Hash : videoGroup.Hash;
			var popupConnectServer = GetCachingServer(HtmlFragmentType.PopupConnect);
			var groupConnectServer = GetCachingServer(HtmlFragmentType.GroupConnect);
			var pinConnectServer = GetCachingServer(HtmlFragmentType.PinConnect);

			var fragmentBuilder = new StringBuilder();

			fragmentBuilder.Append(@"<body>
");

			if (fragmentType == HtmlFragmentType.PopupConnect)
			{
				fragmentBuilder.Append(@"	<script type=""text/javascript"" src=""" + popupConnectServer + @"tag/pv_tag.min.js"" id=""pv_tag_src"" data-tenant=""" + videoGroupHash + @"""");
				fragmentBuilder.Append(items[0] ? @" data-debug=""true""" : "");
				fragmentBuilder.Append(items[1] ? @" data-flashRequired=""true""" : "");
				fragmentBuilder.Append(items[2] ? @" data-videoRequired=""true""" : "");
				fragmentBuilder.Append(items[3] ? @" data-webrtcRequired=""true""" : "");
				fragmentBuilder.Append(items[4] ? @" data-sendUrl=""true""" : "");
				fragmentBuilder.Append(items[5] ? @" data-DoNotTrack=""true""" : "");
				fragmentBuilder.Append(items[6] ? @" data-startAsTextChat=""true""" : "");
				fragmentBuilder.Append(@"></script>
");
			}

			if (fragmentType == HtmlFragmentType.GroupConnect)
			{
				// With a text group, the id becomes "pv_" plus the video hash, "_" and the text
				// hash.
				if (textGroup != null)
					// append text hash for simple mode
					videoGroupHash = videoGroupHash + "_" + textGroup.Hash;

				fragmentBuilder.Append(@"	<div id=""pv_" + videoGroupHash + @""" class=""pv_groupconnect pv_tenant_" + TenantRepository.SelectedTenant.Hash);
				fragmentBuilder.Append(" " + languageTag);
				fragmentBuilder.Append(items[0] ? @" pv_KioskMode" : "");
				fragmentBuilder.Append(items[1] ? @" pv_flashRequired" : "");
				fragmentBuilder.Append(items[2] ? @" pv_videoRequired" : "");
				fragmentBuilder.Append(items[3] ? @" pv_webrtcRequired" : "");
				fragmentBuilder.Append(items[4] ? @" pv_sendUrl" : "");
				fragmentBuilder.Append(items[6] ? @" pv_startAsTextChat" : "");
				fragmentBuilder.Append(@"""></div>
");
				fragmentBuilder.Append(@"	<script src=""" + groupConnectServer + @"core/pv_Frontend.js"" type=""text/javascript""></script>
");
				fragmentBuilder.Append(@"	<script src=""" + groupConnectServer + @"groupconnect/pv_groupconnect.min.js"" type=""text/javascript"" id=""pv_groupconnect_src""></script>
");
			}

			if (fragmentType == HtmlFragmentType.PinConnect)
			{
				fragmentBuilder.Append(@"	<div id=""pv_" + videoGroupHash + @""" class=""pv_pinconnect");
				fragmentBuilder.Append(" " + languageTag);
				fragmentBuilder.Append(items[0] ? " pv_flashRequired" : "");
				fragmentBuilder.Append(items[1] ? " pv_videoRequired" : "");
				fragmentBuilder.Append(items[2] ? " pv_webrtcRequired" : "");
				fragmentBuilder.Append(@""" style=""width:220px; height:50px;""></div>
");
				fragmentBuilder.Append(@"	<script src=""" + pinConnectServer + @"core/pv_Frontend.js"" type=""text/javascript""></script>
");
				fragmentBuilder.Append(@"	<script src=""" + pinConnectServer + @"pin/pv_pinconnect.min.js"" type=""text/javascript"" id=""pv_pinconnect_src""></script>
");
			}
			fragmentBuilder.Append(@"</body>");

			return fragmentBuilder.ToString();
		}

		public string GetTenantParameterValue(string parameterName)
		{
			// Returns null both when the parameter is missing and when its value is empty.
			var parameters = ConfigurationService.GetTenantParameters(TenantRepository.SelectedTenantId);
			var parameter = parameters.FirstOrDefault(p => p.Name == parameterName);

			if (parameter != null && !string.IsNullOrEmpty(parameter.Value))
			{
				return parameter.Value;
			}

			return null;
		}

		public string GetAgentMessage()
		{
			return SystemService.GetAgentMessage(TenantRepository.SelectedTenantId);
		}

		public void SetAgentMessage(string message)
		{
			SystemService.SetAgentMessage(message, TenantRepository.SelectedTenantId);
		}

		public void SetAgentMessageAllTenants(string message)
		{
			SystemService.SetAgentMessageAllTenants(message);
		}

		public Dictionary<string,string> GetLanguages()
		{
			// Returns the presenter's own dictionary instance, not a copy.
			return Languages;
		}

		public void SetSelectedLanguage(string language)
		{
			SelectedLanguage = language;
		}

		/// <summary>
		/// In global mode, lists existing tenants sorted by name, each under a "Name [Hash]:"
		/// header and followed by a blank line; otherwise returns the status for id 0.
		/// </summary>
		public string CurrentLicenseStatus()
		{
			if (ShowGlobalSessions)
			{
				StringBuilder sb = new StringBuilder();

				foreach (var tenant in TenantRepository.AllTenants.Where(t => t.State == Zennonix.Empathy.Services.ConfigurationClient.ObjectState.Existing).OrderBy(t => t.Name))
				{
					sb.AppendFormat(CultureInfo.InvariantCulture, "{0} [{1}]:\r\n", tenant.Name, tenant.Hash);
					sb.Append(SystemService.CurrentLicenseStatus(tenant.Id));
					sb.AppendLine();
					sb.AppendLine();
				}

				return sb.ToString();
			}

			return SystemService.CurrentLicenseStatus(0);
		}

		/// <summary>
		/// The result stays null unless Render completes and assigns the bitmap.
		/// </summary>
		public Bitmap GetBitmapFromBrowser(Uri uri, Size size)
		{
			Bitmap bitmap = null;
			ExceptionHandler.TrySync(() =>
			{
				bitmap = new HtmlToBitmapConverter().Render(uri, size);
			});

			return bitmap;
		}

		public IEnumerable<GlassServiceDevice> GetGlassServiceDevices()
		{
			return ConfigurationService.GetGlassServiceDevices(TenantRepository.SelectedTenantId);
		}

		public void DeleteGlassServiceDevice(GlassServiceDevice device)
		{
			ConfigurationService.DeleteGlassServiceDevice(device);
		}
		#endregion
	}
}
