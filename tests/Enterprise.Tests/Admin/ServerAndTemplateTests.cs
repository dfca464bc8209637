using System.Linq;
using System.Windows.Forms;
using Xunit;
using Zennonix.Empathy.Admin;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Enterprise.Tests.Admin
{
    // Servers, module catalogue, portal XML with themes, waiting-time formula and global texts.
    public class ServerAndTemplateTests : AdminTestBase
    {
        IConfigurationService Configuration { get { return kernel.Get<IConfigurationService>(); } }

        static void Click(Control root, string name)
        {
            Named<Button>(root, name).PerformClick();
        }

        [Fact]
        public void ServerIsCreatedSavedShownAndDeleted()
        {
            var view = Open<ServerConfigurationView>("View.ServerConfiguration");
            var list = Named<ListBox>(view, "serverList");
            OnNextDialog(dialog =>
            {
                var types = Named<ListBox>(dialog, "typeList");
                types.SelectedItem = ServerType.TurnServer;
                Click(dialog, "okButton");
            });
            Click(view, "newButton");
            Named<TextBox>(view, "NameBox").Text = "Relay";
            Named<TextBox>(view, "HostBox").Text = "127.0.0.1";
            Click(view, "saveButton");
            var saved = Configuration.GetServers(new ServerQuery { ServerType = ServerType.TurnServer }).Single();
            Assert.Equal(new object[] { "Relay", "127.0.0.1", 443, "turn" }, new object[] { saved.Name, saved.Host, saved.Port, saved.Protocol });

            // The streaming server serves the default tenant.
            Named<TextBox>(view, "filterBox").Text = "stream";
            Assert.Equal(1, list.Items.Count);
            list.SelectedIndex = 0;
            var tenants = Named<CheckedListBox>(view, "tenantList");
            Assert.Equal(new[] { "Default" }, tenants.CheckedItems.Cast<Zennonix.Empathy.Admin.Data.Configuration.ITenant>().Select(t => t.Name));
            Click(view, "statisticsButton");
            Assert.Contains("Tenants: 1", Named<Label>(view, "statisticsLabel").Text);

            // Delete marks the server deleted, the second Delete removes it.
            Named<TextBox>(view, "filterBox").Text = "relay";
            list.SelectedIndex = 0;
            Click(view, "deleteButton");
            Assert.Equal(ObjectState.Deleted, Configuration.GetServers(new ServerQuery { ServerType = ServerType.TurnServer }).Single().State);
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
            Assert.Equal(3, list.Items.Count);
            Click(view, "newButton");
            Named<TextBox>(view, "NameBox").Text = "Survey";
            Named<TextBox>(view, "ScriptPathBox").Text = "modules/survey.js";
            Click(view, "saveButton");
            var saved = Configuration.GetModules(new ModuleQuery { Name = "Survey" }).Single();
            Assert.Equal("modules/survey.js", saved.ScriptPath);

            Named<TextBox>(view, "filterBox").Text = "surv";
            Assert.Equal(1, list.Items.Count);
            list.SelectedIndex = 0;
            Named<TextBox>(view, "ClassNameBox").Text = "SurveyModule";
            Click(view, "saveButton");
            Assert.Equal("SurveyModule", Configuration.GetModules(new ModuleQuery { Name = "Survey" }).Single().ClassName);
            Click(view, "deleteButton");
            Assert.Empty(Configuration.GetModules(new ModuleQuery { Name = "Survey" }));
            Assert.Equal(0, list.Items.Count);
        }
    }
}
