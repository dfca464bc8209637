/*
 * Per-tenant module settings implemented by EmpathyTenantModule, with ParameterCount derived from
 * Parameters.
 */
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.Data.Configuration
{
    public interface ITenantModule
    {
        TenantModule TenantModule { get; set; }
        int LogLevel { get; set; }
        bool Load { get; set; }
        string Parameters { get; set; }

        int ParameterCount { get; }
    }
}
