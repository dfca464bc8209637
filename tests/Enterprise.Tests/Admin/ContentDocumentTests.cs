using System.Linq;
using System.Windows.Forms;
using Xunit;
using Zennonix.Empathy.Admin;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Enterprise.Tests.Admin
{
    // The content documents (agendas, text blocks, invitations, messengers, chat transcript, screen
    // recording, surveys), driven through their controls; the results are read from the stand-in.
    public class ContentDocumentTests : AdminTestBase
    {
        IConfigurationService Configuration { get { return kernel.Get<IConfigurationService>(); } }

        static void Click(Control view, string name)
        {
            All(view).OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).Single(i => i.Name == name).PerformClick();
            Pump(() => false, 50);
        }

        static void Check(CheckedListBox list, string text, bool check = true)
        {
            var index = Enumerable.Range(0, list.Items.Count).Single(i => list.GetItemText(list.Items[i]) == text);
            list.SetItemChecked(index, check);
            Pump(() => false, 50);
        }

        [Fact]
        public void AgendaIsCreatedLinkedToGroupsChangedAndDeleted()
        {
            var view = Open<AgendaEditorView>("View.AgendaEditor");
            var list = Named<ListBox>(view, "agendaList");
            Assert.Equal(new[] { "Consultation" }, list.Items.Cast<Agenda>().Select(a => a.Name));

            Click(view, "newButton");
            Assert.Equal("New item", Named<TextBox>(view, "itemsBox").Text);
            Named<TextBox>(view, "nameBox").Text = "Intake";
            Click(view, "addItemButton");
            Check(Named<CheckedListBox>(view, "groupList"), "Support");
            Click(view, "saveButton");
            var saved = Configuration.GetAgendas(1).Single(a => a.Name == "Intake");
            Assert.Equal(new[] { "New item", "New item" }, saved.Items);
            Assert.Equal(new[] { 2 }, Configuration.GetAgendaGroupIds(saved.Id));

            Named<TextBox>(view, "titleBox").Text = "Intake call";
            Check(Named<CheckedListBox>(view, "groupList"), "Support", false);
            Check(Named<CheckedListBox>(view, "groupList"), "Sales");
            Click(view, "saveButton");
            Assert.Equal("Intake call", Configuration.GetAgendas(1).Single(a => a.Id == saved.Id).Title);
            Assert.Equal(new[] { 1 }, Configuration.GetAgendaGroupIds(saved.Id));

            Click(view, "deleteButton");
            Assert.DoesNotContain(Configuration.GetAgendas(1), a => a.Id == saved.Id);
            Assert.Empty(Configuration.GetAgendaGroupIds(saved.Id));
            Assert.Equal(new[] { "Consultation" }, list.Items.Cast<Agenda>().Select(a => a.Name));
        }

        [Fact]
        public void TextBlockCategoryIsCreatedWithGroupsAndCannotBeMovedBelowItself()
        {
            var view = Open<TextBlockView>("View.TextBlock");
            var tree = Named<TreeView>(view, "categoryTree");
            tree.SelectedNode = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "Greetings");
            Assert.Equal("Hello", Named<ListView>(view, "itemList").Items[0].Text);

            Click(view, "newChildButton");
            Named<TextBox>(view, "nameBox").Text = "Farewells";
            Check(Named<CheckedListBox>(view, "groupList"), "Sales");
            Click(view, "saveButton");
            var child = Configuration.GetTextBlockCategories(1).Single(c => c.Name == "Farewells");
            Assert.Equal(1, child.ParentId);
            Assert.Equal(new[] { 1 }, Configuration.GetTextBlockCategoryGroupsByCategoryId(child.Id).Select(g => g.GroupId));
            Assert.Equal("Farewells", tree.Nodes[0].Nodes[0].Text);

            // Greetings cannot go below its own subcategory.
            tree.SelectedNode = tree.Nodes[0];
            var parentBox = Named<ComboBox>(view, "parentBox");
            parentBox.SelectedItem = parentBox.Items.Cast<TextBlockCategory>().Single(c => c.Name == "Farewells");
            string texts = null;
            OnNextDialog(dialog => { texts = string.Join("|", All(dialog).Select(c => c.Text)); dialog.Close(); });
            Click(view, "saveButton");
            Assert.Contains("cannot be moved below itself", texts);
            Assert.Equal(0, Configuration.GetTextBlockCategories(1).Single(c => c.Id == 1).ParentId);

            // Deleting it takes its subcategory and text blocks along.
            Click(view, "deleteButton");
            Assert.Empty(Configuration.GetTextBlockCategories(1));
            Assert.Empty(Configuration.GetTextBlockItemsByCategoryId(1));
            Assert.Empty(tree.Nodes);
        }
    }
}
