using System;
using System.Collections.Generic;
using System.Linq;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Data.Security;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.SecurityClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    /// <summary>
    /// The roles of the selected tenant and the system targets of the current role.
    /// </summary>
    public class RoleEditorPresenter : PresenterBase<IRoleEditorView>, IRoleEditorPresenter
    {
        private List<IRole> roles = new List<IRole>();

        [Inject]
        public IRoleRepository RoleRepository { get; set; }

        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Inject]
        public ILocalizationService LocalizationService { get; set; }

        public event EventHandler<NotificationEventArgs> RolesChanged
        {
            add { RoleRepository.RolesChanged += value; }
            remove { RoleRepository.RolesChanged -= value; }
        }

        public IEnumerable<IRole> Roles
        {
            get { return roles; }
        }

        public IRole CurrentRole { get; set; }

        /// <summary>
        /// A super user may grant every target; anyone else only the targets they hold
        /// themselves. The names are the texts SystemTarget&lt;name&gt;, else the target's name.
        /// </summary>
        public IEnumerable<SystemTargetItem> AvailableItems
        {
            get
            {
                var targets = CurrentAccess.IsSuperUser ? Enum.GetValues(typeof(SystemTarget)).Cast<SystemTarget>() : CurrentAccess.Targets;
                return targets.OrderBy(t => t.ToString(), StringComparer.Ordinal)
                    .Select(t => new SystemTargetItem { Target = t, Name = LocalizationService.GetText("SystemTarget" + t) ?? t.ToString() })
                    .ToList();
            }
        }

        /// <summary>
        /// The first available target the current role does not hold yet.
        /// </summary>
        public SystemTargetItem DefaultItem
        {
            get
            {
                var items = AvailableItems.ToList();
                return items.FirstOrDefault(i => CurrentRole == null || !CurrentRole.Targets.Contains(i.Target)) ?? items.FirstOrDefault();
            }
        }

        public string SaveExceptionResourceKey { get; private set; }

        public string SaveExceptionParameter { get; private set; }

        [Inject]
        public void Initialize()
        {
            ReloadRoles(string.Empty);
        }

        [Subscribe("Tenant.Changed", Thread = DeliveryThread.UserInterface)]
        public void OnTenantChanged(object sender, EventArgs e)
        {
            CurrentRole = null;
            ReloadRoles(string.Empty);
            if (View != null)
            {
                View.UpdateRoles();
            }
        }

        /// <summary>
        /// The roles of the selected tenant whose name contains the filter, by name.
        /// </summary>
        public void ReloadRoles(string filter)
        {
            var tenantId = TenantRepository.SelectedTenantId;
            roles = RoleRepository.Find(filter ?? string.Empty).Where(r => r.TenantId == tenantId).OrderBy(r => r.Name).ToList();
        }

        /// <summary>
        /// A new role enters the list at once and is stored by SaveRole.
        /// </summary>
        public IRole CreateRole()
        {
            var role = RoleRepository.Create();
            role.Name = LocalizationService.GetText("DefaultRoleName");
            roles.Add(role);
            CurrentRole = role;
            return role;
        }

        /// <summary>
        /// A stored role is deleted on the server; an unsaved one only leaves the list.
        /// </summary>
        public void DeleteRole()
        {
            var role = CurrentRole;
            if (role == null)
            {
                return;
            }
            if (role.Id != 0)
            {
                RoleRepository.Delete(role);
            }
            roles.Remove(role);
            CurrentRole = null;
        }

        /// <summary>
        /// Saves the current role and its targets. When the server refuses, SaveExceptionResourceKey
        /// and SaveExceptionParameter name the message: RoleNameTaken when a new role was not
        /// stored, RoleNotSaved otherwise.
        /// </summary>
        public void SaveRole()
        {
            SaveExceptionResourceKey = null;
            SaveExceptionParameter = null;
            var role = CurrentRole;
            if (role == null)
            {
                return;
            }

            Exception error = null;
            try
            {
                RoleRepository.Save(role);
            }
            catch (Exception ex)
            {
                error = ex;
            }

            if (role.Id == 0)
            {
                SaveExceptionResourceKey = "RoleNameTaken";
                SaveExceptionParameter = role.Name;
            }
            else if (error != null)
            {
                SaveExceptionResourceKey = "RoleNotSaved";
                SaveExceptionParameter = error.Message;
            }
        }

        public void AddTarget(SystemTarget target)
        {
            CurrentRole.Targets.Add(target);
        }

        public void RemoveTarget(SystemTarget target)
        {
            CurrentRole.Targets.Remove(target);
        }
    }
}
