/*
 * Tests of the role editor drive it through its buttons and target controls. They check stored
 * roles and rights through the kernel's ISecurityService. The view field is set by each test
 * before the Click and AddTarget helpers use it. The last test starts as a user who is no super
 * user, and checks which targets the editor offers.
 */
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Ninject.Core;
using Xunit;
using Zennonix.Empathy.Admin;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.SecurityClient;

namespace Enterprise.Tests.Admin
{
    // The role editor (View.RoleEditor) on the stand-in's tenant 1, driven through its controls.
    public class RoleEditorTests : AdminTestBase
    {
        private RoleEditorView view;

        private ISecurityService Security { get { return kernel.Get<ISecurityService>(); } }

        /// <summary>
        /// NameContains may match several roles, so the exact name is picked. The result is null if
        /// no such role is stored.
        /// </summary>
        private Role Stored(string name)
        {
            return Security.GetRoles(new RoleQuery { NameContains = name }).SingleOrDefault(r => r.Name == name);
        }

        private void Click(string name)
        {
            Named<Button>(view, name).PerformClick();
        }

        /// <summary>
        /// The combo holds SystemTargetItem wrappers, so the one wrapping the target is selected
        /// before the add button is clicked.
        /// </summary>
        private void AddTarget(SystemTarget target)
        {
            var box = Named<ComboBox>(view, "targetBox");
            box.SelectedItem = box.Items.Cast<SystemTargetItem>().Single(i => i.Target == target);
            Click("addTargetButton");
        }

        [Fact]
        public void RoleIsCreatedItsTargetsAddedAndRemovedAndDeleted()
        {
            view = Open<RoleEditorView>("View.RoleEditor");
            Click("newButton");
            Named<TextBox>(view, "nameBox").Text = "Clerks";
            AddTarget(SystemTarget.Users);
            AddTarget(SystemTarget.ViewInvitation);
            Click("saveButton");
            var role = Stored("Clerks");
            Assert.Equal(1, role.TenantId);
            // The rights are sorted before the comparison, since their stored order is not fixed.
            Assert.Equal(new[] { SystemTarget.Users, SystemTarget.ViewInvitation }, Security.GetRoleRights(role.Id).Targets.OrderBy(t => t).ToArray());

            var targets = Named<ListBox>(view, "targetList");
            // The target list holds plain SystemTarget values.
            targets.SelectedItem = SystemTarget.ViewInvitation;
            Click("removeTargetButton");
            // A removed target is only stored after another save.
            Click("saveButton");
            Assert.Equal(new[] { SystemTarget.Users }, Security.GetRoleRights(role.Id).Targets);

            // The delete asks for confirmation, which is answered with Yes.
            OnNextDialog(dialog => dialog.DialogResult = DialogResult.Yes);
            Click("deleteButton");
            Assert.Null(Stored("Clerks"));
        }

        [Fact]
        public void RefusedSaveShowsTheMessageOfThePresentersKey()
        {
            view = Open<RoleEditorView>("View.RoleEditor");
            Click("newButton");
            // Administrator is a role name that tenant 1 already has.
            Named<TextBox>(view, "nameBox").Text = "Administrator";
            var texts = OnNextMessage();
            Click("saveButton");
            Assert.Contains("The tenant already has a role named Administrator.", texts());
            // The refused save leaves exactly one Administrator role.
            Assert.Single(Security.GetRoles(new RoleQuery { NameContains = "Administrator" }));
        }

        [Fact]
        public void AUserWhoIsNoSuperUserGrantsOnlyTheTargetsTheyHold()
        {
            StartWithRole("keeper", "Keepers", SystemTarget.Administrator, SystemTarget.SRSRoles_Workspace);
            Presenter.Broadcast("Connection.Established");
            Presenter.Broadcast("View.RoleEditor");
            view = form.DockPanel.Contents.OfType<RoleEditorView>().Single();

            Click("newButton");
            // The targets offered are exactly the two this user's role holds, in this order.
            Assert.Equal(new[] { SystemTarget.Administrator, SystemTarget.SRSRoles_Workspace },
                Named<ComboBox>(view, "targetBox").Items.Cast<SystemTargetItem>().Select(i => i.Target).ToArray());
        }
    }
}
