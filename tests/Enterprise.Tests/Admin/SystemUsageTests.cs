/*
 * Opens the system usage view, moves its tab control to the page a test needs and drives the
 * controls there. List views are read back as arrays of sub-item texts. Pages 0 to 5 hold
 * sessions, statistics, licence status, agent message, HTML fragment and devices, in the order the
 * tests use them. Assertions check the view as well as services from the kernel, and one test
 * edits the shared server store directly to move a session to another tenant.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Zennonix.Empathy.Admin;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.StandIn;

namespace Enterprise.Tests.Admin
{
    // The system usage report (View.SystemUsage) over the stand-in's seeded sessions and devices.
    public class SystemUsageTests : AdminTestBase
    {
        /// <summary>
        /// Set by OpenPage and read by Rows and Click, so each test calls OpenPage first.
        /// </summary>
        private SystemUsageView view;

        private void OpenPage(int page)
        {
            view = Open<SystemUsageView>("View.SystemUsage");
            // The page index is the tab's position in the tab control.
            Named<TabControl>(view, "tabs").SelectedIndex = page;
        }

        private string[][] Rows(string list)
        {
            // Each row becomes the texts of its sub-items in column order, the first being the
            // item's own text, so r[0] is the first column.
            return Named<ListView>(view, list).Items.Cast<ListViewItem>()
                .Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToArray();
        }

        private void Click(string button)
        {
            Named<Button>(view, button).PerformClick();
        }

        [Fact]
        public void SessionsListTheLiveSessionsOfTheTenant()
        {
            OpenPage(0);
            // The tenant shows agents by name; customers are numbered.
            Assert.Equal(new[] { "Anna Berg", "Customer 1" }, Rows("sessionList").Select(r => r[0]).OrderBy(n => n));
            Assert.Equal("Tenant Default, agents by name", Named<Label>(view, "sessionScope").Text);
            // The filter is applied on refresh, and lowercase text matches the capitalised name,
            // so matching ignores case.
            Named<TextBox>(view, "sessionFilter").Text = "anna";
            Click("refreshSessions");
            var anna = Rows("sessionList").Single();
            // The first three columns are compared together; column 3 is not checked, column 4
            // lists devices and column 5 a duration in h:mm:ss.
            Assert.Equal(new[] { "Anna Berg", "Sales", "Agent" }, anna.Take(3));
            Assert.Equal("Camera, Microphone", anna[4]);
            Assert.Equal("1:00:00", anna[5]);
        }

        [Fact]
        public void ATenantChangeListsTheNewTenantsSessionsByItsOwnRule()
        {
            OpenPage(0);
            Assert.Equal(2, Rows("sessionList").Length);
            // Anna's live session belongs to Branch, which does not show agents by name.
            ServerStore.Shared.Data.Sessions.Single(s => s.Id == "s-1001").TenantId = 2;
            var tenants = kernel.Get<ITenantRepository>();
            // The tenant is switched through the repository, not the view, and the view is
            // expected to follow it.
            tenants.SelectTenant(tenants.AllTenants.Single(t => t.Name == "Branch"), true);
            // The view may reload later, so Pump processes messages until the scope label changes
            // or 5000 ms pass.
            Assert.True(Pump(() => Named<Label>(view, "sessionScope").Text == "Tenant Branch, agents anonymised", 5000));
            // Under the anonymised rule the moved agent is numbered, and the customer's session,
            // still in the first tenant, drops out.
            Assert.Equal(new[] { "Agent 1" }, Rows("sessionList").Select(r => r[0]));
        }

        [Fact]
        public void StatisticsCountTheSessionsOfAPeriodAndClientType()
        {
            OpenPage(1);
            Named<DateTimePicker>(view, "statisticsFrom").Value = new DateTime(2026, 12, 8);
            Named<DateTimePicker>(view, "statisticsTo").Value = new DateTime(2026, 12, 9);
            // Restricting the period to Agent leaves two sessions, counted once by client type and
            // again per host, one each on two machines.
            Named<ComboBox>(view, "statisticsClientType").SelectedItem = "Agent";
            Click("showStatistics");
            // Columns are joined with spaces, so a row reads as category, value and count.
            var rows = Rows("statisticsList").Select(r => string.Join(" ", r)).ToArray();
            Assert.Contains("ClientType Agent 2", rows);
            Assert.Contains("Host Machine1 1", rows);
            Assert.Contains("Host Machine2 1", rows);
            Assert.DoesNotContain(rows, r => r.Contains("Customer"));
        }

        [Fact]
        public void LicenceStatusReadsNotLicensed()
        {
            OpenPage(2);
            Assert.Contains("no licence", Named<TextBox>(view, "licenseStatus").Text);
        }

        [Fact]
        public void AgentMessageIsSavedForTheTenantAndForAllTenants()
        {
            OpenPage(3);
            // other.Id is read after saving, so the second tenant is stored before either message
            // is written.
            var other = new Tenant { Name = "Second", State = ObjectState.Existing };
            kernel.Get<IConfigurationService>().SaveTenant(other);
            var system = kernel.Get<ISystemService>();
            var message = Named<TextBox>(view, "agentMessage");

            message.Text = "Maintenance tonight";
            Click("saveAgentMessage");
            // A plain save writes the message only for tenant 1; the new tenant has none.
            Assert.Equal("Maintenance tonight", system.GetAgentMessage(1));
            Assert.Null(system.GetAgentMessage(other.Id));

            message.Text = "Update at noon";
            // The all-tenants button overwrites the message for both tenants.
            Click("saveAgentMessageAllTenants");
            Assert.Equal("Update at noon", system.GetAgentMessage(1));
            Assert.Equal("Update at noon", system.GetAgentMessage(other.Id));
        }

        [Fact]
        public void HtmlFragmentIsGeneratedForAGroupAndHasNoPreviewUnderMono()
        {
            OpenPage(4);
            Named<ComboBox>(view, "fragmentType").SelectedItem = Zennonix.Empathy.Admin.ApplicationLogic.Reporting.HtmlFragmentType.LinkConnect;
            var group = Named<ComboBox>(view, "fragmentGroup");
            // Picks the Sales entry by its display text, whichever position it has.
            group.SelectedItem = group.Items.Cast<object>().Single(i => i.ToString().Contains("Sales"));
            Named<CheckedListBox>(view, "fragmentOptionList").SetItemChecked(0, true);
            Click("generateFragment");
            var text = Named<TextBox>(view, "fragmentText").Text;
            // LinkConnect with Sales and the first option ticked produces a link carrying the
            // group's id and a text-chat start mode.
            Assert.Contains("link/index.aspx?group=grp-sales-0001&mode=startAsTextChat", text);
            Click("copyFragment");
            // Copy puts exactly the generated text on the clipboard.
            Assert.Equal(text, Clipboard.GetText());

            Click("previewFragment");
            // Preview leaves the picture empty and explains why in the status label.
            Assert.Null(Named<PictureBox>(view, "fragmentPreview").Image);
            Assert.StartsWith("No preview", Named<Label>(view, "previewStatus").Text);
        }

        [Fact]
        public void GlassServiceDeviceIsDeleted()
        {
            OpenPage(5);
            var list = Named<ListView>(view, "deviceList");
            // Two devices are listed for the tenant before the delete.
            Assert.Equal(2, list.Items.Count);
            list.Items.Cast<ListViewItem>().Single(i => i.Text == "Front desk glasses").Selected = true;
            Click("deleteDevice");
            Assert.Equal(new[] { "Workshop glasses" }, Rows("deviceList").Select(r => r[0]));
            // Only the remaining device's id is left in the service for tenant 1.
            Assert.Equal(new[] { "GS-4712" }, kernel.Get<IConfigurationService>().GetGlassServiceDevices(1).Select(d => d.DeviceId));
        }
    }
}
