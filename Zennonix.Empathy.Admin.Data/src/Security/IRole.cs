/*
 * Editable role view with change notification. Targets holds the role's system targets, and Id and
 * TenantId are read-only.
 */
using System;
using System.ComponentModel;

namespace Zennonix.Empathy.Admin.Data.Security
{
    public interface IRole : INotifyPropertyChanged
    {
        Int32 Id { get; }

        Int32 TenantId { get; }

        Boolean IsModified { get; }

        String Name { get; set; }
        String LdapGroup { get; set; }
        String Description { get; set; }

        IRoleTargetCollection Targets { get; }

        void SetAsModified();
    }
}
