/*
 * Tests of the group editor, routing and pop-up rule documents drive each one through its named
 * controls, then check the shared server store and the configuration service. Open or Start from
 * the base class bring up the main form. The group test also broadcasts the connection and opens
 * its documents itself. Parameters, queue sizes and group-user mappings are stored apart from the
 * group, so each is checked where it lives. The local Click helper is for toolbar items; the group
 * test clicks plain buttons directly.
 */
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Xunit;
using Zennonix.Empathy.Admin;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.SecurityClient;
using Zennonix.Empathy.Services.StandIn;

namespace Enterprise.Tests.Admin
{
    // The group editor (View.GroupEditor) with its parameters part and queue-size dialog, the
    // routings (View.Routing) and the pop-up rules (View.PopUpScripting).
    public class GroupEditorTests : AdminTestBase
    {
        [Fact]
        public void GroupIsCreatedWithMembersParameterAndQueueSizeAndDeleted()
        {
            Start();
            var agent = new User { Name = "agent1", Password = "agent1", UserType = UserType.Agent };
            // The agent is saved to tenant 1 before the editor opens, so it is among the member
            // choices.
            kernel.Get<ISecurityService>().SaveUserToTenant(agent, 1);
            var configuration = kernel.Get<IConfigurationService>();
            Presenter.Broadcast("Connection.Established");
            // Open documents that list groups hear of every group change.
            Presenter.Broadcast("View.TextBlock");
            Presenter.Broadcast("View.MediaEditor");
            // The presenters of two other open documents are kept to check that they pick up the
            // new group.
            var textBlocks = form.DockPanel.Contents.OfType<TextBlockView>().Single().Presenter;
            var media = form.DockPanel.Contents.OfType<MediaEditorView>().Single().Presenter;
            Presenter.Broadcast("View.GroupEditor");
            var view = form.DockPanel.Contents.OfType<GroupEditorView>().Single();

            // New clears the editor for a fresh group, and Save then stores it.
            Named<Button>(view, "newButton").PerformClick();
            Named<TextBox>(view, "nameBox").Text = "Complaints";
            // A new group is a service group unless another type is chosen.
            Assert.Equal("Service", Named<ComboBox>(view, "groupTypeBox").Text);
            Named<ComboBox>(view, "routingBox").SelectedIndex = 1;
            var members = Named<CheckedListBox>(view, "memberList");
            // Every listed member is checked, so the mapping below must hold all of them.
            for (int i = 0; i < members.Items.Count; i++)
                members.SetItemChecked(i, true);
            Named<Button>(view, "saveButton").PerformClick();

            var group = ServerStore.Shared.Query<Group>(g => g.Name == "Complaints").Single();
            Assert.Equal(GroupType.Service, group.GroupType);
            Assert.Equal(1, group.RoutingId);
            var mapping = configuration.GetUserGroupMapping(1).GroupUserList[group.Id];
            // The mapping for the group lists user 1 and the new agent. It is sorted before the
            // comparison because its order is not fixed.
            Assert.Equal(new[] { 1, agent.Id }, mapping.OrderBy(id => id));
            // Pump gets 10000 as its limit, and the assertion needs both presenters' group lists
            // to include the new group.
            Assert.True(Pump(() => textBlocks.Groups != null && textBlocks.Groups.Any(g => g.Name == "Complaints")
                && media.Groups != null && media.Groups.Any(g => g.Name == "Complaints"), 10000));

            var parameters = Named<ListView>(view, "parameterList");
            // The third tab is selected before the parameter edit.
            Named<TabControl>(view, "editorTabs").SelectedIndex = 2;
            parameters.Items.Cast<ListViewItem>().Single(i => i.Text == "AttachICSFile").Selected = true;
            Named<TextBox>(view, "parameterValueBox").Text = "True";
            Named<Button>(view, "parameterSaveButton").PerformClick();
            // A group parameter is stored as a tenant parameter whose name is the parameter name,
            // an underscore and the group's Hash.
            Assert.Equal("True", ServerStore.Shared.Query<TenantParameter>(p => p.Name == "AttachICSFile_" + group.Hash).Single().Value);

            // The queue-size dialog is modal, so its handler is registered first. The handler sets
            // the value in the row named Complaints and confirms.
            OnNextDialog(dialog =>
            {
                var grid = Named<DataGridView>(dialog, "queueSizeGrid");
                grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == "Complaints").Cells[1].Value = "7";
                Named<Button>(dialog, "okButton").PerformClick();
            });
            Named<Button>(view, "queueSizesButton").PerformClick();
            // Queue sizes are keyed by the group's Id, not by its Hash.
            Assert.Equal("7", ServerStore.Shared.Query<TenantParameter>(p => p.Name == "QueueSize_" + group.Id).Single().Value);

