/*
 * Starts an InsightServer on a free loopback port with its own InsightStore, points tenant 1's
 * configuration at it and checks that the monitoring repository copies groups and users into the
 * store. Tenant parameters and group attributes are saved first, Refresh then builds the
 * hierarchy, and the user cache is filled before a user is looked up and synchronized. A second
 * server, configured for tenant 2, shows that each tenant's hierarchy is read from its own URL.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using EnterpriseInsightServer;
using Ninject.Core;
using Xunit;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.EnterpriseInsight;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.EnterpriseInsight.Services.SecurityClient;

namespace Enterprise.Tests.ApplicationLogic
{
    public class MonitoringTests
    {
        private static int FreePort()
        {
            // Port 0 lets the system choose a free port; the listener is stopped at once so the
            // server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ATenantsGroupsAndUsersAreCopiedIntoEnterpriseInsight()
        {
            var store = new InsightStore();
            var agentRole = store.AddRole("Agent");
            // The returned id is used to read the user's rights after synchronization.
            var eiUserId = store.AddUser("ei-admin", "secret");
            using (var server = new InsightServer(FreePort(), store))
            {
                server.Start();
                var kernel = AppKernel.Create();
                var configuration = kernel.Get<Zennonix.Empathy.Services.IConfigurationService>();
                var tenants = kernel.Get<ITenantRepository>();
                var tenant = tenants.Get(1);
                tenants.SelectTenant(tenant, false);
                // The role name matches the role added to the store, which the rights check
                // expects.
                configuration.SaveTenantParameter(new TenantParameter { TenantId = 1, Name = "InsightRole", Value = "Agent" });
                var url = new TenantParameter { TenantId = 1, Name = "InsightUrl", Value = server.BaseUrl };
                configuration.SaveTenantParameter(url);

                var groups = kernel.Get<IGroupRepository>();
                var office = groups.GetById(3);
                // Location and department are set before Refresh, which produces the Berlin level
                // in the tree.
                office.InsightLocation = "Berlin";
                office.InsightDepartment = "Backoffice";
                groups.Save(office);

                var monitoring = kernel.Get<IMonitoringRepository>();
                monitoring.Refresh(url);

                var tree = store.PrintTree();
                // The leading tabs in PrintTree output give depth, so these checks also fix where
                // each node sits.
                Assert.Contains("\t\t\tDefault (", tree);
                Assert.Contains("Sales (", tree);
                Assert.Contains("Support (", tree);
                Assert.Contains("\t\t\t\tBerlin (", tree);
                Assert.Contains("\t\t\t\t\t\tHead office (", tree);

                var user = kernel.Get<IUserRepository>().Get(1);
                user.EiName = "ei-admin";
                // The cache must be filled before UserExists can find the user by its insight
                // name.
                monitoring.CacheUsers(tenant);
                Assert.True(monitoring.UserExists(tenant, "ei-admin"));
                // The identity lambda passes the user through unchanged.
                monitoring.SynchronizeUser(tenant, user, u => u);

                var rights = store.GetUserRights(eiUserId).Rights;
                Assert.Contains(rights, r => r.Type == UserRightType.Role && r.ObjectId == agentRole.Id);
                // At least two element rights are expected next to the role right.
                Assert.True(rights.Count(r => r.Type == UserRightType.Element) >= 2);

                // Another tenant's EnterpriseInsight server shows its own hierarchy, not the first server's cached one.
                var otherStore = new InsightStore();
                using (var other = new InsightServer(FreePort(), otherStore))
                {
                    other.Start();
                    var otherUrl = new TenantParameter { TenantId = 2, Name = "InsightUrl", Value = other.BaseUrl };
                    configuration.SaveTenantParameter(otherUrl);
                    monitoring.Refresh(otherUrl);
                    // Tenant 2's hierarchy comes from its own server, whose store has no Sales
                    // group.
                    Assert.DoesNotContain("Sales", monitoring.ViewHierarchy(monitoring.GetConfiguration(tenants.Get(2))));
                }
            }
        }
    }
}
