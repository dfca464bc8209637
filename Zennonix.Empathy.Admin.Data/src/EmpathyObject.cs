/*
 * Holds one service record, either a configuration or a security DbObject, and exposes its Id,
 * Name and Description. Each constructor sets one field and leaves the other null, and
 * UpdateObject swaps in a new record while clearing the other field, so at most one is ever set.
 * Derived wrappers add their own properties on the record and use OnPropertyChanged and IsModified
 * the same way.
 */
using System;
using System.ComponentModel;

using ConfigurationDbObject = Zennonix.Empathy.Services.ConfigurationClient.DbObject;
using SecurityDbObject = Zennonix.Empathy.Services.SecurityClient.DbObject;

namespace Zennonix.Empathy.Admin.Data
{
	/// <summary>
	/// Base of the record wrappers: Id, Name and Description live in the wrapped service record
	/// (a configuration or a security record); setters write through to it, mark the wrapper
	/// modified and raise PropertyChanged. Without a record the getters return 0 and null.
	/// </summary>
	public class EmpathyObject : IEmpathyObject, INotifyPropertyChanged
	{
        private ConfigurationDbObject configurationObject;
        private SecurityDbObject securityObject;

        public event PropertyChangedEventHandler PropertyChanged;

        public EmpathyObject(ConfigurationDbObject dbObject)
        {
            configurationObject = dbObject;
        }

        public EmpathyObject(SecurityDbObject dbObject)
        {
            securityObject = dbObject;
        }

        public Int32 Id
        {
            // The configuration record is checked first. With neither record, Id is 0, and Name
            // and Description below give null.
            get { return configurationObject != null ? configurationObject.Id : securityObject != null ? securityObject.Id : 0; }
        }

        public virtual String Name
        {
            get { return configurationObject != null ? configurationObject.Name : securityObject != null ? securityObject.Name : null; }
            // With no record the value is dropped, yet IsModified is still set and PropertyChanged
            // still raised.
            set
            {
                if (configurationObject != null)
                    configurationObject.Name = value;
                else if (securityObject != null)
                    securityObject.Name = value;
                IsModified = true;
                OnPropertyChanged("Name");
            }
        }

        public String Description
        {
            get { return configurationObject != null ? configurationObject.Description : securityObject != null ? securityObject.Description : null; }
            set
            {
                if (configurationObject != null)
                    configurationObject.Description = value;
                else if (securityObject != null)
                    securityObject.Description = value;
                IsModified = true;
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Every setter and SetAsModified set this, and nothing here clears it, so only an outside
        /// assignment resets it.
        /// </summary>
        public Boolean IsModified { get; set; }

        public void SetAsModified()
        {
            IsModified = true;
        }

        /// <summary>
        /// Nulling the security field keeps the getters from falling back to a record of the other
        /// kind.
        /// </summary>
        protected void UpdateObject(ConfigurationDbObject dbObject)
        {
            configurationObject = dbObject;
            securityObject = null;
        }

        protected void UpdateObject(SecurityDbObject dbObject)
        {
            securityObject = dbObject;
            configurationObject = null;
        }

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot leave a null to invoke.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
	}
}
