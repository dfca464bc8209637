/*
 * Checks that the application kernel links repositories, presenters, broker commands, licence
 * checks and the log presenter. The four kernel-based tests each build their own kernel with
 * AppKernel.Create and work only through interfaces resolved from it. Tenant selection is seen
 * through a view double on the start page. Saved roles, groups and group mappings are seen through
 * a repository event, a broker subscriber and polling with AppKernel.WaitFor. Command visibility
 * is read by broadcasting an "Available" message. The licence type is reached by reflection, so
 * exceptions from it arrive wrapped in TargetInvocationException.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Ninject.Framework.WinForms;
using SoldeNex.Net.Core.Log;
using Xunit;
using Zennonix.Empathy.Admin.ApplicationLogic;
using Zennonix.Empathy.Admin.ApplicationLogic.Commands;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.SecurityClient;

namespace Enterprise.Tests.ApplicationLogic
{
    public class RepositoryTests
    {
        /// <summary>
        /// Keeps the last tenant passed to ShowTenant so the test can read what the presenter
        /// showed; RefreshTiles does nothing and the double itself never raises Shown.
        /// </summary>
        private class StartPageViewDouble : IStartPageView
        {
            public ITenant Tenant;
            public event EventHandler Shown;
            public void ShowTenant(ITenant tenant, bool isSuperUser) { Tenant = tenant; }
            public void RefreshTiles() { }
        }

        [Fact]
        public void SelectingATenantReachesTheTenantChangedSubscribers()
        {
            var kernel = AppKernel.Create();
            var tenants = kernel.Get<ITenantRepository>();
            var startPage = kernel.Get<StartPagePresenter>();
            var view = new StartPageViewDouble();
            ((IPresenter)startPage).SetView(view);
            // Setting the view already made the presenter show the current tenant, and at start
            // that tenant is named "Default".
            Assert.Equal("Default", view.Tenant.Name);

            var second = tenants.Create();
            second.Name = "Second";
            tenants.Save(second);
            // Find returns the saved tenant by name, and Single() fails the test if the save gave
            // no match or more than one.
            tenants.SelectTenant(tenants.Find("Second").Single(), false);

            // The view was not called directly after the switch, so the new tenant had to reach
            // the start page through a notification.
            Assert.Equal("Second", view.Tenant.Name);
            // A group created after the switch takes the newly selected tenant's id, so the group
            // repository reads the same selection.
            Assert.Equal(tenants.SelectedTenantId, kernel.Get<IGroupRepository>().Create().TenantId);
        }

        [Fact]
        public void ChangesSavedThroughTheServicesReachTheRepositories()
        {
            var kernel = AppKernel.Create();
            var dispatcher = kernel.Get<NotificationDispatcher>();
            // The dispatcher is activated before any change is made, and the finally deactivates
            // it even when an assertion fails.
            dispatcher.Activate();
            try
            {
                ChangesReachTheRepositories(kernel);
            }
            finally
            {
                dispatcher.Deactivate();
            }
        }

        /// <summary>
        /// Runs three checks in turn on one kernel: a role event awaited by polling, a group
        /// broadcast counted right after Save, and a group mapping made through the configuration
        /// service and awaited by polling.
        /// </summary>
        private static void ChangesReachTheRepositories(IKernel kernel)
        {
            var roles = kernel.Get<IRoleRepository>();
            NotificationEventArgs changed = null;
            // The handler keeps the last event args, and the null check below waits for them to be
            // set.
            roles.RolesChanged += (s, e) => changed = e;

            var role = roles.Create(1);
            role.Name = "Agents";
            roles.Save(role);
            // Wrapping WaitFor in Assert.True turns a notification that never arrives into a
            // failure.
            Assert.True(AppKernel.WaitFor(() => changed != null));
            Assert.Equal(role.Id, changed.Id);

            // The listener is resolved from the kernel so that its Subscribe method is bound to
            // "Group.Changed"; Count is asserted right after Save without waiting.
            var listener = kernel.Get<GroupChangedListener>();
            var groups = kernel.Get<IGroupRepository>();
            var group = groups.Create();
            group.Name = "Night shift";
            groups.Save(group);
            Assert.Equal(1, listener.Count);
            // The group was created without naming a tenant and is found under tenant 1, the
            // tenant selected when the kernel starts.
            Assert.Contains(groups.FindByTenantId(1), g => g.Name == "Night shift" && g.Id == group.Id);

            var userGroups = kernel.Get<IUserGroupRepository>();
            // User 1 is checked to be absent from group 2 first, so the poll below can only
            // succeed because of the mapping.
            Assert.DoesNotContain(1, userGroups.GetUsersOfGroup(2));
            kernel.Get<IConfigurationService>().AddGroupMapping(1, 2);
            Assert.True(AppKernel.WaitFor(() => userGroups.GetUsersOfGroup(2).Contains(1)));
        }

        [Fact]
        public void TheUsersTargetsDecideWhetherACommandIsVisible()
        {
            var admin = AppKernel.Create();
            Assert.True(Available(admin, "View.UserEditor"));
            Assert.True(Available(admin, "View.TenantEditor"));

            // The stand-in signs in one user per process: the second kernel works as "agent".
            var user = new User { Name = "agent", Password = "agent", UserType = UserType.Agent };
            // The user is saved to tenant 1 through the admin kernel before the second kernel
            // signs in with that name.
            admin.Get<ISecurityService>().SaveUserToTenant(user, 1);
            var agent = AppKernel.Create("agent", false);
            Assert.False(Available(agent, "View.UserEditor"));
            Assert.False(Available(agent, "View.TenantEditor"));
            Assert.Contains(SystemTarget.Users, admin.Get<ICurrentAccess>().Targets);
            // The agent kernel's current user id is the id that the save wrote back into the user
            // object.
            Assert.Equal(user.Id, agent.Get<ICurrentAccess>().UserId);
        }

        /// <summary>
        /// Resolving both commands first creates them so they can answer the broker. The fresh args
        /// object goes out on the channel name plus ".Available", e.g. "View.UserEditor.Available",
        /// and the command that answers sets Visible. If nothing answers, the args keep the value
        /// they were created with.
        /// </summary>
        private static bool Available(IKernel kernel, string channel)
        {
            kernel.Get<ViewUserEditorCommand>();
            kernel.Get<ViewTenantEditorCommand>();
            var e = new CommandAvailableEventArgs();
            kernel.Get<IMessageBroker>().Broadcast(channel + ".Available", null, e);
            return e.Visible;
        }

        [Fact]
        public void FeatureLicencesAreRefusedWhenExpiredOrTamperedAndReadAbsentWithoutAKey()
        {
            var kernel = AppKernel.Create();
            var tenants = kernel.Get<ITenantRepository>();
            var tenant = tenants.Get(1);
            // The licence class is looked up by its full name in the assembly that holds
            // TenantRepository. It is built with flags that allow non-public constructors, from a
            // signature string, the feature name and the tenant.
            var type = typeof(TenantRepository).Assembly.GetType("Zennonix.Empathy.Admin.ApplicationLogic.Security.FeatureLicenseObject");
            Func<string, object> build = signature => Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { signature, "WaitingTime", tenant }, null);
            // Because Validate is called by reflection, any exception it throws comes back as
            // TargetInvocationException.
            Func<object, DateTime, bool> validate = (licence, now) => (bool)type.GetMethod("Validate").Invoke(licence, new object[] { now });

            // The signature string holds a signature part and a date separated by "|"; this date
            // lies in the past, and the inner exception must be a SecurityException.
            var expired = Assert.Throws<TargetInvocationException>(() => validate(build("c2lnbmF0dXJl|31.12.2000"), DateTime.UtcNow));
            Assert.IsType<SecurityException>(expired.InnerException);
            // Signature and date, optionally followed by the user counts: all forms build.
            foreach (var signature in new[] { "dGFtcGVyZWQ=|31.12.2099", "dGFtcGVyZWQ=|31.12.2099|5", "dGFtcGVyZWQ=|31.12.2099|5|10" })
            {
                var licence = build(signature);
                bool valid;
                // At this validation time the date has not passed, so only the signature can fail;
                // a false result and a thrown exception both count as invalid.
                try { valid = validate(licence, new DateTime(2030, 1, 1)); }
                catch (TargetInvocationException) { valid = false; }
                Assert.False(valid);
            }

            // The licence is stored as a tenant parameter named after the feature plus "$license",
            // and the tenant is selected only after that save.
            kernel.Get<IConfigurationService>().SaveTenantParameter(new TenantParameter { TenantId = 1, Name = "WaitingTime$license", Value = "c2lnbmF0dXJl|31.12.2099" });
            tenants.SelectTenant(tenant, false);
            // The repository and the current-access object both report no licence for this
            // signature.
            Assert.False(tenants.HasFeatureLicense(LicenseType.WaitingTime));
            Assert.False(kernel.Get<ICurrentAccess>().HasFeatureLicense(LicenseType.WaitingTime));
        }

        [Fact]
        public void TheLogWindowShowsEveryLevelUnderItsFilter()
        {
            var log = new StringLog(10);
            var presenter = new LogPresenter { Log = log };
            var view = new LogViewDouble();
            ((IPresenter)presenter).SetView(view);
            log.Info("hello");
            log.Warn("careful");
            log.Fatal("boom");

            // Text holds the Info, Warn and Fatal entries in the order they were logged, and the
            // view got each one through Append as it came.
            Assert.Equal(new[] { "hello", "careful", "boom" }, presenter.Text.Select(e => e.Message).ToArray());
            Assert.Equal(new[] { "hello", "careful", "boom" }, view.Appended.Select(e => e.Message).ToArray());
            // Turning ShowMessages off drops the Info entry from Text but keeps Warn and Fatal;
            // the entries already appended to the view are not checked again.
            presenter.ShowMessages = false;
            Assert.Equal(new[] { "careful", "boom" }, presenter.Text.Select(e => e.Message).ToArray());
        }

        /// <summary>
        /// Counts every "Group.Changed" broadcast it receives after the kernel has bound its
        /// subscription.
        /// </summary>
        public class GroupChangedListener
        {
            public int Count;

            [Subscribe("Group.Changed")]
            public void OnGroupChanged(object sender, EventArgs e) { Count++; }
        }

        /// <summary>
        /// Keeps every appended entry in order so the test can compare them with the presenter's
        /// Text.
        /// </summary>
        private class LogViewDouble : ILogView
        {
            public readonly System.Collections.Generic.List<LogEntry> Appended = new System.Collections.Generic.List<LogEntry>();
            public event EventHandler Shown;
            public void Redraw() { }
            public void Append(LogEntry entry) { Appended.Add(entry); }
        }
    }
}
