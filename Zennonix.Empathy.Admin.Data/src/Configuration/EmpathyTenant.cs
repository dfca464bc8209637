/*
 * Wraps a configuration service Tenant record for editing. Setters store into the record, set
 * IsModified and raise PropertyChanged. UpdateTenant swaps in a newer record for both this class
 * and the base.
 */
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.Data.Configuration
{
	/// <summary>
	/// Wraps a configuration service Tenant record; setters write through to it, mark the wrapper
	/// modified and raise a change notification.
	/// </summary>
	public class EmpathyTenant : EmpathyObject, ITenant
	{
        public Tenant Tenant { get; private set; }
        public string Title { get { return Tenant.Title; } set { Tenant.Title = value; IsModified = true; OnPropertyChanged("Title"); } }
        public string Address { get { return Tenant.Address; } set { Tenant.Address = value; IsModified = true; OnPropertyChanged("Address"); } }
        public string Contact { get { return Tenant.Contact; } set { Tenant.Contact = value; IsModified = true; OnPropertyChanged("Contact"); } }
        public ObjectState State { get { return Tenant.State; } set { Tenant.State = value; IsModified = true; OnPropertyChanged("State"); } }
        public string Hash { get { return Tenant.Hash; } set { Tenant.Hash = value; IsModified = true; OnPropertyChanged("Hash"); } }

        public EmpathyTenant(Tenant tenant) : base(tenant)
        {
            Tenant = tenant;
        }

        /// <summary>
        /// Both steps are needed. Without UpdateObject, Name and Description would still read the
        /// old record while Title and the rest read the new one. IsModified is left as it was, and
        /// no change notification is raised.
        /// </summary>
        public void UpdateTenant(Tenant updatedTenant)
        {
            Tenant = updatedTenant;
            UpdateObject(updatedTenant);
        }

        public override string ToString()
        {
            return Name;
        }
	}
}
