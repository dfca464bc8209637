/*
 * Drives the admin views for texts, the portal template, the waiting-time formula, servers and
 * modules through their named controls, setting values and clicking buttons as a user would. Each
 * test reads the configuration service back to check what was stored. File and modal dialogs are
 * armed with OnNextFileDialog or OnNextDialog before the click that shows them. A dialog's own
 * steps run in the armed callback, while the view waits on it. Most tests assert both the stored
 * value and what the view then shows.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Zennonix.Empathy.Admin;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.SecurityClient;

namespace Enterprise.Tests.Admin
{
    // Servers, module catalogue, portal XML with themes, waiting-time formula and global texts.
    public class ServerAndTemplateTests : AdminTestBase
    {
        /// <summary>
        /// Resolved from the kernel on every access instead of cached, so each assertion queries
        /// the service registered for the running test.
        /// </summary>
        IConfigurationService Configuration { get { return kernel.Get<IConfigurationService>(); } }

        /// <summary>
        /// Fires the button's click handler directly after looking it up with Named; being static,
        /// it serves views and dialogs passed to OnNextDialog callbacks alike.
        /// </summary>
        static void Click(Control root, string name)
        {
            Named<Button>(root, name).PerformClick();
        }

        [Fact]
        public void TextIsEditedExportedAndImportedBackAndAMalformedFileImportsNothing()
        {
            // A GUID in the name keeps repeated runs from reading each other's export; the file is
            // deleted once the import checks are done.
            var csv = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "texts-" + System.Guid.NewGuid().ToString("N") + ".csv");
            var view = Open<LocalizationEditorView>("View.Localization");
            var locales = Named<ComboBox>(view, "localeBox");
            var modules = Named<ComboBox>(view, "moduleBox");
            // Picking locale and module filters the grid; its first row is then expected to hold
            // the Patron welcome text, with the value in column 1.
            locales.SelectedIndex = locales.FindStringExact("de");
            modules.SelectedIndex = modules.FindStringExact("Patron");
            var grid = Named<DataGridView>(view, "textGrid");
            // Reads the stored value fresh on each call; Single throws unless exactly one text
            // matches locale de and module Patron.
            System.Func<string> stored = () => Configuration.GetLocalizations(new LocalizationQuery { Locale = "de", Module = "Patron" }).Single().Value;
            Assert.Equal("Willkommen", grid.Rows[0].Cells[1].Value);
            // No save button is clicked, so editing the cell is expected to store the text at
            // once, as the next assertion reads the service.
            grid.Rows[0].Cells[1].Value = "Herzlich willkommen";
            Assert.Equal("Herzlich willkommen", stored());

            // Armed before the click, because export opens the file dialog during the click
            // handler.
            OnNextFileDialog(csv);
            Click(view, "exportButton");
            var exported = System.IO.File.ReadAllText(csv);
            // Records are semicolon-separated as Module;Locale;Name;Value, the same order as the
            // header the malformed case writes.
            Assert.Contains("Patron;de;Welcome;Herzlich willkommen", exported);

            // Imported back after the check of the file is shown and confirmed.
            string check = null;
            // Joins every control text of the confirmation dialog with '|' so the summary can be
            // searched, then answers Yes so the import goes ahead.
            System.Action<Form> confirm = dialog =>
            {
                check = string.Join("|", All(dialog).Select(c => c.Text));
                dialog.DialogResult = DialogResult.Yes;
            };
            // Only the edited value changes and the other exported records match the store, which
            // gives the summary of 1 to import, 3 unchanged and 0 skipped.
            System.IO.File.WriteAllText(csv, exported.Replace("Herzlich willkommen", "Hallo"));
            OnNextFileDialog(csv, confirm);
            Click(view, "importButton");
            Assert.Contains("1 to import, 3 unchanged, 0 skipped", check);
            Assert.Equal("Hallo", stored());
            Assert.Equal("Hallo", grid.Rows[0].Cells[1].Value);

            // The quote before Servus is never closed, so the record cannot be parsed; the dialog
            // is expected to report it and the stored text to stay Hallo.
            System.IO.File.WriteAllText(csv, "Module;Locale;Name;Value\nPatron;de;Welcome;\"Servus\n");
            // Cleared so the assertion below cannot pass on the previous dialog's text.
            check = null;
            OnNextFileDialog(csv, confirm);
            Click(view, "importButton");
            Assert.Contains("Malformed Record", check);
            Assert.Equal("Hallo", stored());
            // Even though the dialog was answered Yes, the result label reports that nothing was
            // imported.
            Assert.Equal("0 texts imported.", Named<Label>(view, "resultLabel").Text);
            System.IO.File.Delete(csv);

            // The program's text table holds each key once, so no later entry replaces a text.
            using (var texts = typeof(LocalizationService).Assembly.GetManifestResourceStream("Zennonix.Empathy.Admin.Texts.xml"))
            {
                // Takes the Key attribute of each Text element under the root of the embedded
                // resource.
                var keys = System.Xml.Linq.XDocument.Load(texts).Root.Elements("Text").Select(t => (string)t.Attribute("Key"));
                // Keeps only keys that occur more than once; a key listed on two Text elements
                // would appear here and fail the test.
                Assert.Empty(keys.GroupBy(k => k).Where(g => g.Count() > 1).Select(g => g.Key));
            }
        }

        [Fact]
        public void PortalXmlIsSavedAsThemeAndLoadedBackWithAColourReplaced()
        {
            // A unique temp name for the theme file, deleted at the end.
            var themeFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "portal-theme-" + System.Guid.NewGuid().ToString("N") + ".xml");
            var view = Open<PortalEditorView>("View.PortalEditor");
            Assert.EndsWith("portal.aspx?t=1", Named<TextBox>(view, "uriBox").Text);
            var xml = Named<TextBox>(view, "xmlBox");
            // The stored portal XML carries this colour; the theme creator later lists it as a row
            // to recolour.
            Assert.Contains("#336699", xml.Text);
            xml.Text = xml.Text.Replace("<title>Empathy</title>", "<title>Help desk</title>");
            Click(view, "saveButton");
            // Save is expected to write straight to the service, read back with the same arguments
            // used after the theme reload.
            Assert.Contains("Help desk", Configuration.GetTemplate(1, TemplateType.Portal, 0));
            // Only checks that some result text appears, not its wording.
            Assert.NotEqual("", Named<TextBox>(view, "resultBox").Text);

            // The creator dialog is modal, so its steps run here: the row whose first cell holds
            // the old colour gets the new one in its second cell, then it is saved and closed.
            OnNextDialog(creator =>
            {
                var colors = Named<DataGridView>(creator, "colorGrid");
                var row = colors.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == "#336699");
                row.Cells[1].Value = "#990000";
                // Armed inside the callback because the creator's own save button opens the file
                // dialog.
                OnNextFileDialog(themeFile);
                Click(creator, "saveButton");
                Click(creator, "closeButton");
            });
            Click(view, "saveThemeButton");
            // The theme file keeps the edited title along with the colours.
            var saved = System.IO.File.ReadAllText(themeFile);
            Assert.Contains("Help desk", saved);

            // Loaded back, the original colour is replaced by the theme's.
            xml.Text = "";
            // The box was just cleared, so whatever is asserted below can only come from the
            // loaded theme.
            OnNextDialog(loader =>
            {
                OnNextFileDialog(themeFile);
                Click(loader, "loadButton");
                // The loader shows the theme's name after reading the file and before OK applies
                // it.
                Assert.Equal("Theme: Portal", Named<Label>(loader, "nameLabel").Text);
                Click(loader, "okButton");
            });
            Click(view, "loadThemeButton");
            // The new colour appears as a background attribute value, and the edited title
            // survives the round trip.
            Assert.Contains("background=\"#990000\"", xml.Text);
            Assert.Contains("Help desk", xml.Text);
            // Saved again so the reloaded XML reaches the service.
            Click(view, "saveButton");
            Assert.Contains("#990000", Configuration.GetTemplate(1, TemplateType.Portal, 0));
            System.IO.File.Delete(themeFile);
        }

        [Fact]
        public void GroupFormulaIsSavedResetAndCheckedByCompiling()
        {
            var view = Open<WaitingTimeFormulaView>("View.WaitingTimeFormula");
            // The second top-level menu holds the view entries, each found by its Tag; for the
            // default user the formula entry is available, unlike for the clerk in the next test.
            var viewMenu = (ToolStripMenuItem)form.MainMenuStrip.Items[1];
            Assert.True(viewMenu.DropDownItems.Cast<ToolStripItem>().Single(i => (string)i.Tag == "View.WaitingTimeFormula").Available);
            var groups = Named<ListBox>(view, "groupList");
            var formula = Named<TextBox>(view, "formulaBox");
            var result = Named<TextBox>(view, "checkResultBox");
            Assert.Contains("perCustomer", formula.Text);
            // The stored general formula is expected to compile without errors.
            Click(view, "checkButton");
            Assert.Equal("The formula compiles.", result.Text);
            // A dangling operator breaks compilation; the message starts with the position, Ln 1
            // for this one-line text.
            formula.Text = "int seconds = StatsQueue.Waiting *;\n";
            Click(view, "checkButton");
            Assert.StartsWith("Ln 1,", result.Text);

            groups.SelectedIndex = groups.FindStringExact("Sales");
            // A group without its own formula shows the general one, and the state label says so.
            Assert.Equal("The group uses the general formula.", Named<Label>(view, "stateLabel").Text);
            formula.Text = "int seconds = 30 * StatsQueue.Waiting;\n";
            Click(view, "saveButton");
            // Saving with Sales selected stores the text as that group's formula, and the list
            // then marks the group with a trailing ' *'.
            Assert.Equal(formula.Text, Configuration.GetTemplate(1, TemplateType.IEWaitingTimeFormula, 1));
            Assert.Equal("Sales *", groups.GetItemText(groups.SelectedItem));
            // Reset removes the group's formula, after which the service holds no group-specific
            // template, and the view shows the general formula again without the marker.
            Click(view, "resetButton");
            Assert.Empty(Configuration.GetAllGroupspecificTemplates(1));
            Assert.Contains("perCustomer", formula.Text);
            Assert.Equal("Sales", groups.GetItemText(groups.SelectedItem));
        }

        [Fact]
        public void WaitingTimeFormulaNeedsSuperUserOrFeatureLicence()
        {
            // A clerk in the tenant admin role, with no super-user rights and no feature licence,
            // is expected to find the formula entry hidden once the connection is announced.
            StartWithRole("clerk", "Tenant admins", SystemTarget.Administrator, SystemTarget.System);
            Presenter.Broadcast("Connection.Established");
            var viewMenu = (ToolStripMenuItem)form.MainMenuStrip.Items[1];
            Assert.False(viewMenu.DropDownItems.Cast<ToolStripItem>().Single(i => (string)i.Tag == "View.WaitingTimeFormula").Available);
        }

        [Fact]
        public void ServerIsCreatedSavedShownAndDeleted()
        {
            var view = Open<ServerConfigurationView>("View.ServerConfiguration");
            var list = Named<ListBox>(view, "serverList");
            // The type picker is modal, so TurnServer is chosen and confirmed inside the callback
            // armed before New.
            OnNextDialog(dialog =>
            {
                var types = Named<ListBox>(dialog, "list");
                types.SelectedItem = ServerType.TurnServer;
                Click(dialog, "okButton");
            });
            Click(view, "newButton");
            Named<TextBox>(view, "NameBox").Text = "Relay";
            Named<TextBox>(view, "HostBox").Text = "127.0.0.1";
            Click(view, "saveButton");
            var saved = Configuration.GetServers(new ServerQuery { ServerType = ServerType.TurnServer }).Single();
            // Port and protocol were never typed, so 443 and turn are the values New fills in for
            // a TURN server.
            Assert.Equal(new object[] { "Relay", "127.0.0.1", 443, "turn" }, new object[] { saved.Name, saved.Host, saved.Port, saved.Protocol });

            // The streaming server serves the default tenant.
            Named<TextBox>(view, "filterBox").Text = "stream";
            // Typing in the filter narrows the list without a button; 'stream' matches one server.
            Assert.Equal(1, list.Items.Count);
            list.SelectedIndex = 0;
            var tenants = Named<CheckedListBox>(view, "tenantList");
            // The checked items are the tenants mapped to the selected server; only Default is
            // checked.
            Assert.Equal(new[] { "Default" }, tenants.CheckedItems.Cast<Zennonix.Empathy.Admin.Data.Configuration.ITenant>().Select(t => t.Name));
            Click(view, "statisticsButton");
            Assert.Contains("Tenants: 1", Named<Label>(view, "statisticsLabel").Text);

            // Delete marks the server deleted, the second Delete removes it.
            Named<TextBox>(view, "filterBox").Text = "relay";
            // The filter leaves only the new server, so index 0 selects it.
            list.SelectedIndex = 0;
            Click(view, "deleteButton");
            // The first Delete keeps the record but sets its state to Deleted.
            Assert.Equal(Zennonix.Empathy.Services.ConfigurationClient.ObjectState.Deleted, Configuration.GetServers(new ServerQuery { ServerType = ServerType.TurnServer }).Single().State);
            // Selected again before the second Delete, which removes the record and empties the
            // filtered list.
            list.SelectedIndex = 0;
            Click(view, "deleteButton");
            Assert.Empty(Configuration.GetServers(new ServerQuery { ServerType = ServerType.TurnServer }));
            Assert.Equal(0, list.Items.Count);
        }

        [Fact]
        public void ModuleIsCreatedSavedAndDeleted()
        {
            var view = Open<ModuleEditorView>("View.ModuleEditor");
            var list = Named<ListBox>(view, "moduleList");
            // The module catalogue holds three modules before this test adds one.
            Assert.Equal(3, list.Items.Count);
            Click(view, "newButton");
            Named<TextBox>(view, "NameBox").Text = "Survey";
            Named<TextBox>(view, "ScriptPathBox").Text = "modules/survey.js";
            Click(view, "saveButton");
            // Looked up by name; Single fails if Save stored nothing or stored a duplicate.
            var saved = Configuration.GetModules(new ModuleQuery { Name = "Survey" }).Single();
            Assert.Equal("modules/survey.js", saved.ScriptPath);

            Named<TextBox>(view, "filterBox").Text = "surv";
            Assert.Equal(1, list.Items.Count);
            list.SelectedIndex = 0;
            // Saving with the module selected updates it in place, as the single match by name
            // below shows.
            Named<TextBox>(view, "ClassNameBox").Text = "SurveyModule";
            Click(view, "saveButton");
            Assert.Equal("SurveyModule", Configuration.GetModules(new ModuleQuery { Name = "Survey" }).Single().ClassName);
            // One Delete, with no confirmation dialog armed, removes the module outright, unlike
            // the two-step delete of servers.
            Click(view, "deleteButton");
            Assert.Empty(Configuration.GetModules(new ModuleQuery { Name = "Survey" }));
            Assert.Equal(0, list.Items.Count);
        }
    }
}
