/*
 * Wraps a security-service User for editing. Each property writes straight through to the wrapped
 * User, marks the object modified and calls OnPropertyChanged. The user's roles and groups are
 * built lazily from two separate repositories and then cached. UpdateUser swaps in a refreshed
 * record, drops both caches and asks the configuration repository to refresh the user-group
 * mapping for the user's tenant. Password and the supervisor flag carry extra rules on top of this
 * pass-through.
 */
using System;

using Zennonix.Empathy.Services.SecurityClient;
using Zennonix.Empathy.Admin.Data.Configuration;

namespace Zennonix.Empathy.Admin.Data.Security
{
    public class EmpathyUser : EmpathyObject, IUser
    {
        public User User { get; private set; }
        public int TenantId { get { return User.TenantId; } set { User.TenantId = value; IsModified = true; OnPropertyChanged("TenantId"); } }
        public string Hash { get { return User.Hash; } set { User.Hash = value; IsModified = true; OnPropertyChanged("Hash"); } }
        public ObjectState State { get { return User.State; } set { User.State = value; IsModified = true; OnPropertyChanged("State"); } }
        public string FirstName { get { return User.FirstName; } set { User.FirstName = value; IsModified = true; OnPropertyChanged("FirstName"); } }
        public string LastName { get { return User.LastName; } set { User.LastName = value; IsModified = true; OnPropertyChanged("LastName"); } }
        /// <summary>
        /// The cast selects the Title declared on DbObject.
        /// </summary>
        public string Title { get { return ((DbObject)User).Title; } set { ((DbObject)User).Title = value; IsModified = true; OnPropertyChanged("Title"); } }
        /// <summary>
        /// Setting a password also resets FailedLoginCount to 0 on the record, but the only
        /// notification raised is for Password, not for FailedLoginCount.
        /// </summary>
        public string Password { get { return User.Password; } set { User.Password = value; User.FailedLoginCount = 0; IsModified = true; OnPropertyChanged("Password"); } }

        /// <summary>
        /// Gets or sets a value indicating if this is a supervisor user.
        /// </summary>
        public bool SuperUser { get { return User.UserType == UserType.Supervisor; } set { User.UserType = value ? UserType.Supervisor : UserType.Agent; IsModified = true; OnPropertyChanged("SuperUser"); } }
        /// <summary>
        /// Writes the same field that SuperUser reads, so the notified name is SuperUser. SuperUser
        /// returns true only for Supervisor, and setting SuperUser to false stores Agent whatever
        /// the previous type was.
        /// </summary>
        public UserType UserType { get { return User.UserType; } set { User.UserType = value; IsModified = true; OnPropertyChanged("SuperUser"); } }
        /// <summary>
        /// The Login properties read and write the record's matching Username fields.
        /// </summary>
        public string UnbluLogin { get { return User.UnbluUsername; } set { User.UnbluUsername = value; IsModified = true; OnPropertyChanged("UnbluLogin"); } }
        public string UnbluPassword { get { return User.UnbluPassword; } set { User.UnbluPassword = value; IsModified = true; OnPropertyChanged("UnbluPassword"); } }
        public string LivePersonIdentifier { get { return User.LivePersonIdentifier; } set { User.LivePersonIdentifier = value; IsModified = true; OnPropertyChanged("LivePersonIdentifier"); } }
        public string LivePersonUsername { get { return User.LivePersonUsername; } set { User.LivePersonUsername = value; IsModified = true; OnPropertyChanged("LivePersonUsername"); } }
        public string NepatecLogin { get { return User.NepatecUsername; } set { User.NepatecUsername = value; IsModified = true; OnPropertyChanged("NepatecLogin"); } }
        public string NepatecPassword { get { return User.NepatecPassword; } set { User.NepatecPassword = value; IsModified = true; OnPropertyChanged("NepatecPassword"); } }
        public int FailedLoginCount { get { return User.FailedLoginCount; } set { User.FailedLoginCount = value; IsModified = true; OnPropertyChanged("FailedLoginCount"); } }
        public bool PasswordIsTemporary { get { return User.PasswordIsTemporary; } set { User.PasswordIsTemporary = value; IsModified = true; OnPropertyChanged("PasswordIsTemporary"); } }
        public string EmailAddress { get { return User.EmailAddress; } set { User.EmailAddress = value; IsModified = true; OnPropertyChanged("EmailAddress"); } }
        public string EiName { get { return User.EiName; } set { User.EiName = value; IsModified = true; OnPropertyChanged("EiName"); } }
        
        public string Template { get { return User.Template; } set { User.Template = value; IsModified = true; OnPropertyChanged("Template"); } }
        public EnterpriseInsightUserType EiUserType { get { return User.EiUserType; } set { User.EiUserType = value; IsModified = true; OnPropertyChanged("EiUserType"); } }
        public string ExternalName1 { get { return User.ExternalName1; } set { User.ExternalName1 = value; IsModified = true; OnPropertyChanged("ExternalName1"); } }
        public string ExternalName2 { get { return User.ExternalName2; } set { User.ExternalName2 = value; IsModified = true; OnPropertyChanged("ExternalName2"); } }
        public DateTime PasswordExpireDate { get { return User.PasswordExpireDate; } set { User.PasswordExpireDate = value; IsModified = true; OnPropertyChanged("PasswordExpireDate"); } }
        public bool AccountLocked { get { return User.AccountLocked; } set { User.AccountLocked = value; IsModified = true; OnPropertyChanged("AccountLocked"); } }

        /// <summary>
        /// Roles come from the security repository and groups from the configuration repository;
        /// both repositories are held for the object's lifetime.
        /// </summary>
        private readonly ISecurityObjectRepository securityRepository;
        private readonly IConfigurationObjectRepository configurationRepository;
        /// <summary>
        /// Both caches stay null until first read and are reset by UpdateUser.
        /// </summary>
        private IRoleCollection roles;
        private IGroupCollection groups;

        public IRoleCollection Roles
        {
            get
            {
                if (roles == null)
                {
                    // Built once by the security repository from this user, and reused until
                    // UpdateUser clears it.
                    roles = securityRepository.CreateUserRoles(this);
                }
                return roles;
            }
        }

        public IGroupCollection Groups
        {
            get
            {
                if (groups == null)
                {
                    // Built once by the configuration repository, and reused until UpdateUser
                    // clears it.
                    groups = configurationRepository.CreateUserGroups(this);
                }
                return groups;
            }
        }

        public EmpathyUser(ISecurityObjectRepository securityRepository, IConfigurationObjectRepository configurationRepository, User user) : base(user)
        {
            this.securityRepository = securityRepository;
            this.configurationRepository = configurationRepository;
            User = user;
        }

        public void UpdateUser(User updatedUser)
        {
            // User is replaced first so that TenantId, read for the refresh below, comes from the
            // new record.
            User = updatedUser;
            UpdateObject(updatedUser);
            roles = null;
            groups = null;
            // Runs after both caches are cleared and uses the new record's tenant, so a user moved
            // to tenant 7 triggers a refresh for tenant 7, not for the old tenant.
            configurationRepository.RefreshUserGroupMapping(TenantId);
        }
    }
}
