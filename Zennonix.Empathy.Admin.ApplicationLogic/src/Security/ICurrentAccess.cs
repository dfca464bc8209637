/*
 * Read-only access facts for one user: role flags, tenant and user ids, a backend lookup string,
 * granted system targets and feature licence checks.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    using System.Collections.Generic;

    using Zennonix.Empathy.Services.SecurityClient;

    /// <summary>
    /// Interface definition for current access right information.
    /// </summary>
    public interface ICurrentAccess
    {
        bool IsSuperUser { get; }
        bool IsAdminUser { get; }
        bool IsReadOnlySuperUser { get; }
        int TenantId { get; }
        int UserId { get; }
        string BackendLookup { get; }
        IEnumerable<SystemTarget> Targets { get; }

        /// <summary>
        /// Tests one target, where Targets lists them all.
        /// </summary>
        bool HasTarget(SystemTarget target);

        bool HasFeatureLicense(LicenseType type);
    }
}