            // Delete removes the group, its entry in the user mapping and its line in the editor's
            // list.
            Named<Button>(view, "deleteButton").PerformClick();
            Assert.Empty(ServerStore.Shared.Query<Group>(g => g.Name == "Complaints"));
            Assert.DoesNotContain(group.Id, configuration.GetUserGroupMapping(1).GroupUserList.Keys);
            Assert.DoesNotContain(Named<ListBox>(view, "groupList").Items.Cast<object>(), g => g.ToString() == "Complaints");
        }

        /// <summary>
        /// This finds a toolbar item by Name across every tool strip of the view. Single throws if
        /// no item or more than one item has that name.
        /// </summary>
        static void Click(Control view, string name)
        {
            All(view).OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).Single(i => i.Name == name).PerformClick();
        }

        [Fact]
        public void RoutingIsCreatedRenamedAndDeleted()
        {
            var view = Open<RoutingView>("View.Routing");
            var list = Named<ListBox>(view, "routingList");
            // At first the tenant has only the one routing, Round robin.
            Assert.Equal(new[] { "Round robin" }, list.Items.Cast<Routing>().Select(r => r.Name));

            Click(view, "newButton");
            Named<TextBox>(view, "NameBox").Text = "Skills";
            Click(view, "saveButton");
            var routing = ServerStore.Shared.Query<Routing>(r => r.Name == "Skills").Single();
            // The new routing belongs to tenant 1.
            Assert.Equal(1, routing.TenantId);

            // Selecting the stored routing makes the next save an edit of that routing, so its
            // name changes and no new routing is created.
            list.SelectedItem = list.Items.Cast<Routing>().Single(r => r.Id == routing.Id);
            Named<TextBox>(view, "NameBox").Text = "Skills first";
            Click(view, "saveButton");
            Assert.Equal("Skills first", ServerStore.Shared.Get<Routing>(routing.Id).Name);
            Assert.Contains("Skills first", list.Items.Cast<Routing>().Select(r => r.Name));

            Click(view, "deleteButton");
            Assert.Null(ServerStore.Shared.Get<Routing>(routing.Id));
            // After the delete, the list is back to the single routing.
            Assert.Equal(new[] { "Round robin" }, list.Items.Cast<Routing>().Select(r => r.Name));
        }

        [Fact]
        public void PopupRuleIsRefusedIncompleteThenCreatedEditedFilteredAndDeleted()
        {
            var view = Open<PopupRuleView>("View.PopUpScripting");
            var rules = Named<ListView>(view, "ruleList");
            Assert.Empty(rules.Items);

            Click(view, "newButton");
            // OnNextMessage is registered before the click and returns a function that later gives
            // the texts of the message shown.
            var refusal = OnNextMessage();
            Click(view, "saveButton");
            Assert.Contains("Choose the group and the factor of the rule first.", refusal());
            // A rule without a group and a factor is refused, and nothing is stored.
            Assert.Empty(ServerStore.Shared.Query<PopupConnectRule>());

            var groups = Named<ComboBox>(view, "groupBox");
            var factors = Named<ComboBox>(view, "factorBox");
            groups.SelectedItem = groups.Items.Cast<Group>().Single(g => g.Name == "Sales");
            factors.SelectedItem = factors.Items.Cast<PopupConnectFactor>().Single(f => f.Name == "Visits");
            Click(view, "saveButton");
            var rule = ServerStore.Shared.Query<PopupConnectRule>().Single();
            // The stored rule refers to its group by Hash and to its factor by Id.
            Assert.Equal("grp-sales-0001", rule.GroupHash);
            Assert.Equal(1, rule.FactorId);
            // The list row shows the group name and the factor name.
            Assert.Equal(new[] { "Sales", "Visits" }, rules.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(i => i.Text));

            // With the row selected, the save edits that rule. The factor is added first so that
            // it becomes the rule's factor.
            rules.Items[0].Selected = true;
            groups.SelectedItem = groups.Items.Cast<Group>().Single(g => g.Name == "Support");
            Named<TextBox>(view, "factorNameBox").Text = "Returning";
            Named<Button>(view, "addFactorButton").PerformClick();
            Click(view, "saveButton");
            var factor = ServerStore.Shared.Query<PopupConnectFactor>(f => f.Name == "Returning").Single();
            rule = ServerStore.Shared.Get<PopupConnectRule>(rule.Id);
            Assert.Equal("grp-support-0002", rule.GroupHash);
            Assert.Equal(factor.Id, rule.FactorId);

            var filter = Named<TextBox>(view, "filterBox");
            // The filter compares text without regard to case. The rule now holds Support and
            // Returning, so "sales" matches nothing and "RETURN" matches it.
            filter.Text = "sales";
            Assert.Empty(rules.Items);
            filter.Text = "RETURN";
            rules.Items[0].Selected = true;
            Click(view, "deleteButton");
            // The delete empties both the store and the list.
            Assert.Empty(ServerStore.Shared.Query<PopupConnectRule>());
            Assert.Empty(rules.Items);
        }
    }
}
