using Zennonix.Empathy.Services.SecurityClient;

namespace Zennonix.Empathy.Admin.Data.Security
{
	/// <summary>
	/// Wraps a security service Role record; setters write through to it, mark the wrapper modified
	/// and raise a change notification. Targets come from the repository and are cached until
	/// UpdateRole.
	/// </summary>
	public class EmpathyRole : EmpathyObject, IRole
	{
        public Role Role { get; private set; }
        public int TenantId { get { return Role.TenantId; } set { Role.TenantId = value; IsModified = true; OnPropertyChanged("TenantId"); } }
        public string LdapGroup { get { return Role.LdapGroup; } set { Role.LdapGroup = value; IsModified = true; OnPropertyChanged("LdapGroup"); } }

        private readonly ISecurityObjectRepository repository;
        private IRoleTargetCollection targets;

        public IRoleTargetCollection Targets
        {
            get
            {
                if (targets == null)
                {
                    targets = repository.CreateRoleTargets(this);
                }
                return targets;
            }
        }

        public EmpathyRole(ISecurityObjectRepository repository, Role role) : base(role)
        {
            this.repository = repository;
            Role = role;
        }

        public void UpdateRole(Role updatedRole)
        {
            Role = updatedRole;
            UpdateObject(updatedRole);
            targets = null;
        }

        public override string ToString()
        {
            return Name;
        }
	}
}
