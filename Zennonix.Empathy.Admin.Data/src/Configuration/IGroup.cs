/*
 * Editable group view implemented by EmpathyGroup. Members that class does not declare itself,
 * such as Id, Name, Description and SetAsModified, must come from its base class. TenantId is
 * read-only here, even though EmpathyGroup has a setter for it.
 */
using System;

using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Admin.Data.Security;

namespace Zennonix.Empathy.Admin.Data.Configuration
{
    public interface IGroup
    {
        Int32 Id { get; }

        Int32 TenantId { get; }

        Boolean IsModified { get; }

        String Name { get; set; }

        String Description { get; set; }

        String Hash { get; set; }

        String LdapGroup { get; set; }

        GroupType GroupType { get; set; }

        Int32 RoutingId { get; set; }

        string InsightServiceGroup { get; set; }
        string InsightLocation { get; set; }
        string InsightDepartment { get; set; }
        string ExtServiceUrl { get; set; }
        string ExtServiceUsername { get; set; }
        string ExtServicePassword { get; set; }

        int OverflowGroupId { get; set; }
        int OverflowCount { get; set; }
        int OverflowQueueSize { get; set; }
        bool OverflowShowReady { get; set; }

        IUserCollection Users { get; }

        void SetAsModified();
    }
}
