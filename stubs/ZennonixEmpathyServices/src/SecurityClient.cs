// Replaces the security data types of the Empathy server's client library (namespace SecurityClient).
using System;
using System.Xml.Serialization;

namespace Zennonix.Empathy.Services.SecurityClient
{
    // Own XML type names: the ConfigurationClient types of the same names may share a serializer.
    [XmlType("SecurityDbObject")]
    public class DbObject
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }

    public class User : DbObject
    {
        public int TenantId { get; set; }
        public string Hash { get; set; }
        public ObjectState State { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Password { get; set; }
        public int FailedLoginCount { get; set; }
        public UserType UserType { get; set; }
        public string UnbluUsername { get; set; }
        public string UnbluPassword { get; set; }
        public string LivePersonIdentifier { get; set; }
        public string LivePersonUsername { get; set; }
        public string NepatecUsername { get; set; }
        public string NepatecPassword { get; set; }
        public bool PasswordIsTemporary { get; set; }
        public string EmailAddress { get; set; }
        public string EiName { get; set; }
        public string Template { get; set; }
        public EnterpriseInsightUserType EiUserType { get; set; }
        public string ExternalName1 { get; set; }
        public string ExternalName2 { get; set; }
        public DateTime PasswordExpireDate { get; set; }
        public bool AccountLocked { get; set; }
    }

    public class UserRights
    {
        public int[] Roles { get; set; }
    }

    public class Role : DbObject
    {
        public int TenantId { get; set; }
        public string LdapGroup { get; set; }
    }

    public class RoleQuery
    {
        public int Id { get; set; }
        public string NameContains { get; set; }
        public int TenantIdEquals { get; set; }
    }

    public class RoleRights
    {
        public SystemTarget[] Targets { get; set; }
    }

    // A target as a role editor offers it: the target and its display name.
    public class SystemTargetItem
    {
        public SystemTarget Target { get; set; }
        public string Name { get; set; }
    }

    public enum SystemTarget { Administrator, AgendaEditor, ArchiveChatTranscripts, Configuration, ModuleRouting, ModuleVideoIdent, Operative, PopupScripting, ResourceKey, SRSRoles_Workspace, ServiceConfiguration, Surveys, System, SystemUsageReport, TenantProps, UserProfiles, Users, ViewInvitation, ViewTextBlock, ViewThemeSwitcher, ViewWhatsAppConfiguration }

    public enum UserType { Agent, Supervisor }

    public enum EnterpriseInsightUserType { Agent, Manager, Coach }

    [XmlType("SecurityObjectState")]
    public enum ObjectState { Normal, New, Insert, Active, Enabled, Delete, Deleted, Existing }

    public enum UserSortBy { Name, FirstName, LastName, EmailAddress, Id }
}
