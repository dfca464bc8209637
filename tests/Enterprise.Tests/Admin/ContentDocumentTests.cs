/*
 * Drives the admin content editors the way a user would: it sets control text, ticks and selects
 * items and clicks toolstrip buttons, then checks both the on-screen lists and what the
 * configuration service returns for tenant 1. Each test opens a view by name through the base
 * class's Open and finds controls with Named and All. After each click it lets queued UI work run
 * through Pump. Expected names, group ids and the agent id "usr-admin-0001" are data already
 * present before any test acts. Several tests therefore assert exact list contents, and some rely
 * on a first item sitting at index 0.
 */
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
        /// <summary>
        /// Resolved from the kernel on every access rather than cached, so each assertion reads
        /// through whatever the kernel currently binds.
        /// </summary>
        IConfigurationService Configuration { get { return kernel.Get<IConfigurationService>(); } }

        static void Click(Control view, string name)
        {
            // Searches every ToolStrip in the view by item Name; Single throws when the name is
            // missing or duplicated, so a renamed button fails here instead of the click silently
            // doing nothing.
            All(view).OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).Single(i => i.Name == name).PerformClick();
            // The condition is never true, so the pump runs for its full limit of 50, giving
            // handlers posted by the click time to finish before the test reads results.
            Pump(() => false, 50);
        }

        [Fact]
        public void AgendaIsCreatedLinkedToGroupsChangedAndDeleted()
        {
            var view = Open<AgendaEditorView>("View.AgendaEditor");
            var list = Named<ListBox>(view, "agendaList");
            // Only one agenda exists before the test, so later list checks can compare against
            // exactly this array.
            Assert.Equal(new[] { "Consultation" }, list.Items.Cast<Agenda>().Select(a => a.Name));

            Click(view, "newButton");
            // A new agenda starts with one default item, which the items box shows.
            Assert.Equal("New item", Named<TextBox>(view, "itemsBox").Text);
            Named<TextBox>(view, "nameBox").Text = "Intake";
            // Adding an item appends another default entry, so the saved agenda has two identical
            // items; duplicates are kept, as the next assertion shows.
            Click(view, "addItemButton");
            Check(Named<CheckedListBox>(view, "groupList"), "Support");
            Click(view, "saveButton");
            var saved = Configuration.GetAgendas(1).Single(a => a.Name == "Intake");
            Assert.Equal(new[] { "New item", "New item" }, saved.Items);
            // Ticking "Support" stores group id 2, so the ticked display names map to group ids.
            Assert.Equal(new[] { 2 }, Configuration.GetAgendaGroupIds(saved.Id));

            Named<TextBox>(view, "titleBox").Text = "Intake call";
            // Unticking Support and ticking Sales, then saving, leaves only id 1: the save
            // replaces the agenda's group links rather than adding to them.
            Check(Named<CheckedListBox>(view, "groupList"), "Support", false);
            Check(Named<CheckedListBox>(view, "groupList"), "Sales");
            Click(view, "saveButton");
            Assert.Equal("Intake call", Configuration.GetAgendas(1).Single(a => a.Id == saved.Id).Title);
            Assert.Equal(new[] { 1 }, Configuration.GetAgendaGroupIds(saved.Id));

            Click(view, "deleteButton");
            // Deleting removes the agenda and its group links, and the list falls back to the
            // single earlier agenda.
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
            // Selecting a category node fills the item list with that category's text blocks.
            Assert.Equal("Hello", Named<ListView>(view, "itemList").Items[0].Text);

            // The child is created under the selected node, so ParentId 1 below means Greetings
            // has id 1.
            Click(view, "newChildButton");
            Named<TextBox>(view, "nameBox").Text = "Farewells";
            Check(Named<CheckedListBox>(view, "groupList"), "Sales");
            Click(view, "saveButton");
            var child = Configuration.GetTextBlockCategories(1).Single(c => c.Name == "Farewells");
            Assert.Equal(1, child.ParentId);
            Assert.Equal(new[] { 1 }, Configuration.GetTextBlockCategoryGroupsByCategoryId(child.Id).Select(g => g.GroupId));
            // The new category appears as the first child node of the root it was created under.
            Assert.Equal("Farewells", tree.Nodes[0].Nodes[0].Text);

            // A filter typed halfway keeps the categories, so the subcategory still shows its parent.
            All(view).OfType<ToolStrip>().SelectMany(s => s.Items.OfType<ToolStripTextBox>()).Single(b => b.Name == "filterBox").Text = "(";
            // Selecting the root and then the child forces the parent box to reload for the child.
            tree.SelectedNode = tree.Nodes[0];
            tree.SelectedNode = tree.Nodes[0].Nodes[0];
            Assert.Equal("Greetings", ((TextBlockCategory)Named<ComboBox>(view, "parentBox").SelectedItem).Name);
            All(view).OfType<ToolStrip>().SelectMany(s => s.Items.OfType<ToolStripTextBox>()).Single(b => b.Name == "filterBox").Text = "";

            // Greetings cannot go below its own subcategory.
            tree.SelectedNode = tree.Nodes[0];
            var parentBox = Named<ComboBox>(view, "parentBox");
            // Farewells is a descendant of Greetings, so choosing it as parent would make a cycle.
            parentBox.SelectedItem = parentBox.Items.Cast<TextBlockCategory>().Single(c => c.Name == "Farewells");
            // Returns a function that yields the text of the message shown during the following
            // save.
            var texts = OnNextMessage();
            Click(view, "saveButton");
            Assert.Contains("cannot be moved below itself", texts());
            // ParentId is unchanged at 0, the value a top-level category carries.
            Assert.Equal(0, Configuration.GetTextBlockCategories(1).Single(c => c.Id == 1).ParentId);

            // Deleting it takes its subcategory and text blocks along.
            Click(view, "deleteButton");
            Assert.Empty(Configuration.GetTextBlockCategories(1));
            Assert.Empty(Configuration.GetTextBlockItemsByCategoryId(1));
            Assert.Empty(tree.Nodes);
        }

        [Fact]
        public void InvitationIsRefusedWhenOverlappingThenSavedMailedAndDeleted()
        {
            var view = Open<InvitationEditorView>("View.Invitation");
            var list = Named<ListView>(view, "invitationList");
            // Subitem 2 holds the description and subitem 3 the assigned agent's display name.
            Assert.Equal("Product demo", list.Items[0].SubItems[2].Text);
            Assert.Equal("Administrator, System", list.Items[0].SubItems[3].Text);

            // The new invitation goes to the signed-in agent, as the seeded one: 9:30 overlaps it.
            Click(view, "newButton");
            Named<TextBox>(view, "descriptionBox").Text = "Follow-up";
            Named<DateTimePicker>(view, "startPicker").Value = new System.DateTime(2026, 12, 20, 9, 30, 0);
            Named<DateTimePicker>(view, "endPicker").Value = new System.DateTime(2026, 12, 20, 10, 30, 0);
            // The first save must be refused, so the message is captured before clicking.
            var texts = OnNextMessage();
            Click(view, "saveButton");
            Assert.Contains("overlaps another invitation", texts());
            // Only the earlier invitation exists, so the refused one was not stored.
            Assert.Single(Configuration.GetInvitations(1));

            // Moving the new invitation to the later slot makes the save accepted.
            Named<DateTimePicker>(view, "startPicker").Value = new System.DateTime(2026, 12, 20, 10, 0, 0);
            Named<DateTimePicker>(view, "endPicker").Value = new System.DateTime(2026, 12, 20, 11, 0, 0);
            Named<TextBox>(view, "emailBox").Text = "guest@localhost";
            Click(view, "saveButton");
            var saved = Configuration.GetInvitations(1).Single(i => i.Description == "Follow-up");
            // The picker value is local time, and the stored start is compared in UTC.
            Assert.Equal(new System.DateTime(2026, 12, 20, 10, 0, 0).ToUniversalTime(), saved.TimeStart);
            // Target holds the signed-in agent's id rather than a display name.
            Assert.Equal("usr-admin-0001", saved.Target);
            // The new invitation is listed first, above the one that existed before.
            Assert.Equal(new[] { "Follow-up", "Product demo" }, list.Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text));

            // Sent and recorded; the tenant keeps no address after sending (LinkConnectDeleteMail unset).
            Click(view, "sendButton");
            // EmailService.Mails records each sent mail with its invitation id and recipient.
            Assert.Contains(EmailService.Mails, m => m.InvitationId == saved.Id && m.ToAddress == "guest@localhost");
            Assert.Contains("Recorded", Named<Label>(view, "statusLabel").Text);
            // After sending, the stored Email is an empty string.
            Assert.Equal("", Configuration.GetInvitations(1).Single(i => i.Id == saved.Id).Email);

            Click(view, "deleteButton");
            Assert.DoesNotContain(Configuration.GetInvitations(1), i => i.Id == saved.Id);
            // Deleting leaves only the earlier invitation in the list.
            Assert.Equal(1, list.Items.Count);
        }

        [Fact]
        public void WhatsAppNumberAndFacebookPageAreFilteredCreatedAndDeleted()
        {
            var view = Open<WhatsAppConfigurationView>("View.WhatsAppConfiguration");
            var numbers = Named<ListBox>(view, "whatsAppList");
            // Selecting a number loads its assigned group's name into the group box.
            numbers.SelectedIndex = 0;
            Assert.Equal("Sales", Named<ComboBox>(view, "whatsAppGroupBox").Text);

            Click(view, "whatsAppNewButton");
            Named<TextBox>(view, "whatsAppNameBox").Text = "+49 89 7654321";
            var groups = Named<ComboBox>(view, "whatsAppGroupBox");
            // FindStringExact returns -1 for an unknown name, which would clear the selection
            // instead of picking a group.
            groups.SelectedIndex = groups.FindStringExact("Support");
            Named<TextBox>(view, "whatsAppTypeBox").Text = "Business";
            Click(view, "whatsAppSaveButton");
            var saved = Configuration.GetWhatsAppNumbers(1).Single(n => n.Name == "+49 89 7654321");
            // The group is chosen by display name but stored by its key.
            Assert.Equal("grp-support-0002", saved.AssignedGroup);
            // The type is saved as a tenant parameter, not on the number itself.
            Assert.Equal("Business", Configuration.GetTenantParameters(1).Single(p => p.Name == "WhatsAppType").Value);
            // The filter is a regular expression; ^ anchors it at the start, so only the new
            // number is listed.
            All(view).OfType<ToolStrip>().SelectMany(s => s.Items.OfType<ToolStripTextBox>()).Single(b => b.Name == "whatsAppFilterBox").Text = "^\\+49 89";
            Assert.Equal(new[] { "+49 89 7654321" }, numbers.Items.Cast<WhatsAppNumber>().Select(n => n.Name));
            // Deletes the number selected in the filtered list, leaving the one that existed
            // before.
            Click(view, "whatsAppDeleteButton");
            Assert.Single(Configuration.GetWhatsAppNumbers(1));

            var pages = Named<ListBox>(view, "facebookList");
            pages.SelectedIndex = 0;
            Named<TextBox>(view, "facebookNameBox").Text = "Empathy Sales";
            var pageGroups = Named<ComboBox>(view, "facebookGroupBox");
            // Choosing "(none)" stores an empty string as AssignedGroup.
            pageGroups.SelectedIndex = pageGroups.FindStringExact("(none)");
            Click(view, "facebookSaveButton");
            // Single holds because exactly one page exists before the test.
            var page = Configuration.GetFacebookPages(1).Single();
            Assert.Equal("Empathy Sales", page.Name);
            Assert.Equal("", page.AssignedGroup);
            Click(view, "facebookDeleteButton");
            Assert.Empty(Configuration.GetFacebookPages(1));
            // Deleting the only page also empties the on-screen list.
            Assert.Empty(pages.Items);
        }

        [Fact]
        public void ScreenRecordingShowsStoredDefaultsAndSavesChangedParameters()
        {
            var view = Open<ScreenRecordingView>("View.ScreenRecording");
            var enabled = Named<ComboBox>(view, "LocalRecordingEnabled");
            // The stored values load after the view opens, so the test waits up to 15000 for the
            // combo box to show them.
            Assert.True(Pump(() => enabled.Text == "Off", 15000));
            Assert.Equal("5", Named<TextBox>(view, "LocalRecordingFrameRate").Text);
            // Reads one stored tenant parameter by name; Single throws if it is missing or
            // duplicated.
            System.Func<string, string> stored = name => Configuration.GetTenantParameters(1).Single(p => p.Name == name).Value;
            // This parameter is never edited in the view, yet it is already stored.
            Assert.Equal("!TIMESTAMP!_!CUSTOMERID!", stored("LocalRecordingFilename"));

            enabled.Text = "On";
            Named<TextBox>(view, "LocalRecordingPath").Text = "/srv/recordings";
            Click(view, "saveButton");
            Assert.Equal("On", stored("LocalRecordingEnabled"));
            Assert.Equal("/srv/recordings", stored("LocalRecordingPath"));
            // The frame rate was not touched but is still stored with its value after the save.
            Assert.Equal("5", stored("LocalRecordingFrameRate"));
        }

        [Fact]
        public void SurveysOfAPeriodAreFilteredAndTheirFieldsShown()
        {
            var view = Open<SurveyEditorView>("View.Survey");
            var pre = Named<ListView>(view, "presurveyList");
            var post = Named<ListView>(view, "postsurveyList");
            var fields = Named<ListView>(view, "fieldList");
            // Each row becomes the item text and its second column joined by a space.
            System.Func<ListView, string[]> rows = list => list.Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[1].Text).ToArray();
            // No surveys are listed until Show is clicked.
            Assert.Empty(rows(pre));

            // Equal start and end days select that single day.
            Named<DateTimePicker>(view, "startPicker").Value = new System.DateTime(2026, 12, 1);
            Named<DateTimePicker>(view, "endPicker").Value = new System.DateTime(2026, 12, 1);
            Click(view, "showButton");
            Assert.Equal(new[] { "sess-1001 pre-1001" }, rows(pre));
            Assert.Equal(new[] { "sess-1001 post-1001" }, rows(post));
            pre.Items[0].Selected = true;
            // Selecting a presurvey row fills the field list with its name and value pairs.
            Assert.Equal(new[] { "Name Ada Lovelace", "Topic Invoice" }, rows(fields));
            post.Items[0].Selected = true;
            Assert.Equal(new[] { "Rating 5", "Comment Quick and friendly" }, rows(fields));

            Named<DateTimePicker>(view, "endPicker").Value = new System.DateTime(2026, 12, 2);
            // The view has a single toolstrip text box, the filter; "1002$" matches entries ending
            // in 1002.
            All(view).OfType<ToolStrip>().SelectMany(s => s.Items.OfType<ToolStripTextBox>()).Single().Text = "1002$";
            Click(view, "showButton");
            Assert.Equal(new[] { "sess-1002 pre-1002" }, rows(pre));
            // The widened range plus filter leaves one presurvey and no postsurvey.
            Assert.Empty(rows(post));
        }

        // A one-page PDF with a text form field of the given name.
        static string WritePdfForm(string fieldName)
        {
            // Four objects: the catalog with an AcroForm listing field 4, the page tree, one page,
            // and the text widget that is the field.
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R /AcroForm << /Fields [4 0 R] >> >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 200] /Annots [4 0 R] >>",
                "<< /Type /Annot /Subtype /Widget /FT /Tx /T (" + fieldName + ") /Rect [10 10 150 30] /P 3 0 R >>",
            };
            var pdf = new System.Text.StringBuilder("%PDF-1.4\n");
            var offsets = new System.Collections.Generic.List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                // Each object's starting offset is recorded before it is written, because the xref
                // table must point at it.
                offsets.Add(pdf.Length);
                // Objects are numbered from 1, matching the 2 0 R, 3 0 R and 4 0 R references in
                // the array.
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            var xref = pdf.Length;
            // "0 5" covers object 0, the free head of the list with generation 65535, plus the
            // four objects.
            pdf.Append("xref\n0 5\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            // startxref gives the byte offset of the xref keyword; StringBuilder length equals
            // byte offset only while the text stays ASCII.
            pdf.Append("trailer\n<< /Size 5 /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            // A new GUID in the name keeps concurrent or repeated runs from sharing a file.
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "transcript-" + System.Guid.NewGuid().ToString("N") + ".pdf");
            // WriteAllText writes UTF-8 without a BOM, so the ASCII offsets computed above stay
            // valid.
            System.IO.File.WriteAllText(path, pdf.ToString());
            return path;
        }

        [Fact]
        public void ChatTranscriptConfigurationIsSavedWithAnUploadedTemplateAndReadBack()
        {
            var view = Open<ChatTranscriptConfigurationView>("View.ChatTranscript");
            Assert.Equal("(none uploaded)", Named<Label>(view, "templateLabel").Text);
            Named<CheckBox>(view, "textEnabledBox").Checked = true;
            // Any edit marks the view dirty until it is saved.
            Assert.Equal("Unsaved changes", Named<Label>(view, "dirtyLabel").Text);

            // The template comes through the open dialog.
            var template = WritePdfForm("CustomerName");
            // Queues the path that the next open-file dialog returns instead of showing a dialog.
            OnNextFileDialog(template);
            Click(view, "uploadButton");
            // The file is deleted right after upload, so the label and field list below come from
            // the uploaded copy, not the disk.
            System.IO.File.Delete(template);
            Assert.StartsWith(System.IO.Path.GetFileName(template), Named<Label>(view, "templateLabel").Text);
            // The field list holds the PDF's form field names.
            Assert.Equal(new object[] { "CustomerName" }, Named<ListBox>(view, "fieldList").Items.Cast<object>());

            // Adding a content entry makes the bookmark and text boxes edit that entry.
            Click(view, "addContentButton");
            Named<ComboBox>(view, "bookmarkBox").Text = "CustomerName";
            Named<TextBox>(view, "textContentBox").Text = "Transcript follows";
            Click(view, "saveButton");
            Assert.Equal("Saved", Named<Label>(view, "dirtyLabel").Text);
            // The checkbox is stored as the string "True".
            Assert.Equal("True", Configuration.GetTenantParameters(1).Single(p => p.Name == "ChatTranscriptEnabled").Value);
            Assert.Contains("Transcript follows", Configuration.GetChatTranscriptConfiguration(1, null).ContentXml);

            // Read back from the stand-in.
            Named<CheckBox>(view, "textEnabledBox").Checked = false;
            Click(view, "addContentButton");
            Click(view, "loadButton");
            // Loading restores the stored state: the checkbox is ticked again and the extra entry
            // is gone.
            Assert.True(Named<CheckBox>(view, "textEnabledBox").Checked);
            var contents = Named<ListBox>(view, "contentList");
            Assert.Equal(1, contents.Items.Count);
            contents.SelectedIndex = 0;
            Assert.Equal("CustomerName", Named<ComboBox>(view, "bookmarkBox").Text);
            Assert.Equal("Transcript follows", Named<TextBox>(view, "textContentBox").Text);
            Assert.Equal(new object[] { "CustomerName" }, Named<ListBox>(view, "fieldList").Items.Cast<object>());

            // A second template replaces the first under its own name.
            var second = WritePdfForm("ClaimNumber");
            OnNextFileDialog(second);
            Click(view, "uploadButton");
            System.IO.File.Delete(second);
            Assert.StartsWith(System.IO.Path.GetFileName(second), Named<Label>(view, "templateLabel").Text);
            // The field list now shows only the new template's field.
            Assert.Equal(new object[] { "ClaimNumber" }, Named<ListBox>(view, "fieldList").Items.Cast<object>());
        }
    }
}
