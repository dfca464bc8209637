using System.Linq;
using System.Windows.Forms;
using Xunit;
using Zennonix.Empathy.Admin;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Enterprise.Tests.Admin
{
    // The tenant editor (View.TenantEditor) and its parts, driven through their controls.
    public class TenantEditorTests : AdminTestBase
    {
        private IConfigurationService Service { get { return kernel.Get<IConfigurationService>(); } }

        private Tenant StoredTenant(string name)
        {
            return Service.GetTenants(new TenantQuery { NameEquals = name }).SingleOrDefault();
        }

        [Fact]
        public void TenantIsCreatedEditedSavedAndDeleted()
        {
            var editor = Open<TenantEditorView>("View.TenantEditor");
            var list = Named<ListBox>(editor, "tenantList");
            Assert.Contains("Default", list.Items.Cast<object>().Select(t => t.ToString()));

            Named<Button>(editor, "newButton").PerformClick();
            Named<TextBox>(editor, "nameBox").Text = "Acme";
            Named<TextBox>(editor, "contactBox").Text = "ops@acme.test";
            Named<Button>(editor, "saveButton").PerformClick();
            var stored = StoredTenant("Acme");
            Assert.Equal("ops@acme.test", stored.Contact);
            Assert.Equal("Acme", list.SelectedItem.ToString());

            Named<TextBox>(editor, "titleBox").Text = "Acme Ltd";
            Named<Button>(editor, "saveButton").PerformClick();
            Assert.Equal("Acme Ltd", StoredTenant("Acme").Title);

            OnNextDialog(dialog => dialog.DialogResult = DialogResult.Yes);
            Named<Button>(editor, "deleteButton").PerformClick();
            Assert.Null(StoredTenant("Acme"));
            Assert.DoesNotContain("Acme", list.Items.Cast<object>().Select(t => t.ToString()));
        }

        [Fact]
        public void SavingUnderANameTakenIsRefused()
        {
            var editor = Open<TenantEditorView>("View.TenantEditor");
            Named<Button>(editor, "newButton").PerformClick();
            Named<TextBox>(editor, "nameBox").Text = "default";
            string texts = null;
            OnNextDialog(dialog =>
            {
                texts = string.Join("|", All(dialog).Select(c => c.Text));
                dialog.DialogResult = DialogResult.OK;
            });
            Named<Button>(editor, "saveButton").PerformClick();
            Assert.Contains("A tenant named 'default' already exists.", texts);
            Assert.Single(Service.GetTenants(new TenantQuery { NameContains = "default" }));
        }
    }
}
