/*
 * Drives the tenant editor and its tabbed views for parameters, modules, servers, licences and
 * texts, plus the start page and the import dialog. Each change is checked through the
 * configuration service. Helpers find a stored tenant by exact name, open the editor with a tenant
 * selected, bring a tab page forward before its controls are used, and list the module names
 * assigned per tenant and client type. Tests use tenant Id 1 for Default and 2 for Branch in
 * service queries. The import test writes an export folder with XmlSerializer and expects the
 * editor to rebuild the tenant from it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Xunit;
using Zennonix.Empathy.Admin;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.StandIn;

namespace Enterprise.Tests.Admin
{
    // The tenant editor (View.TenantEditor) and its parts, driven through their controls.
    public class TenantEditorTests : AdminTestBase
    {
        private IConfigurationService Service { get { return kernel.Get<IConfigurationService>(); } }

        /// <summary>
        /// Returns null when no tenant has exactly this name, which the delete check relies on;
        /// throws if two do.
        /// </summary>
        private Tenant StoredTenant(string name)
        {
            return Service.GetTenants(new TenantQuery { NameEquals = name }).SingleOrDefault();
        }

        [Fact]
        public void TenantIsCreatedEditedSavedAndDeleted()
        {
            var editor = Open<TenantEditorView>("View.TenantEditor");
            var list = Named<ListBox>(editor, "tenantList");
            // New starts an empty tenant; name and contact are typed before Save.
            Named<Button>(editor, "newButton").PerformClick();
            Named<TextBox>(editor, "nameBox").Text = "Acme";
            Named<TextBox>(editor, "contactBox").Text = "ops@acme.test";
            Named<Button>(editor, "saveButton").PerformClick();
            var stored = StoredTenant("Acme");
            Assert.Equal("ops@acme.test", stored.Contact);
            // After saving, the list selects the new tenant.
            Assert.Equal("Acme", list.SelectedItem.ToString());

            Named<TextBox>(editor, "titleBox").Text = "Acme Ltd";
            Named<Button>(editor, "saveButton").PerformClick();
            Assert.Equal("Acme Ltd", StoredTenant("Acme").Title);

            // Delete asks for confirmation, so Yes is armed before the click.
            OnNextDialog(dialog => dialog.DialogResult = DialogResult.Yes);
            Named<Button>(editor, "deleteButton").PerformClick();
            Assert.Null(StoredTenant("Acme"));
            Assert.DoesNotContain("Acme", list.Items.Cast<object>().Select(t => t.ToString()));
            // The repository's tenant list drops the tenant as well as the editor's list.
            Assert.DoesNotContain("Acme", kernel.Get<ITenantRepository>().AllTenants.Select(t => t.Name));
        }

        [Fact]
        public void SavingUnderANameTakenIsRefused()
        {
            var editor = Open<TenantEditorView>("View.TenantEditor");
            Named<Button>(editor, "newButton").PerformClick();
            // The seeded tenant is Default with a capital, so refusing 'default' shows the name
            // check ignores case.
            Named<TextBox>(editor, "nameBox").Text = "default";
            // Arms capture of the next message box; calling texts() returns what it showed.
            var texts = OnNextMessage();
            Named<Button>(editor, "saveButton").PerformClick();
            Assert.Contains("A tenant named 'default' already exists.", texts());
            // Still one match, so the refused tenant was not saved.
            Assert.Single(Service.GetTenants(new TenantQuery { NameContains = "default" }));
        }

        // Opens the editor with the named tenant selected.
        private TenantEditorView OpenWith(string tenant)
        {
            var editor = Open<TenantEditorView>("View.TenantEditor");
            var list = Named<ListBox>(editor, "tenantList");
            // Matches by display text; Single fails if the name is missing or listed twice.
            list.SelectedItem = list.Items.Cast<object>().Single(t => t.ToString() == tenant);
            return editor;
        }

        // Brings a tab page to the front; controls on hidden pages take no clicks.
        private static T OnPage<T>(Control root, string page, string name) where T : Control
        {
            var tabPage = Named<TabPage>(root, page);
            ((TabControl)tabPage.Parent).SelectedTab = tabPage;
            // Searches only inside the chosen page, so a same-named control on another page is not
            // picked.
            return Named<T>(tabPage, name);
        }

        private string[] AssignedModules(int tenantId, ClientType clientType)
        {
            // Only the module names are compared, in the order the service returns them.
            return Service.GetTenantModules(new ModuleQuery { TenantId = tenantId, ClientType = clientType }).Select(m => m.Name).ToArray();
        }

        [Fact]
        public void ParameterIsSavedAndDeleted()
        {
            var editor = OpenWith("Branch");
            var parameters = OnPage<TenantParametersView>(editor, "parametersPage", "parameters");
            var list = Named<ListView>(parameters, "parameterList");
            // Looked up afresh on each use, so it still finds the row if Save or Delete rebuilds
            // the list items.
            Func<ListViewItem> domainOverride = () => list.Items.Cast<ListViewItem>().Single(i => i.Text == "DomainOverride");
            domainOverride().Selected = true;
            Named<TextBox>(parameters, "parameterValueBox").Text = "branch.test";
            Named<Button>(parameters, "parameterSaveButton").PerformClick();
            // Tenant 2 is Branch; the value shows in the service and in the row's second column.
            Assert.Equal("branch.test", Service.GetTenantParameters(2).Single(p => p.Name == "DomainOverride").Value);
            Assert.Equal("branch.test", domainOverride().SubItems[1].Text);

            domainOverride().Selected = true;
            Named<Button>(parameters, "parameterDeleteButton").PerformClick();
            Assert.DoesNotContain(Service.GetTenantParameters(2), p => p.Name == "DomainOverride");
            // The row stays listed after deletion, now with an empty value.
            Assert.Equal("", domainOverride().SubItems[1].Text);
        }

        [Fact]
        public void ParameterIsCopiedToTheOtherTenants()
        {
            var editor = OpenWith("Default");
            // Branch gets an older value directly through the service, so the copy has to
            // overwrite it.
            Service.SaveTenantParameter(new TenantParameter { TenantId = 2, Name = "InsightEmpathyUrl", Value = "http://old.test/" });
            var parameters = OnPage<TenantParametersView>(editor, "parametersPage", "parameters");
            Named<ListView>(parameters, "parameterList").Items.Cast<ListViewItem>().Single(i => i.Text == "InsightEmpathyUrl").Selected = true;
            Named<TextBox>(parameters, "parameterValueBox").Text = "http://127.0.0.1:8080/empathy";
            // Default, the source of the copy, is saved with the new value first.
            Named<Button>(parameters, "parameterSaveButton").PerformClick();

            string confirmation = null;
            // The confirmation text is captured to check it names Branch; the message box that
            // follows Yes is armed inside the callback so it cannot block.
            OnNextDialog(dialog =>
            {
                confirmation = string.Join("|", All(dialog).Select(c => c.Text));
                OnNextMessage();
                dialog.DialogResult = DialogResult.Yes;
            });
            Named<Button>(editor, "copyToAllButton").PerformClick();
            Assert.Contains("Branch", confirmation);
            Assert.Equal("http://127.0.0.1:8080/empathy", Service.GetTenantParameters(2).Single(p => p.Name == "InsightEmpathyUrl").Value);
        }

        [Fact]
        public void ModuleIsAddedAndRemoved()
        {
            var editor = OpenWith("Default");
            // Modules sit in nested tabs: the outer modules page comes forward first, then the
            // Patron tab inside it.
            OnPage<TabControl>(editor, "modulesPage", "moduleTabs");
            var patron = OnPage<ModuleAssignmentView>(editor, "PatronPage", "modulesPatron");
            OnNextDialog(dialog =>
            {
                var modules = Named<ListBox>(dialog, "list");
                // The picker lists IModule items; WebRTC is chosen by name.
                modules.SelectedItem = modules.Items.Cast<IModule>().Single(m => m.Name == "WebRTC");
                Named<Button>(dialog, "okButton").PerformClick();
            });
            Named<Button>(patron, "addModuleButton").PerformClick();
            Assert.Equal(new[] { "WebRTC" }, AssignedModules(1, ClientType.Patron));

            var list = Named<ListView>(patron, "moduleList");
            // The only row is selected before LoadBox is cleared and saved.
            list.Items[0].Selected = true;
            Named<CheckBox>(patron, "LoadBox").Checked = false;
            Named<Button>(patron, "saveModuleButton").PerformClick();
            // Single also shows that saving the Load flag added no second assignment.
            Assert.False(Service.GetTenantModules(new ModuleQuery { TenantId = 1, ClientType = ClientType.Patron }).Single().Load);

            list.Items[0].Selected = true;
            Named<Button>(patron, "removeModuleButton").PerformClick();
            Assert.Empty(AssignedModules(1, ClientType.Patron));
            Assert.Equal(0, list.Items.Count);
        }

        [Fact]
        public void ModuleWizardAssignsThePresetModules()
        {
            var editor = OpenWith("Branch");
            // Branch starts with no agent modules, so afterwards only the wizard's choice is
            // assigned.
            Assert.Empty(AssignedModules(2, ClientType.Agent));
            OnNextDialog(dialog =>
            {
                var presets = Named<CheckedListBox>(dialog, "presetList");
                // FindIndex turns the Chat block into its position in the checked list.
                presets.SetItemChecked(presets.Items.Cast<ModuleBlock>().ToList().FindIndex(b => b.Name == "Chat"), true);
                Named<Button>(dialog, "okButton").PerformClick();
            });
            OnPage<Button>(editor, "modulesPage", "moduleWizardButton").PerformClick();
            Assert.Equal(new[] { "Chat" }, AssignedModules(2, ClientType.Agent));
            // The agent tab's list shows the new assignment without reopening the editor.
            Assert.Equal(1, Named<ListView>(Named<ModuleAssignmentView>(editor, "modulesAgent"), "moduleList").Items.Count);
        }

        [Fact]
        public void ServerIsMappedAndUnmapped()
        {
            var editor = OpenWith("Branch");
            var servers = OnPage<ServerAssignmentView>(editor, "serversPage", "servers");
            OnNextDialog(dialog =>
            {
                var list = Named<ListBox>(dialog, "list");
                // Picks the server whose display text starts with Streaming.
                list.SelectedItem = list.Items.Cast<object>().Single(s => s.ToString().StartsWith("Streaming"));
                Named<Button>(dialog, "okButton").PerformClick();
            });
            Named<Button>(servers, "addServerButton").PerformClick();
            // ServerType.All lists every mapped type, and sorting makes the comparison ignore
            // order; Mail is already mapped to Branch.
            Func<string[]> mapped = () => Service.GetServers(new ServerQuery { TenantId = 2, ServerType = ServerType.All }).Select(s => s.Name).OrderBy(n => n).ToArray();
            Assert.Equal(new[] { "Mail", "Streaming" }, mapped());

            var serverList = Named<ListView>(servers, "serverList");
            serverList.Items.Cast<ListViewItem>().Single(i => i.Text == "Mail").Selected = true;
            // Removing the Mail row unmaps it in the service and in the list.
            Named<Button>(servers, "removeServerButton").PerformClick();
            Assert.Equal(new[] { "Streaming" }, mapped());
            Assert.Equal(new[] { "Streaming" }, serverList.Items.Cast<ListViewItem>().Select(i => i.Text));
        }
    
        [Fact]
        public void LicencesAreSavedAndReadInvalid()
        {
            var editor = OpenWith("Default");
            var licences = OnPage<LicenseManagerView>(editor, "licencesPage", "licences");
            // Base fields typed before a feature is added are kept until Save.
            Named<TextBox>(licences, "MaxUsersBox").Text = "50";
            // Typed before the feature is added, these fields are still saved with the licence.
            Named<TextBox>(licences, "ValidUntilBox").Text = "2099-12-31";
            Named<TextBox>(licences, "SignatureBox").Text = "c2lnbmF0dXJl";
            Named<ComboBox>(licences, "featureNameBox").SelectedItem = "VideoIdent";
            Named<TextBox>(licences, "featureSignatureBox").Text = "ZmVhdHVyZQ==";
            // Add puts the feature in the list, and the single Save below stores it together with
            // the base fields.
            Named<Button>(licences, "addFeatureButton").PerformClick();
            Named<Button>(licences, "saveLicenceButton").PerformClick();

            // Licence fields are stored as tenant parameters; a feature's signature is kept under
            // its name with a '$license' suffix.
            var stored = Service.GetTenantParameters(1).ToDictionary(p => p.Name, p => p.Value);
            Assert.Equal("50", stored["MaxUsers"]);
            Assert.Equal("ZmVhdHVyZQ==", stored["VideoIdent$license"]);
            // No key exists: neither the base licence nor the feature licence passes.
            Assert.Equal("The base licence is invalid.", Named<Label>(licences, "licenceStatusLabel").Text);
            // The feature row's second column shows its validity.
            Assert.Equal("Invalid", Named<ListView>(licences, "featureList").Items[0].SubItems[1].Text);
        }
    
        [Fact]
        public void TenantTextIsSavedForALocale()
        {
            var editor = OpenWith("Default");
            var texts = OnPage<TenantLocalizationEditorView>(editor, "textsPage", "texts");
            Assert.Equal("Texts of the selected tenant: Default", Named<Label>(texts, "textsTenantLabel").Text);
            // A new locale is added before a text can be saved for it.
            Named<TextBox>(texts, "newLocaleBox").Text = "fr";
            Named<Button>(texts, "addLocaleButton").PerformClick();
            Named<ComboBox>(texts, "moduleBox").SelectedItem = "Patron";
            Named<TextBox>(texts, "keyBox").Text = "Welcome";
            // Typing the key shows that key's default text.
            Assert.Equal("Default: Welcome", Named<Label>(texts, "defaultLabel").Text);
            Named<TextBox>(texts, "textValueBox").Text = "Bienvenue";
            Named<Button>(texts, "saveTextButton").PerformClick();

            // Single means exactly one fr text is stored for tenant 1.
            var stored = Service.GetTenantLocalizations(1, new LocalizationQuery { Locale = "fr" }).Single();
            Assert.Equal(new[] { "Patron", "Welcome", "Bienvenue" }, new[] { stored.Module, stored.Name, stored.Value });
            Assert.Equal("Bienvenue", Named<ListView>(texts, "textList").Items[0].SubItems[1].Text);

            // An import in the same session updates the text just saved.
            var csv = Path.Combine(Path.GetTempPath(), "tenant-texts-" + Guid.NewGuid().ToString("N") + ".csv");
            // One record with the same key and a new value, so the summary reads 1 to import and
            // nothing unchanged.
            File.WriteAllText(csv, "Module;Locale;Name;Value\nPatron;fr;Welcome;Bienvenue chez nous\n");
            string check = null;
            // The confirmation opens after the file is chosen, so its callback goes along with the
            // path.
            OnNextFileDialog(csv, dialog => { check = string.Join("|", All(dialog).Select(c => c.Text)); dialog.DialogResult = DialogResult.Yes; });
            Named<Button>(texts, "importTextsButton").PerformClick();
            File.Delete(csv);
            Assert.Contains("1 to import, 0 unchanged, 0 skipped", check);
            Assert.Equal("Bienvenue chez nous", Service.GetTenantLocalizations(1, new LocalizationQuery { Locale = "fr" }).Single().Value);
        }
    
        [Fact]
        public void StartPageChangesTheSelectedTenant()
        {
            // Started without opening a view; the broadcast then makes the start page act on the
            // new connection.
            Start();
            Presenter.Broadcast("Connection.Established");
            var page = form.StartPageView;
            OnNextDialog(dialog =>
            {
                // The filter leaves one tenant, selected by index 0.
                Named<TextBox>(dialog, "filterBox").Text = "branch";
                var list = Named<ListBox>(dialog, "list");
                Assert.Equal(1, list.Items.Count);
                list.SelectedIndex = 0;
                Named<Button>(dialog, "okButton").PerformClick();
            });
            // The start page holds exactly one ToolStrip, and its button is found by name in
            // Items.
            All(page).OfType<ToolStrip>().Single().Items["changeTenantButton"].PerformClick();
            // The shared store records the switch as tenant 2.
            Assert.Equal(2, ServerStore.Shared.SelectedTenantId);
            // A label on the start page now shows the new tenant's name.
            Assert.Contains(All(page), c => c is Label && c.Text == "Branch");
        }
    
        private static void Export<T>(string folder, string file, T data)
        {
            // File.Create replaces any file of the same name, and the using block closes the
            // stream before the import reads it.
            using (var stream = File.Create(Path.Combine(folder, file)))
                new XmlSerializer(typeof(T)).Serialize(stream, data);
        }

        [Fact]
        public void TenantIsImportedFromAnExportFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "tenant-export-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The exported Ids (tenant 7, routing 5, group 11, card 30) only link the files to
            // each other; later assertions use the Ids the service returns.
            Export(folder, "Tenant.xml", new Tenant { Id = 7, Name = "Imported", Hash = Guid.NewGuid().ToString() });
            Export(folder, "TenantParameters.xml", new[] { new TenantParameter { Id = 40, TenantId = 7, Name = "DomainOverride", Value = "imported.test" } });
            Export(folder, "Modules.xml", new[] { new TenantModule { Id = 3, TenantId = 7, ModuleId = 77, Name = "MultiChat", ClientType = ClientType.Agent, Load = true } });
            // The server record has no tenant Id; its mapping comes only from being in the export.
            Export(folder, "Servers.xml", new[] { new Zennonix.Empathy.Services.ConfigurationClient.Server { Id = 9, Name = "Mail", Type = ServerType.EmailServer, State = ObjectState.Normal, Protocol = "smtp", Host = "127.0.0.1", Port = 25 } });
            Export(folder, "Routings.xml", new[] { new Routing { Id = 5, TenantId = 7, Name = "Imported routing" } });
            Export(folder, "Groups.xml", new[] { new Group { Id = 11, TenantId = 7, Name = "Imported group", Hash = Guid.NewGuid().ToString(), RoutingId = 5 } });
            Export(folder, "IdCards.xml", new[] { new IdCard { Id = 30, TenantId = 7, Name = "Passport" } });
            // The file name carries the card's Id, 30, matching the exported IdCard.
            Export(folder, "IdCardGroups_30.xml", new[] { new IdCardGroup { IdCardId = 30, GroupId = 11 } });

            var editor = Open<TenantEditorView>("View.TenantEditor");
            string progress = null;
            // The import dialog is modal, so choosing the folder, importing and closing all happen
            // in its callback.
            OnNextDialog(dialog =>
            {
                // The folder is chosen by picking Tenant.xml inside it in a file dialog.
                OnNextFileDialog(Path.Combine(folder, "Tenant.xml"));
                Named<Button>(dialog, "chooseFolderButton").PerformClick();
                Named<Button>(dialog, "importButton").PerformClick();
                // Import runs while Pump processes messages, waiting up to 10000 ms first for the
                // progress label and then for entries in the info list.
                Pump(() => Named<Label>(dialog, "progressLabel").Text.StartsWith("Import "), 10000);
                progress = Named<Label>(dialog, "progressLabel").Text;
                Pump(() => Named<ListBox>(dialog, "infoList").Items.Count > 0, 10000);
                Named<Button>(dialog, "closeButton").PerformClick();
            });
            Named<Button>(editor, "importButton").PerformClick();
            // Deleted only after the dialog has closed, once the import has read the files.
            Directory.Delete(folder, true);

            Assert.Equal("Import finished.", progress);
            var tenant = StoredTenant("Imported");
            Assert.Equal("Imported", Named<ListBox>(editor, "tenantList").SelectedItem.ToString());
            var parameters = Service.GetTenantParameters(tenant.Id).ToDictionary(p => p.Name, p => p.Value);
            Assert.Equal("imported.test", parameters["DomainOverride"]);
            // LicenseCheck is not in the export but is expected as True, and no Importing
            // parameter is left once the import ends.
            Assert.Equal("True", parameters["LicenseCheck"]);
            Assert.False(parameters.ContainsKey("Importing"));
            Assert.Equal(new[] { "MultiChat" }, AssignedModules(tenant.Id, ClientType.Agent));
            // Besides the exported Mail server, the imported tenant also gets Media.
            Assert.Equal(new[] { "Mail", "Media" }, Service.GetServers(new ServerQuery { TenantId = tenant.Id }).Select(s => s.Name).OrderBy(n => n));
            Assert.Equal("Imported routing", Service.GetRoutings(new RoutingQuery { TenantId = tenant.Id }).Single().Name);
            // The card's group links are read from the file named by the exported card's Id.
            var group = Service.GetGroups(new GroupQuery { TenantId = tenant.Id }).Single(g => g.Name == "Imported group");
            Assert.Equal(new[] { group.Id }, Service.GetCardGroups(Service.GetIdCards(tenant.Id).Single().Id).Select(g => g.GroupId));
        }
    }
}
