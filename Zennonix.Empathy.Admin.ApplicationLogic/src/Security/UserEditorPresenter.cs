using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.EnterpriseInsight;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Data.Security;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.EmailClient;
using Zennonix.Empathy.Services.SecurityClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    /// <summary>
    /// The users of the selected tenant, one page at a time, with the editor of the current user:
    /// its roles and groups, saving, deleting, a CSV import, passwords and the reset mail.
    /// </summary>
    public class UserEditorPresenter : PresenterBase<IUserEditorView>, IUserEditorPresenter
    {
        private const int PageSize = 25;

        /// <summary>
        /// Tenant parameters the editor reads: the length of a generated password and the days
        /// after which a new user's password expires.
        /// </summary>
        public const string PasswordLengthParameter = "PasswordMinLength";
        public const string PasswordExpirationParameter = "PasswordExpirationDays";

        private const int defaultPasswordLength = 12;
        private const string passwordCharacters = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789!$%&*+-?";

        private List<IUser> users = new List<IUser>();
        private string filter = string.Empty;
        private UserSortBy sortBy = UserSortBy.Name;
        private SortOrder sortOrder = SortOrder.Ascending;
        private bool? supportsEnterpriseInsight;

        [Inject]
        public IUserRepository UserRepository { get; set; }

        [Inject]
        public IRoleRepository RoleRepository { get; set; }

        [Inject]
        public IGroupRepository GroupRepository { get; set; }

        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        [Inject]
        public IEmailService EmailService { get; set; }

        [Inject]
        public IMonitoringRepository MonitoringRepository { get; set; }

        public event EventHandler<NotificationEventArgs> RolesChanged
        {
            add { RoleRepository.RolesChanged += value; }
            remove { RoleRepository.RolesChanged -= value; }
        }

        public event EventHandler<NotificationEventArgs> GroupsChanged
        {
            add { GroupRepository.GroupsChanged += value; }
            remove { GroupRepository.GroupsChanged -= value; }
        }

        public event EventHandler<NotificationEventArgs> UsersChanged
        {
            add { UserRepository.UsersChanged += value; }
            remove { UserRepository.UsersChanged -= value; }
        }

        public int CurrentUserCount { get; private set; }

        public int MaxPages
        {
            get { return Math.Max(1, (CurrentUserCount + PageSize - 1) / PageSize); }
        }

        /// <summary>
        /// Counted from 1.
        /// </summary>
        public int CurrentPageNumber { get; private set; }

        public UserSortBy SortBy
        {
            get { return sortBy; }
            set { sortBy = value; LoadPage(); }
        }

        public SortOrder SortOrder
        {
            get { return sortOrder; }
            set { sortOrder = value; LoadPage(); }
        }

        public IList<IUser> Users
        {
            get { return users; }
        }

        public IUser CurrentUser { get; set; }

        public string SaveExceptionResourceKey { get; private set; }

        public string SaveExceptionParameter { get; private set; }

        /// <summary>
        /// The roles of the selected tenant, which its users may hold.
        /// </summary>
        public IEnumerable<IRole> AllRoles
        {
            get { return RoleRepository.FindByTenantId(TenantRepository.SelectedTenantId); }
        }

        public IEnumerable<IGroup> AllGroups
        {
            get { return GroupRepository.AllGroups; }
        }

        public bool IsSuperUser
        {
            get { return CurrentAccess.IsSuperUser; }
        }

        public bool IsAdminUser
        {
            get { return CurrentAccess.IsAdminUser; }
        }

        /// <summary>
        /// Asks the monitoring system on first use after a tenant change, and loads its users for
        /// ExistEiUser.
        /// </summary>
        public bool SupportsEnterpriseInsight
        {
            get
            {
                if (supportsEnterpriseInsight == null)
                {
                    supportsEnterpriseInsight = ValidateSupportForEnterpriseInsight();
                }
                return supportsEnterpriseInsight.Value;
            }
        }

        [Inject]
        public void Initialize()
        {
            ReloadUsers(string.Empty);
        }

        [Subscribe("Tenant.Changed", Thread = DeliveryThread.UserInterface)]
        public void OnTenantChanged(object sender, EventArgs e)
        {
            CurrentUser = null;
            supportsEnterpriseInsight = null;
            ReloadUsers(filter);
            if (View != null)
            {
                View.UpdateUsers();
            }
        }

        private bool ValidateSupportForEnterpriseInsight()
        {
            try
            {
                var configuration = MonitoringRepository.GetConfiguration(TenantRepository.SelectedTenant);
                if (configuration == null || !MonitoringRepository.ValidateHierarchy(configuration))
                {
                    return false;
                }
                MonitoringRepository.CacheUsers(TenantRepository.SelectedTenant);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool ExistEiUser(string name)
        {
            return SupportsEnterpriseInsight && MonitoringRepository.UserExists(TenantRepository.SelectedTenant, name);
        }

        /// <summary>
        /// Administrators see every user of the tenant; other users only the members of their own
        /// groups.
        /// </summary>
        private int[] VisibleGroups()
        {
            return IsSuperUser || IsAdminUser ? null : CurrentAccessGroups().ToArray();
        }

        /// <summary>
        /// Counts the users that match the filter and shows the first page.
        /// </summary>
        public void ReloadUsers(string nameFilter)
        {
            filter = nameFilter ?? string.Empty;
            var groups = VisibleGroups();
            CurrentUserCount = groups == null ? UserRepository.GetCount(filter) : UserRepository.GetCountFromGroups(filter, groups);
            CurrentPageNumber = 1;
            LoadPage();
        }

        public void NextPage()
        {
            if (CurrentPageNumber < MaxPages)
            {
                CurrentPageNumber++;
                LoadPage();
            }
        }

        public void PrevPage()
        {
            if (CurrentPageNumber > 1)
            {
                CurrentPageNumber--;
                LoadPage();
            }
        }

        private void LoadPage()
        {
            users = UserRepository.Find(filter, sortBy, sortOrder == SortOrder.Descending, CurrentPageNumber - 1, PageSize, VisibleGroups()).ToList();
        }

        public void AddRole(IRole role)
        {
            CurrentUser.Roles.Add(role);
        }

        public void RemoveRole(IRole role)
        {
            CurrentUser.Roles.Remove(role);
        }

        public void AddGroup(IGroup group)
        {
            CurrentUser.Groups.Add(group);
        }

        public void RemoveGroup(IGroup group)
        {
            CurrentUser.Groups.Remove(group);
        }

        /// <summary>
        /// A new user enters the list at once and is stored by SaveUser; its password expires after
        /// the tenant's expiry period.
        /// </summary>
        public IUser CreateUser()
        {
            var user = UserRepository.Create();
            user.PasswordExpireDate = PasswordExpireDate(TenantRepository.SelectedTenantId);
            users.Add(user);
            CurrentUserCount++;
            CurrentUser = user;
            return user;
        }

        /// <summary>
        /// Saves the current user, its roles and its groups. A stored user is locked for editing
        /// first. When the server refuses, SaveExceptionResourceKey and SaveExceptionParameter name
        /// the message: UserNameTaken when a new user was not stored, UserNotSaved otherwise.
        /// </summary>
        public void SaveUser()
        {
            SaveExceptionResourceKey = null;
            SaveExceptionParameter = null;
            var user = CurrentUser;
            if (user == null || (user.Id != 0 && !View.LockUser()))
            {
                return;
            }

            // The group changes are taken before saving: a change notification for the user
            // reloads its groups from the server.
            var groups = (UserGroupCollection)user.Groups;
            var addedGroups = groups.AddedGroups ?? new int[0];
            var removedGroups = groups.RemovedGroups ?? new int[0];
            Exception error = null;
            try
            {
                UserRepository.Save(user);
            }
            catch (Exception ex)
            {
                error = ex;
            }

            if (user.Id == 0)
            {
                SaveExceptionResourceKey = "UserNameTaken";
                SaveExceptionParameter = user.Name;
            }
            else if (error != null)
            {
                SaveExceptionResourceKey = "UserNotSaved";
                SaveExceptionParameter = error.Message;
            }
            else
            {
                // The group memberships changed since the last save go to the server as mappings.
                foreach (var groupId in addedGroups)
                {
                    ConfigurationService.AddGroupMapping(user.Id, groupId);
                }
                foreach (var groupId in removedGroups)
                {
                    ConfigurationService.RemoveGroupMapping(user.Id, groupId);
                }
                groups.CommitChanges();
            }
        }

        /// <summary>
        /// A stored user is locked first and deleted on the server; an unsaved one only leaves the
        /// list.
        /// </summary>
        public void DeleteUser()
        {
            var user = CurrentUser;
            if (user == null || (user.Id != 0 && !View.LockUser()))
            {
                return;
            }
            if (user.Id != 0)
            {
                UserRepository.Delete(user);
            }
            users.Remove(user);
            CurrentUserCount--;
            CurrentUser = null;
        }

        /// <summary>
        /// One new user of the selected tenant per row: the column Name is required, FirstName,
        /// LastName, EmailAddress, Password and UserType (Agent or Supervisor) are taken when
        /// present; a row without a password gets a generated one. False when the table has no
        /// Name column or a row was not stored.
        /// </summary>
        public bool ImportUsers(DataTable table)
        {
            if (!table.Columns.Contains("Name"))
            {
                return false;
            }
            var tenantId = TenantRepository.SelectedTenantId;
            var allSaved = true;
            foreach (DataRow row in table.Rows)
            {
                var user = UserRepository.Create();
                user.Name = Column(row, "Name");
                user.FirstName = Column(row, "FirstName");
                user.LastName = Column(row, "LastName");
                user.EmailAddress = Column(row, "EmailAddress");
                user.Password = Column(row, "Password") ?? GenerateSecurePassword(tenantId);
                user.UserType = string.Equals(Column(row, "UserType"), UserType.Supervisor.ToString(), StringComparison.OrdinalIgnoreCase) ? UserType.Supervisor : UserType.Agent;
                user.PasswordExpireDate = PasswordExpireDate(tenantId);
                try
                {
                    UserRepository.Save(user);
                }
                catch (Exception)
                {
                    allSaved = false;
                }
                allSaved &= user.Id != 0;
            }
            ReloadUsers(filter);
            return allSaved;
        }

        private static string Column(DataRow row, string name)
        {
            if (!row.Table.Columns.Contains(name) || row.IsNull(name))
            {
                return null;
            }
            var value = row[name].ToString().Trim();
            return value.Length == 0 ? null : value;
        }

        /// <summary>
        /// A random password of the tenant's minimum length (12 when none is set) with at least one
        /// upper-case letter, lower-case letter, digit and sign.
        /// </summary>
        public string GenerateSecurePassword(int tenantId)
        {
            int length;
            if (!int.TryParse(TenantParameter(tenantId, PasswordLengthParameter), out length) || length < 4)
            {
                length = defaultPasswordLength;
            }
            var groups = new[] { passwordCharacters.Substring(0, 24), passwordCharacters.Substring(24, 25), passwordCharacters.Substring(49, 8), passwordCharacters.Substring(57) };
            using (var random = new RNGCryptoServiceProvider())
            {
                var password = new StringBuilder();
                while (password.Length < length)
                {
                    var characters = password.Length < groups.Length ? groups[password.Length] : passwordCharacters;
                    password.Insert(Next(random, password.Length + 1), characters[Next(random, characters.Length)]);
                }
                return password.ToString();
            }
        }

        private static int Next(RandomNumberGenerator random, int count)
        {
            var bytes = new byte[4];
            random.GetBytes(bytes);
            return (int)(BitConverter.ToUInt32(bytes, 0) % (uint)count);
        }

        public int SendPasswordResetEmail(int userId)
        {
            return EmailService.SendPasswordResetEmail(userId);
        }

        public EmailResult GetEmailStatus(int mailCode)
        {
            return EmailService.GetEmailStatus(mailCode);
        }

        public string GetTenantParameterValue(string parameterName)
        {
            return TenantParameter(TenantRepository.SelectedTenantId, parameterName);
        }

        private string TenantParameter(int tenantId, string parameterName)
        {
            var parameter = ConfigurationService.GetTenantParameters(tenantId).FirstOrDefault(p => p.Name == parameterName);
            return parameter == null ? null : parameter.Value;
        }

        private DateTime PasswordExpireDate(int tenantId)
        {
            int days;
            return int.TryParse(TenantParameter(tenantId, PasswordExpirationParameter), out days) && days > 0
                ? DateTime.Today.AddDays(days)
                : DateTime.MaxValue.Date;
        }

        public bool HasAssignedTenantModule(string moduleName, ClientType clientType)
        {
            var module = ConfigurationService.GetModules(new ModuleQuery()).FirstOrDefault(m => string.Equals(m.Name, moduleName, StringComparison.OrdinalIgnoreCase));
            return module != null && ConfigurationService
                .GetTenantModules(new ModuleQuery { TenantId = TenantRepository.SelectedTenantId, ClientType = clientType })
                .Any(m => m.ModuleId == module.Id);
        }

        public bool RoutingsAvailable()
        {
            return ConfigurationService.GetRoutings(new RoutingQuery { TenantId = TenantRepository.SelectedTenantId }).Any();
        }

        public List<int> CurrentAccessGroups()
        {
            return ConfigurationService.GetGroups(new GroupQuery { UserIdEquals = CurrentAccess.UserId }).Select(g => g.Id).ToList();
        }
    }
}
