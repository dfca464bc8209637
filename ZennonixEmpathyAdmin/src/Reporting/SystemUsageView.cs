/*
 * Builds a six-tab usage and administration report, each tab filled from the system usage
 * presenter. UpdateContent reads the selected tab index and runs the matching loader inside Run,
 * which is also the path every button takes, so exceptions are caught by the presenter's exception
 * handler and handed to UserInteraction.Deliver. The switch in UpdateContent follows the order in
 * which pages are added to the tab control, so reordering tabs means changing both. On the HTML
 * fragment tab, the static option table decides which checkboxes appear, and GenerateFragment
 * turns them into an index-to-flag dictionary for the presenter. ApplicationContext and
 * UserInteraction are injected and must be set before Run or the Copy button is used.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Zennonix.Empathy.Admin.ApplicationLogic.Reporting;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The system usage report, a tab per part: live sessions, usage statistics, licence status,
	/// the agent message, HTML fragments for web pages and the glass service devices. The tab shown
	/// is read again when it is selected and when the tenant changes.
	/// </summary>
	public class SystemUsageView : PresentedDockContent<ISystemUsagePresenter>, ISystemUsageView
	{
		// The options of each fragment type: the index the presenter reads and its caption.
		private static readonly Dictionary<HtmlFragmentType, KeyValuePair<int, string>[]> fragmentOptions = new Dictionary<HtmlFragmentType, KeyValuePair<int, string>[]>
		{
			{ HtmlFragmentType.LinkConnect, Options("Start as text chat") },
			{ HtmlFragmentType.SimpleConnect, Options("Video (otherwise text chat)") },
			{ HtmlFragmentType.PopupConnect, Options("Debug", "Flash required", "Video required", "WebRTC required", "Send page address", "Do not track", "Start as text chat") },
			{ HtmlFragmentType.GroupConnect, Options("Kiosk mode", "Flash required", "Video required", "WebRTC required", "Send page address", null, "Start as text chat") },
			{ HtmlFragmentType.PinConnect, Options("Flash required", "Video required", "WebRTC required") },
		};
		/// <summary>
		/// Only these types are generated with the text group through
		/// GenerateHtmlFragmentWithOptions. LinkConnect and SimpleConnect also have options but go
		/// through GenerateHtmlFragment.
		/// </summary>
		private static readonly HtmlFragmentType[] fragmentsWithOptions = { HtmlFragmentType.PopupConnect, HtmlFragmentType.GroupConnect, HtmlFragmentType.PinConnect };
		/// <summary>
		/// GenerateFragment refuses these types while "(none)" is the chosen group.
		/// </summary>
		private static readonly HtmlFragmentType[] fragmentsNeedingGroup = { HtmlFragmentType.LinkConnect, HtmlFragmentType.SimpleConnect };
		/// <summary>
		/// The pixel size passed to the browser rendering. The picture box then zooms the result to
		/// fit its panel.
		/// </summary>
		private static readonly Size previewSize = new Size(550, 560);

		private readonly TabControl tabs;
		private readonly TextBox sessionFilter;
		private readonly Label sessionScope;
		private readonly ListView sessionList;
		private readonly DateTimePicker statisticsFrom;
		private readonly DateTimePicker statisticsTo;
		private readonly ComboBox statisticsClientType;
		private readonly ListView statisticsList;
		private readonly TextBox licenseStatus;
		private readonly TextBox agentMessage;
		private readonly Button saveAgentMessageAllTenants;
		private readonly ComboBox fragmentType;
		private readonly ComboBox fragmentLanguage;
		private readonly ComboBox fragmentGroup;
		private readonly ComboBox fragmentTextGroup;
		private readonly CheckedListBox fragmentOptionList;
		private readonly Label cachingServer;
		private readonly TextBox fragmentText;
		private readonly Label previewStatus;
		private readonly PictureBox fragmentPreview;
		private readonly ListView deviceList;

		public SystemUsageView()
		{
			Text = "System usage";

			sessionFilter = new TextBox { Name = "sessionFilter", Width = 200 };
			sessionScope = new Label { Name = "sessionScope", AutoSize = true, Margin = new Padding(12, 6, 3, 0) };
			// One column per session field, in the order ShowSessions writes them.
			sessionList = CreateList("sessionList", "Name", "Group", "Type", "Status", "Features", "Logged in", "Ready", "Not ready", "Busy", "After call");
			var sessionsPage = CreatePage("Sessions", sessionList,
				new Label { Text = "Filter:", AutoSize = true, Margin = new Padding(3, 6, 3, 0) }, sessionFilter,
				CreateButton("refreshSessions", "Refresh", ShowSessions), sessionScope);

			statisticsFrom = new DateTimePicker { Name = "statisticsFrom", Format = DateTimePickerFormat.Short, Width = 110, Value = DateTime.Today.AddDays(-7) };
			statisticsTo = new DateTimePicker { Name = "statisticsTo", Format = DateTimePickerFormat.Short, Width = 110, Value = DateTime.Today };
			statisticsClientType = new ComboBox { Name = "statisticsClientType", DropDownStyle = ComboBoxStyle.DropDownList };
			statisticsClientType.Items.Add("All");
			// "All" sits at index 0 ahead of the client type names. ShowStatistics reads index 0
			// as no client type filter and passes null.
			statisticsClientType.Items.AddRange(Enum.GetNames(typeof(ClientType)));
			statisticsClientType.SelectedIndex = 0;
			statisticsList = CreateList("statisticsList", "Grouped by", "Value", "Sessions");
			var statisticsPage = CreatePage("Statistics", statisticsList,
				new Label { Text = "From:", AutoSize = true, Margin = new Padding(3, 6, 3, 0) }, statisticsFrom,
				new Label { Text = "To:", AutoSize = true, Margin = new Padding(3, 6, 3, 0) }, statisticsTo,
				statisticsClientType, CreateButton("showStatistics", "Show", ShowStatistics));

			licenseStatus = new TextBox { Name = "licenseStatus", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };
			var licensePage = CreatePage("Licence status", licenseStatus);

			agentMessage = new TextBox { Name = "agentMessage", Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
			// This button is kept in a field so that UpdateContent can enable it only for super
			// users.
			saveAgentMessageAllTenants = CreateButton("saveAgentMessageAllTenants", "Save for all tenants", () => Presenter.SetAgentMessageAllTenants(agentMessage.Text));
			var agentMessagePage = CreatePage("Agent message", agentMessage,
				CreateButton("saveAgentMessage", "Save", () => Presenter.SetAgentMessage(agentMessage.Text)), saveAgentMessageAllTenants);

			fragmentType = new ComboBox { Name = "fragmentType", DropDownStyle = ComboBoxStyle.DropDownList };
			// The items are the enum values themselves, so SelectedItem casts straight back to
			// HtmlFragmentType.
			fragmentType.Items.AddRange(Enum.GetValues(typeof(HtmlFragmentType)).Cast<object>().ToArray());
			fragmentType.SelectedIndexChanged += (sender, e) => ShowFragmentType();
			// The items are string pairs: the Value is shown and the Key is handed to
			// SetSelectedLanguage.
			fragmentLanguage = new ComboBox { Name = "fragmentLanguage", DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Value" };
			fragmentLanguage.SelectedIndexChanged += (sender, e) => Presenter.SetSelectedLanguage(((KeyValuePair<string, string>)fragmentLanguage.SelectedItem).Key);
			// Both group combos hold pairs of name and IGroup and show the name. The IGroup is
			// null for "(none)".
			fragmentGroup = new ComboBox { Name = "fragmentGroup", DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Key", Width = 160 };
			fragmentTextGroup = new ComboBox { Name = "fragmentTextGroup", DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Key", Width = 160 };
			// The items are option pairs of index and caption, with the caption shown.
			// CheckOnClick toggles a check with a single click.
			fragmentOptionList = new CheckedListBox { Name = "fragmentOptionList", DisplayMember = "Value", CheckOnClick = true, Dock = DockStyle.Left, Width = 200 };
			cachingServer = new Label { Name = "cachingServer", AutoSize = true, Margin = new Padding(12, 6, 3, 0) };
			fragmentText = new TextBox { Name = "fragmentText", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill };
			previewStatus = new Label { Name = "previewStatus", Dock = DockStyle.Top, Height = 48 };
			fragmentPreview = new PictureBox { Name = "fragmentPreview", Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
			var previewPanel = new Panel { Dock = DockStyle.Right, Width = 300 };
			previewPanel.Controls.Add(fragmentPreview);
			previewPanel.Controls.Add(previewStatus);
			var fragmentPanel = new Panel { Dock = DockStyle.Fill };
			fragmentPanel.Controls.Add(fragmentText);
			fragmentPanel.Controls.Add(previewPanel);
			// The text box is added first so that it fills the space left between the options on
			// the left and the preview on the right.
			fragmentPanel.Controls.Add(fragmentOptionList);
			var fragmentsPage = CreatePage("HTML fragments", fragmentPanel,
				fragmentType, fragmentLanguage,
				new Label { Text = "Group:", AutoSize = true, Margin = new Padding(3, 6, 3, 0) }, fragmentGroup,
				new Label { Text = "Text group:", AutoSize = true, Margin = new Padding(3, 6, 3, 0) }, fragmentTextGroup,
				CreateButton("generateFragment", "Generate", GenerateFragment),
				CreateButton("copyFragment", "Copy", () => ApplicationContext.CopyToClipboard(fragmentText.Text)),
				CreateButton("previewFragment", "Preview", PreviewFragment), cachingServer);

			deviceList = CreateList("deviceList", "Name", "Device", "Last seen");
			var devicesPage = CreatePage("Glass service devices", deviceList, CreateButton("deleteDevice", "Delete", DeleteDevice));

			tabs = new TabControl { Name = "tabs", Dock = DockStyle.Fill };
			// Page positions 0 to 5 are the case numbers in UpdateContent.
			tabs.TabPages.AddRange(new[] { sessionsPage, statisticsPage, licensePage, agentMessagePage, fragmentsPage, devicesPage });
			// Switching tabs reloads the new tab from the server.
			tabs.SelectedIndexChanged += (sender, e) => UpdateContent();
			Controls.Add(tabs);
		}

		[Inject]
		public IApplicationContext ApplicationContext { get; set; }

		[Inject]
		public IUserInteraction UserInteraction { get; set; }

		/// <summary>
		/// Reads the tab shown from the server again.
		/// </summary>
		public void UpdateContent()
		{
			var page = tabs.SelectedIndex;
			Run(() =>
			{
				switch (page)
				{
					case 0:
						ShowSessions();
						break;
					case 1:
						ShowStatistics();
						break;
					case 2:
						licenseStatus.Text = Presenter.CurrentLicenseStatus();
						break;
					case 3:
						agentMessage.Text = Presenter.GetAgentMessage();
						// The all-tenants save is re-enabled or disabled every time this tab is
						// shown, according to the current access.
						saveAgentMessageAllTenants.Enabled = Presenter.CurrentAccess.IsSuperUser;
						break;
					case 4:
						ShowFragmentChoices();
						break;
					case 5:
						ShowDevices();
						break;
				}
			});
		}

		/// <summary>
		/// The presenter reads the session settings when the view is shown, before the first page.
		/// </summary>
		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// The first load happens once the view appears, for the tab selected at that moment.
			UpdateContent();
		}

		private void ShowSessions()
		{
			// The label states whose sessions are listed: all tenants, or the selected tenant with
			// agents by name or anonymised.
			sessionScope.Text = Presenter.ShowGlobalSessions
				? "All tenants"
				: "Tenant " + Presenter.TenantRepository.SelectedTenant.Name + (Presenter.ShowAgentSessions ? ", agents by name" : ", agents anonymised");
			var items = Presenter.FetchSessions(sessionFilter.Text).Select(s => new ListViewItem(new[]
			{
				s.Name, s.Group, s.SessionType.ToString(), s.StatusText, s.Features, s.LoginTime, s.ReadyTime, s.NotReadyTime, s.BusyTime, s.AcwTime,
			}));
			Fill(sessionList, items);
		}

		private void ShowStatistics()
		{
			// The end date is the last day shown; the query ends before the next day.
			var clientType = statisticsClientType.SelectedIndex == 0 ? null : (string)statisticsClientType.SelectedItem;
			// Choosing From the 1st and To the 7th passes the 1st at 00:00 and the 8th at 00:00.
			var statistics = Presenter.FetchSystemUsage(statisticsFrom.Value.Date, statisticsTo.Value.Date.AddDays(1), clientType);
			// Each result list adds one row per entry, labelled with that list's grouping.
			Fill(statisticsList, statistics.SelectMany(list => list.Statistics.Select(entry => new ListViewItem(new[] { list.GroupBy, entry.Key, entry.Count.ToString() }))));
		}

		private void ShowFragmentChoices()
		{
			// Languages are loaded only the first time the tab is shown. Later visits keep the
			// list and its selection.
			if (fragmentLanguage.Items.Count == 0)
			{
				fragmentLanguage.Items.AddRange(Presenter.GetLanguages().Cast<object>().ToArray());
			}
			// "(none)" with a null group comes first. Selecting index 0 on every refresh resets
			// any earlier group choice.
			var groups = new[] { new KeyValuePair<string, IGroup>("(none)", null) }
				.Concat(Presenter.AllGroups.Select(g => new KeyValuePair<string, IGroup>(g.Name, g))).Cast<object>().ToArray();
			foreach (var combo in new[] { fragmentGroup, fragmentTextGroup })
			{
				combo.Items.Clear();
				combo.Items.AddRange(groups);
				combo.SelectedIndex = 0;
			}
			// A text group only adds to a fragment where the tenant has the multi-chat module.
			fragmentTextGroup.Enabled = Presenter.TenantHasMultiChatModule();
			// The first time, no type is selected, and setting index 0 raises
			// SelectedIndexChanged, which runs ShowFragmentType. Later visits call it directly,
			// since the index does not change.
			if (fragmentType.SelectedIndex < 0)
			{
				fragmentType.SelectedIndex = 0;
			}
			else
			{
				ShowFragmentType();
			}
		}

		private void ShowFragmentType()
		{
			var type = (HtmlFragmentType)fragmentType.SelectedItem;
			var domainOverride = Presenter.GetTenantParameterValue("DomainOverride");
			// The domain override is added to the label only when the tenant parameter returns a
			// value.
			cachingServer.Text = "Caching server: " + Presenter.GetCachingServer(type) + (domainOverride != null ? " (domain override " + domainOverride + ")" : "");

			// WebRTC options are offered only where the tenant has WebRTC modules.
			var webRtc = Presenter.TenantHasWebRtcModules();
			fragmentOptionList.Items.Clear();
			KeyValuePair<int, string>[] options;
			if (fragmentOptions.TryGetValue(type, out options))
			{
				// Null captions and, without WebRTC modules, "WebRTC required" are left out. For
				// GroupConnect without WebRTC this shows five of seven entries, with keys 0, 1, 2,
				// 4 and 6.
				fragmentOptionList.Items.AddRange(options.Where(o => o.Value != null && (webRtc || !o.Value.StartsWith("WebRTC"))).Cast<object>().ToArray());
			}
		}

		private void GenerateFragment()
		{
			var type = (HtmlFragmentType)fragmentType.SelectedItem;
			var group = ((KeyValuePair<string, IGroup>)fragmentGroup.SelectedItem).Value;
			if (group == null && fragmentsNeedingGroup.Contains(type))
			{
				fragmentText.Text = "Choose a group for this fragment.";
				return;
			}

			KeyValuePair<int, string>[] options;
			// Every option index of the type starts as false, including the hidden ones, so the
			// presenter always gets the full key set. For GroupConnect, keys 0 to 6 are present,
			// and 3 and 5 stay false while hidden.
			var items = fragmentOptions.TryGetValue(type, out options) ? options.ToDictionary(o => o.Key, o => false) : new Dictionary<int, bool>();
			for (var i = 0; i < fragmentOptionList.Items.Count; i++)
			{
				// Checked states overwrite those defaults by each shown item's own index, not by
				// its row position.
				items[((KeyValuePair<int, string>)fragmentOptionList.Items[i]).Key] = fragmentOptionList.GetItemChecked(i);
			}
			// The text group is read only for the types that use it.
			fragmentText.Text = fragmentsWithOptions.Contains(type)
				? Presenter.GenerateHtmlFragmentWithOptions(type, items, group, ((KeyValuePair<string, IGroup>)fragmentTextGroup.SelectedItem).Value)
				: Presenter.GenerateHtmlFragment(type, group, items);
		}

		/// <summary>
		/// Renders the fragment through a temporary page; where no browser renders it, the page says
		/// so.
		/// </summary>
		private void PreviewFragment()
		{
			// The "N" format gives 32 hex digits with no dashes, so each preview writes to its own
			// temporary file.
			var file = Path.Combine(Path.GetTempPath(), "fragment-" + Guid.NewGuid().ToString("N") + ".html");
			File.WriteAllText(file, fragmentText.Text);
			try
			{
				// An absolute path turns into a file URI for the browser to load.
				var bitmap = Presenter.GetBitmapFromBrowser(new Uri(file), previewSize);
				fragmentPreview.Image = bitmap;
				// A null bitmap shows the localized "NoPreview" text. A successful render clears
				// the status.
				previewStatus.Text = bitmap == null ? Presenter.LocalizationService.GetText("NoPreview") : "";
			}
			finally
			{
				// The temporary file is removed even when rendering throws.
				File.Delete(file);
			}
		}

		private void ShowDevices()
		{
			// Last-seen times are shifted into the selected tenant's time before formatting.
			var tenantId = Presenter.TenantRepository.SelectedTenantId;
			Fill(deviceList, Presenter.GetGlassServiceDevices().Select(d => new ListViewItem(new[]
			{
				d.Name, d.DeviceId, Presenter.ConfigurationService.AdjustToTenantTime(tenantId, d.LastSeen).ToString("g"),
			}) { Tag = d }));
		}

		private void DeleteDevice()
		{
			// The device to delete is read from the Tag of the single selected row, and the list
			// is then reloaded.
			if (deviceList.SelectedItems.Count == 1)
			{
				Presenter.DeleteGlassServiceDevice((GlassServiceDevice)deviceList.SelectedItems[0].Tag);
				ShowDevices();
			}
		}

		private void Run(Action action)
		{
			// The action runs through the presenter's exception handler, and whatever it catches
			// is passed to UserInteraction.Deliver.
			Presenter.ExceptionHandler.TrySync(action).Catch(UserInteraction.Deliver);
		}

		private Button CreateButton(string name, string text, Action action)
		{
			var button = new Button { Name = name, Text = text, AutoSize = true };
			// Every button created here runs its action through Run.
			button.Click += (sender, e) => Run(action);
			return button;
		}

		private static TabPage CreatePage(string text, Control content, params Control[] bar)
		{
			var page = new TabPage(text);
			page.Controls.Add(content);
			// Pages without bar controls, such as the licence page, get no top panel, and their
			// content fills the whole page.
			if (bar.Length > 0)
			{
				var panel = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = true };
				panel.Controls.AddRange(bar);
				page.Controls.Add(panel);
			}
			return page;
		}

		private static ListView CreateList(string name, params string[] columns)
		{
			var list = new ListView { Name = name, Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
			foreach (var column in columns)
			{
				list.Columns.Add(column, 110);
			}
			return list;
		}

		private static void Fill(ListView list, IEnumerable<ListViewItem> items)
		{
			// The items are built before the list is cleared, so an exception while building them
			// leaves the old rows in place.
			var rows = items.ToArray();
			list.BeginUpdate();
			list.Items.Clear();
			list.Items.AddRange(rows);
			list.EndUpdate();
		}

		private static KeyValuePair<int, string>[] Options(params string[] captions)
		{
			// Each option's key is its position in the captions. For PopupConnect, "Debug" is 0
			// and "Start as text chat" is 6.
			return captions.Select((caption, index) => new KeyValuePair<int, string>(index, caption)).ToArray();
		}
	}
}
