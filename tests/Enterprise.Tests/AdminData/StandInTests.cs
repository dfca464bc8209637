using System;
using System.Linq;
using System.Security;
using Xunit;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Enterprise.Tests.AdminData
{
    public class StandInTests
    {
        [Fact]
        public void SaveGivesNewIdDeleteRemovesAndLicenceIsRefused()
        {
            IConfigurationService service = new ConfigurationService();
            var name = "Tenant " + Guid.NewGuid();
            var tenant = new EmpathyTenant(new Tenant()) { Name = name, State = ObjectState.Insert, Hash = Guid.NewGuid().ToString() };

            service.SaveTenant(tenant.Tenant);
            Assert.NotEqual(0, tenant.Id);
            var stored = service.GetTenants(new TenantQuery { Id = tenant.Id }).Single();
            Assert.Equal(name, stored.Name);

            // A second tenant of the same name is refused: its Id stays 0.
            var twin = new EmpathyTenant(new Tenant()) { Name = name, Hash = Guid.NewGuid().ToString() };
            service.SaveTenant(twin.Tenant);
            Assert.Equal(0, twin.Id);

            service.DeleteTenant(tenant.Tenant);
            Assert.Empty(service.GetTenants(new TenantQuery { Id = tenant.Id }));

            ISystemService system = new SystemService();
            Assert.Throws<SecurityException>(() => system.VerifyLicense("client", "Administrator"));
        }
    }
}
