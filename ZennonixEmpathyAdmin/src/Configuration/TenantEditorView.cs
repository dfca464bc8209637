/*
 * A dockable tenant editor with a filtered tenant list, text fields and a state label for the
 * current tenant, action buttons, and tab pages for parameters, modules per client type, servers,
 * licences and texts, built in AttachParts. Every display path ends in ShowCurrentTenant. It fills
 * the fields from Presenter.CurrentTenant and hands each part that tenant, or null when the tenant
 * is unsaved. The showing flag keeps ShowTenants' own list changes from counting as user
 * selections. Part presenters come from the kernel through Resolve and are released on close.
 * Tenant change notifications from another thread are moved onto the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The tenant editor: a filterable tenant list, the fields of the selected tenant with New,
	/// Save and Delete, and tab pages with the parts that work on the selected tenant.
	/// </summary>
	public class TenantEditorView : PresentedDockContent<ITenantEditorPresenter>, ITenantEditorView
	{
		private readonly TextBox filterBox;
		private readonly ListBox tenantList;
		/// <summary>
		/// Text boxes keyed by field name. ShowCurrentTenant fills them and OnSave reads them.
		/// </summary>
		private readonly Dictionary<string, TextBox> fieldBoxes = new Dictionary<string, TextBox>();
		private readonly Label stateLabel;
		private readonly TabControl tabs;
		/// <summary>
		/// The parts on the tab pages, each handed the current tenant on every selection change.
		/// </summary>
		private readonly List<Action<ITenant>> parts = new List<Action<ITenant>>();
		/// <summary>
		/// Everything taken from the kernel through Resolve, released in OnClosed.
		/// </summary>
		private readonly List<object> partPresenters = new List<object>();
		/// <summary>
		/// True while ShowTenants fills the list, so OnTenantSelected ignores those changes.
		/// </summary>
		private bool showing;

		public TenantEditorView()
		{
			Text = "Tenants";

			filterBox = new TextBox { Name = "filterBox", Dock = DockStyle.Top };
			// Each edit reloads the tenants from the presenter with the new filter.
			filterBox.TextChanged += (sender, e) => ReloadTenants();
			tenantList = new ListBox { Name = "tenantList", Dock = DockStyle.Fill, IntegralHeight = false };
			tenantList.SelectedIndexChanged += OnTenantSelected;
			var listPanel = new Panel { Dock = DockStyle.Left, Width = 220 };
			listPanel.Controls.Add(tenantList);
			listPanel.Controls.Add(filterBox);
			// Of the top-docked controls, the label is added last, so it sits at the very top with
			// the filter box below it. The list fills the rest.
			listPanel.Controls.Add(new Label { Text = "Filter:", Dock = DockStyle.Top, Height = 18 });

			var fields = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 2, AutoSize = true, Padding = new Padding(6) };
			fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 90));
			fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			foreach (var field in new[] { "Name", "Title", "Description", "Address", "Contact" })
			{
				// Box names come from the field, e.g. "Name" gives "nameBox".
				var box = new TextBox { Name = field.ToLowerInvariant() + "Box", Dock = DockStyle.Fill };
				fieldBoxes[field] = box;
				fields.Controls.Add(new Label { Text = field + ":", AutoSize = true, Anchor = AnchorStyles.Left });
				fields.Controls.Add(box);
			}
			stateLabel = new Label { Name = "stateLabel", AutoSize = true };
			fields.Controls.Add(new Label { Text = "State:", AutoSize = true });
			fields.Controls.Add(stateLabel);

			var buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
			buttons.Controls.Add(MediaViewLayout.Button("newButton", "New", OnNew));
			buttons.Controls.Add(MediaViewLayout.Button("saveButton", "Save", OnSave));
			buttons.Controls.Add(MediaViewLayout.Button("deleteButton", "Delete", OnDelete));
			buttons.Controls.Add(MediaViewLayout.Button("importButton", "Import tenant…", OnImportTenant));

			tabs = new TabControl { Name = "tabs", Dock = DockStyle.Fill };

			var editorPanel = new Panel { Dock = DockStyle.Fill };
			editorPanel.Controls.Add(tabs);
			editorPanel.Controls.Add(buttons);
			// The fields dock at the top, the buttons below them, and the tabs fill the rest.
			editorPanel.Controls.Add(fields);

			Controls.Add(editorPanel);
			Controls.Add(new Splitter { Dock = DockStyle.Left });
			Controls.Add(listPanel);
		}

		protected override void OnPresenterConnected(ITenantEditorPresenter connectedPresenter)
		{
			base.OnPresenterConnected(connectedPresenter);
			// Removed again in OnClosed.
			connectedPresenter.TenantsChanged += OnTenantsChanged;
			ShowTenants();
		}

		/// <summary>
		/// Puts the parts on the tab pages once the kernel is injected, each with its presenter.
		/// </summary>
		[Inject]
		public void AttachParts()
		{
			// Resolve records the presenter so it is released when the view closes.
			var parametersPresenter = Resolve<ITenantParametersPresenter>();
			// The bar is visible only when the presenter reports a super user.
			var parameterBar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Visible = parametersPresenter.IsSuperUser };
			parameterBar.Controls.Add(MediaViewLayout.Button("copyToAllButton", "Copy to all tenants", (sender, e) => parametersPresenter.CopyToAll()));
			// The hierarchy check gets RunWaiting, so the work it passes back runs under a wait
			// cursor.
			parameterBar.Controls.Add(MediaViewLayout.Button("checkHierarchyButton", "Check hierarchy", (sender, e) => parametersPresenter.CheckHierarchy(RunWaiting)));
			AddTab("Parameters", new TenantParametersView { Name = "parameters", Dock = DockStyle.Fill, Presenter = parametersPresenter }, parameterBar);
			parts.Add(tenant => parametersPresenter.Tenant = tenant);

			var moduleTabs = new TabControl { Name = "moduleTabs", Dock = DockStyle.Fill };
			// One presenter, view and page per client type, four in all. Page names follow the
			// type, e.g. "AgentPage".
			foreach (var clientType in new[] { ClientType.Agent, ClientType.Patron, ClientType.Customer, ClientType.Vidiac })
			{
				var modulePresenter = Resolve<IModuleAssignmentPresenter>();
				modulePresenter.Initialize(Kernel, clientType);
				var page = new TabPage(clientType.ToString()) { Name = clientType + "Page" };
				page.Controls.Add(new ModuleAssignmentView { Name = "modules" + clientType, Dock = DockStyle.Fill, Presenter = modulePresenter });
				moduleTabs.TabPages.Add(page);
				// Unsaved and missing tenants both become id 0.
				parts.Add(tenant => modulePresenter.TenantId = tenant != null ? tenant.Id : 0);
			}
			var wizardBar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
			wizardBar.Controls.Add(MediaViewLayout.Button("moduleWizardButton", "Module wizard…", OnModuleWizard));
			AddTab("Modules", moduleTabs, wizardBar);

			var serverPresenter = Resolve<IServerAssignmentPresenter>();
			// Offers every server type except All.
			serverPresenter.Initialize(Kernel, Enum.GetValues(typeof(ServerType)).Cast<ServerType>().Where(type => type != ServerType.All).ToList());
			AddTab("Servers", new ServerAssignmentView { Name = "servers", Dock = DockStyle.Fill, Presenter = serverPresenter });
			parts.Add(tenant => serverPresenter.TenantId = tenant != null ? tenant.Id : 0);

			var licences = new LicenseManagerView { Name = "licences", Dock = DockStyle.Fill, Presenter = Resolve<ILicenseManagerPresenter>() };
			AddTab("Licences", licences);
			parts.Add(tenant =>
			{
				// A null tenant leaves the licences as they were, while the tabs themselves are
				// disabled.
				if (tenant != null)
				{
					licences.Presenter.TenantId = tenant.Id;
					licences.UpdateLicenses();
				}
			});

			var texts = new TenantLocalizationEditorView
			{
				Name = "texts", Dock = DockStyle.Fill, Presenter = Resolve<ITenantLocalizationEditorPresenter>(),
				TenantRepository = Presenter.TenantRepository, UserInteraction = Kernel.Get<IUserInteraction>(),
			};
			AddTab("Texts", texts);
			// The texts part reloads on every tenant change and does not use the tenant passed in.
			parts.Add(tenant => texts.Reload());

			// Hands the current tenant to the new parts at once.
			ShowCurrentTenant();
		}

		protected override void OnClosed(EventArgs e)
		{
			Presenter.TenantsChanged -= OnTenantsChanged;
			// Releases each part presenter taken through Resolve.
			foreach (var partPresenter in partPresenters)
			{
				Kernel.Release(partPresenter);
			}
			base.OnClosed(e);
		}

		private T Resolve<T>()
		{
			// Records each object so OnClosed can release it.
			var partPresenter = Kernel.Get<T>();
			partPresenters.Add(partPresenter);
			return partPresenter;
		}

		private void RunWaiting(Action action)
		{
			// The finally block restores the cursor even when the action throws.
			Cursor = Cursors.WaitCursor;
			try
			{
				action();
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		private void AddTab(string text, params Control[] controls)
		{
			// Page names follow the caption, e.g. "Parameters" gives "parametersPage".
			var page = new TabPage(text) { Name = text.ToLowerInvariant() + "Page" };
			page.Controls.AddRange(controls);
			tabs.TabPages.Add(page);
		}

		private void OnTenantsChanged(object sender, NotificationEventArgs e)
		{
			// Skips notifications that arrive after the view is disposed.
			if (IsDisposed)
			{
				return;
			}
			if (InvokeRequired)
			{
				// BeginInvoke queues the reload on the UI thread without waiting for it.
				BeginInvoke((Action)ReloadTenants);
				return;
			}
			ReloadTenants();
		}

		private void ReloadTenants()
		{
			// Reloads with the current filter before redrawing.
			Presenter.ReloadTenants(filterBox.Text);
			ShowTenants();
		}

		/// <summary>
		/// Fills the list and selects the presenter's current tenant, when it is in the list.
		/// </summary>
		private void ShowTenants()
		{
			showing = true;
			tenantList.BeginUpdate();
			tenantList.Items.Clear();
			foreach (var tenant in Presenter.Tenants)
			{
				tenantList.Items.Add(tenant);
			}
			// Matches by Id because the current tenant may be a different object from the listed
			// ones. If it is not listed, nothing is selected.
			tenantList.SelectedItem = Presenter.CurrentTenant != null ? Presenter.Tenants.FirstOrDefault(t => t.Id == Presenter.CurrentTenant.Id) : null;
			tenantList.EndUpdate();
			showing = false;
			// Runs after showing is cleared, so the fields and parts follow the presenter even
			// when the list has no match.
			ShowCurrentTenant();
		}

		private void OnTenantSelected(object sender, EventArgs e)
		{
			if (showing)
			{
				return;
			}
			// A cleared selection sets the current tenant to null.
			Presenter.CurrentTenant = (ITenant)tenantList.SelectedItem;
			ShowCurrentTenant();
		}

		private void ShowCurrentTenant()
		{
			var tenant = Presenter.CurrentTenant;
			fieldBoxes["Name"].Text = tenant != null ? tenant.Name : "";
			fieldBoxes["Title"].Text = tenant != null ? tenant.Title : "";
			fieldBoxes["Description"].Text = tenant != null ? tenant.Description : "";
			fieldBoxes["Address"].Text = tenant != null ? tenant.Address : "";
			fieldBoxes["Contact"].Text = tenant != null ? tenant.Contact : "";
			stateLabel.Text = tenant != null ? tenant.State.ToString() : "";
			// The parts work on saved tenants only.
			var saved = tenant != null && tenant.Id != 0 ? tenant : null;
			// Disables the tabs for no tenant or an unsaved one (Id 0), and each part then
			// receives null.
			tabs.Enabled = saved != null;
			foreach (var part in parts)
			{
				part(saved);
			}
		}

		private void OnNew(object sender, EventArgs e)
		{
			// Clearing first means any selection event it raises sets the current tenant to null
			// before CreateTenant. It can then no longer replace the new tenant.
			tenantList.ClearSelected();
			Presenter.CreateTenant();
			ShowCurrentTenant();
		}

		private void OnSave(object sender, EventArgs e)
		{
			var tenant = Presenter.CurrentTenant;
			if (tenant == null)
			{
				return;
			}
			// Only the fields that differ are written, so an unchanged tenant is not saved.
			if (tenant.Name != fieldBoxes["Name"].Text) tenant.Name = fieldBoxes["Name"].Text;
			// A null field and an empty box count as equal, so neither is written.
			if ((tenant.Title ?? "") != fieldBoxes["Title"].Text) tenant.Title = fieldBoxes["Title"].Text;
			if ((tenant.Description ?? "") != fieldBoxes["Description"].Text) tenant.Description = fieldBoxes["Description"].Text;
			if ((tenant.Address ?? "") != fieldBoxes["Address"].Text) tenant.Address = fieldBoxes["Address"].Text;
			if ((tenant.Contact ?? "") != fieldBoxes["Contact"].Text) tenant.Contact = fieldBoxes["Contact"].Text;
			// Saves the current tenant, then the list is redrawn with the saved state.
			Presenter.SaveTenant();
			ShowTenants();
		}

		private void OnDelete(object sender, EventArgs e)
		{
			Presenter.DeleteTenant();
			// Redraws the list and fields with whatever the presenter holds after the delete.
			ShowTenants();
		}

		/// <summary>
		/// The import creates a tenant from an export folder; it is selected afterwards.
		/// </summary>
		private void OnImportTenant(object sender, EventArgs e)
		{
			// The import dialog comes from the kernel and is released once its target tenant has
			// been read.
			var import = Kernel.Get<ITenantImportView>();
			import.ShowDialog(this);
			var imported = import.TargetTenant;
			Kernel.Release(import);
			if (imported != null)
			{
				Presenter.ReloadTenants(filterBox.Text);
				// Prefers the listed object with the same id. If the filter hides it, the imported
				// object becomes current, the fields show it and nothing in the list is selected.
				Presenter.CurrentTenant = Presenter.Tenants.FirstOrDefault(t => t.Id == imported.Id) ?? imported;
				ShowTenants();
			}
		}

		private void OnModuleWizard(object sender, EventArgs e)
		{
			var wizard = Kernel.Get<IModuleWizardView>();
			// Modules are applied only on OK, and the wizard is released either way.
			if (wizard.ShowDialog(this) == DialogResult.OK)
			{
				Presenter.UpdateTenantModules(wizard.Modules);
				ShowCurrentTenant();
			}
			Kernel.Release(wizard);
		}
	}
}
