/*
 * Repository linking tenants, groups and users to a monitoring system. It reads a tenant
 * configuration; views, validates and cleans its hierarchy; updates tenants and groups; and keeps
 * users identified by an eiName string.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.EnterpriseInsight
{
    using System;

    using Zennonix.Empathy.Admin.Data.Configuration;
    using Zennonix.Empathy.Admin.Data.Security;
    using Zennonix.Empathy.Services.ConfigurationClient;
    using Zennonix.EnterpriseInsight.Services.SecurityClient;

    public interface IMonitoringRepository
    {
        TenantConfiguration GetConfiguration(ITenant tenant);
        string ViewHierarchy(TenantConfiguration tenantConfiguration);
        string CleanupHierarchy(TenantConfiguration tenantConfiguration, bool simulation);
        bool ValidateHierarchy(TenantConfiguration configuration);
        void UpdateTenant(ITenant tenant);
        void UpdateGroup(ITenant tenant, IGroup group);
        void DeleteGroup(ITenant tenant, IGroup group);
        void Refresh(TenantParameter parameter);

        void CacheUsers(ITenant tenant);
        bool UserExists(ITenant tenant, string eiName);
        void SaveUser(ITenant tenant, User user);
        /// <summary>
        /// Changes to an existing user are given as a function from User to User rather than as a
        /// finished object; SynchronizeUser takes the same kind of callback.
        /// </summary>
        void UpdateUser(ITenant tenant, string eiName, Func<User, User> updaterCallback);
        void DeleteUser(ITenant tenant, string eiName);
        void SynchronizeUser(ITenant tenant, IUser user, Func<User, User> updaterCallback);
    }
}
