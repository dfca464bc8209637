/*
 * Drives the user editor view through its named controls on tenant 1 and checks each outcome
 * against the security and configuration services resolved from the test kernel. Each test opens
 * the view first, since the Click and Select helpers act on the view field that Open sets. Dialogs
 * and messages are answered by registering a handler before the click that raises them, because a
 * click that opens a modal window does not return until that window closes.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Xunit;
using Zennonix.Empathy.Admin;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.SecurityClient;

namespace Enterprise.Tests.Admin
{
    // The user editor (View.UserEditor) on the stand-in's tenant 1, driven through its controls.
    public class UserEditorTests : AdminTestBase
    {
        /// <summary>
        /// Set by each test through Open and read by Click and Select, so those helpers need an
        /// open view.
        /// </summary>
        private UserEditorView view;

        /// <summary>
        /// Resolved from the kernel on every access.
        /// </summary>
        private ISecurityService Security { get { return kernel.Get<ISecurityService>(); } }

        private User Stored(string name)
        {
            // Filters tenant 1 by name and then keeps only the exact match, so other users the
            // filter returns are ignored; null means no such user, which the delete checks rely
            // on.
            return Security.GetUsers(1, name, UserSortBy.Name, false, 0, 0, null).SingleOrDefault(u => u.Name == name);
        }

        private void Click(string name)
        {
            Named<Button>(view, name).PerformClick();
        }

        private void Select(string userName)
        {
            var list = Named<ListView>(view, "userList");
            // Single throws when no row, or more than one row, carries the name, which fails the
            // test early.
            list.Items.Cast<ListViewItem>().Single(i => i.Text == userName).Selected = true;
            // The condition never holds, so this waits the full short period and lets the editor
            // handle the selection before its fields are edited.
            Pump(() => false, 20);
        }

        [Fact]
        public void UserIsCreatedEditedMailedAndDeleted()
        {
            view = Open<UserEditorView>("View.UserEditor");
            Click("newButton");
            Named<TextBox>(view, "nameBox").Text = "jdoe";
            Named<TextBox>(view, "firstNameBox").Text = "John";
            Named<TextBox>(view, "emailBox").Text = "jdoe@localhost";
            Click("generateButton");
            // The generated password is read from the box so it can be compared with the stored
            // one.
            var password = Named<TextBox>(view, "passwordBox").Text;
            Check(Named<CheckedListBox>(view, "rolesList"), "Administrator");
            Check(Named<CheckedListBox>(view, "groupsList"), "Support");
            Click("saveButton");
            // Two users: the one just saved plus the admin account the tenant already has.
            Assert.Contains(All(view), c => c.Text == "Page 1 of 1, 2 users");

            var user = Stored("jdoe");
            Assert.Equal("John", user.FirstName);
            Assert.Equal(password, user.Password);
            // Checking Administrator gives role id 1 in the stored rights.
            Assert.Equal(new[] { 1 }, Security.GetUserRights(user.Id).Roles);
            Assert.Equal(new[] { "Support" }, kernel.Get<IConfigurationService>().GetGroups(new GroupQuery { UserIdEquals = user.Id }).Select(g => g.Name));

            Select("jdoe");
            Named<TextBox>(view, "firstNameBox").Text = "Jane";
            Click("saveButton");
            Assert.Equal("Jane", Stored("jdoe").FirstName);

            Click("resetMailButton");
            // The reset mail goes to the address entered above and shows as the last recorded
            // mail.
            Assert.Equal("jdoe@localhost", EmailService.Mails.Last().ToAddress);
            Assert.Contains(All(view), c => c.Text == "Mail recorded");

            // Registered before the click so the delete confirmation is answered Yes when it
            // appears.
            OnNextDialog(dialog => dialog.DialogResult = DialogResult.Yes);
            Click("deleteButton");
            Assert.Null(Stored("jdoe"));
            Assert.Contains(All(view), c => c.Text == "Page 1 of 1, 1 users");

            // A new user counts as soon as it is listed, and no longer once it leaves the list unsaved.
            Click("newButton");
            Assert.Contains(All(view), c => c.Text == "Page 1 of 1, 2 users");
            OnNextDialog(dialog => dialog.DialogResult = DialogResult.Yes);
            Click("deleteButton");
            Assert.Contains(All(view), c => c.Text == "Page 1 of 1, 1 users");
        }

        [Fact]
        public void RefusedSaveShowsTheMessageOfThePresentersKey()
        {
            view = Open<UserEditorView>("View.UserEditor");
            Click("newButton");
            Named<TextBox>(view, "nameBox").Text = "admin";
            var texts = OnNextMessage();
            Click("saveButton");
            Assert.Contains("The login name admin is taken by another user.", texts());
            // Still exactly one admin, so the refused save stored nothing.
            Assert.Single(Security.GetUsers(0, "admin", UserSortBy.Name, false, 0, 0, null));
        }

        [Fact]
        public void UsersArePagedAndSortedByColumn()
        {
            view = Open<UserEditorView>("View.UserEditor");
            // Thirty users are saved straight through the service, beside the admin, so the list
            // must be searched again to show them.
            for (var i = 0; i < 30; i++)
                Security.SaveUserToTenant(new User { Name = "agent" + i.ToString("D2") }, 1);
            Click("findButton");
            var list = Named<ListView>(view, "userList");
            // 31 users at 25 per page gives two pages.
            Assert.Contains(All(view), c => c.Text == "Page 1 of 2, 31 users");
            Assert.Equal(25, list.Items.Count);

            Click("nextButton");
            Assert.Contains(All(view), c => c.Text == "Page 2 of 2, 31 users");
            // Sorted by name, admin comes before agent00, so page 1 holds admin and agent00 to
            // agent23 and page 2 the remaining six.
            Assert.Equal(new[] { "agent24", "agent25", "agent26", "agent27", "agent28", "agent29" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));

            // The name column is sorted already: a click turns the order round, from page 1.
            Named<TextBox>(view, "filterBox").Text = "agent";
            Click("findButton");
            // OnColumnClick is protected, so it is invoked through reflection to raise the click
            // on column 0 as the mouse would.
            typeof(ListView).GetMethod("OnColumnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(list, new object[] { new ColumnClickEventArgs(0) });
            Assert.Equal("agent29", list.Items[0].Text);
            // The filter leaves the 30 agents: 25 on page 1 and five on page 2.
            Assert.Contains(All(view), c => c.Text == "Page 1 of 2, 30 users");
        }

        [Fact]
        public void CsvFileImportsUsers()
        {
            view = Open<UserEditorView>("View.UserEditor");
            var file = Path.GetTempFileName();
            // Semicolon-separated with a header row and no password column.
            File.WriteAllText(file, "Name;FirstName;EmailAddress\r\nimp1;Ann;ann@localhost\r\nimp2;Bob;bob@localhost\r\n");
            OnNextFileDialog(file);
            Click("importButton");
            // The import has read the file by the time the click returns, so the file can be
            // removed here.
            File.Delete(file);

            Assert.Equal("Ann", Stored("imp1").FirstName);
            // Imported users get a password even though the file has none.
            Assert.False(string.IsNullOrEmpty(Stored("imp2").Password));
            Assert.Contains(Named<ListView>(view, "userList").Items.Cast<ListViewItem>(), i => i.Text == "imp2");
        }
    }
}
