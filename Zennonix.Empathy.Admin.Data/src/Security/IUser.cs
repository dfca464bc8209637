/*
 * Editable user view with change notification, implemented by EmpathyUser. Hash is read-only here
 * although that class has a setter, and TenantId is settable, unlike on IGroup. SuperUser and
 * UserType share one stored value, so setting either changes what the other returns. In
 * EmpathyUser, Roles and Groups are built on first read.
 */
using System;
using System.ComponentModel;

using Zennonix.Empathy.Services.SecurityClient;
using Zennonix.Empathy.Admin.Data.Configuration;

namespace Zennonix.Empathy.Admin.Data.Security
{
    public interface IUser : INotifyPropertyChanged
    {
        Int32 Id { get; }

        Boolean IsModified { get; }

        int TenantId { get; set; }
        string Hash { get; }
        string Name { get; set; }
        string Description { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string Title { get; set; }
        string Password { get; set; }
        string UnbluLogin { get; set; }
        string UnbluPassword { get; set; }
        string LivePersonIdentifier { get; set; }
        string LivePersonUsername { get; set; } 
        string NepatecLogin { get; set; }
        string NepatecPassword { get; set; }
        Boolean SuperUser { get; set; }
        UserType UserType { get; set; }

        IRoleCollection Roles { get; }
        IGroupCollection Groups { get; }
        void SetAsModified();
        int FailedLoginCount { get; set; }
        bool PasswordIsTemporary { get; set; }
        string EmailAddress { get; set; }
        string EiName { get; set; }
        string Template { get; set; }
        EnterpriseInsightUserType EiUserType { get; set; }
        string ExternalName1 { get; set; }
        string ExternalName2 { get; set; }
        DateTime PasswordExpireDate { get; set; }
        bool AccountLocked { get; set; }
    }
}
