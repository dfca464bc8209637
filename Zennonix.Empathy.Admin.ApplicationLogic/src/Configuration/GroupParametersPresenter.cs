/*
 * Builds and edits per-group parameter values for a tenant. Parameter definitions are read once
 * from an embedded XML resource into a static list that every instance shares. UpdateParameters
 * fetches the tenant's stored parameters and picks a value for each definition: first a group
 * override named key plus "_" plus the group hash, then the tenant-wide value, then the definition
 * default. Save stores modified parameters under the group-suffixed name. Delete removes the
 * override, shows the fallback value again and resets the object to an unsaved record. Delete
 * reads the snapshot taken by UpdateParameters, so UpdateParameters has to run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Ninject.Core;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.SecurityClient;
using SoldeNex.Net.SRS;
using Zennonix.Empathy.Admin.Data.Configuration;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    /// <summary>
    /// Presents the logic about the tenant parameters
    /// </summary>
    public class GroupParametersPresenter : IGroupParametersPresenter
    {
        /// <summary>
        /// Snapshot of the tenant's stored parameters taken by UpdateParameters. Delete looks up
        /// fallback values in it.
        /// </summary>
        private IEnumerable<TenantParameter> tenantParameters;
        /// <summary>
        /// Loaded by the static initializer the first time the type is used. Empty when the
        /// resource is missing.
        /// </summary>
        private static readonly IEnumerable<TenantParameterDefinition> parameterDefinitions = ReadParameterDefinitions();

        /// <summary>
        /// Gets or sets the tenant currently being edited
        /// </summary>
        public ITenant Tenant { get; set; }

        /// <summary>
        /// Gets or sets the tenant's parameter view
        /// </summary>
        public ITenantParametersView View { get; set; }

        public IGroup CurrentGroup { get; set; }

        /// <summary>
        /// Gets if the logged in user is a super user
        /// </summary>
        public bool IsSuperUser
        {
            get { return this.CurrentAccess.IsSuperUser; }
        }
        #region Injectable properties

        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        [Inject]
        public IGroupRepository GroupRepository { get; set; }
        
        [Inject]
        public Admin.Framework.IUserInteraction UserInteraction { get; set; }
        #endregion 

        /// <summary>
        /// Saves a parameter
        /// </summary>
        public void Save(ITenantParameter parameter)
        {
            // Unmodified parameters cause neither a service call nor a view update.
            if (parameter.IsModified)
            {
                // Group overrides are stored as tenant parameters whose names carry the group hash
                // as a suffix. For example, key "Timeout" with hash "ab12" is saved as
                // "Timeout_ab12", and saving again does not add a second suffix. With no current
                // group, the parameter is saved under its plain name.
                if (this.CurrentGroup != null && !parameter.Name.EndsWith("_" + this.CurrentGroup.Hash))
                {
                    parameter.Name = parameter.Name + "_" + this.CurrentGroup.Hash;
                }
                this.ConfigurationService.SaveTenantParameter(parameter.Parameter);
                this.View.UpdateParameter(parameter);
            }
        }

        /// <summary>
        /// Deletes a parameter
        /// </summary>
        public void Delete(ITenantParameter parameter)
        {
            // The definition key is the name without the suffix, so this finds the tenant-wide
            // value to fall back to, or the default when there is none.
            var parameterName = parameter.Definition.Key;
            var tenantParameter = this.tenantParameters.FirstOrDefault(p => p.Name == parameterName);
            parameter.Value = tenantParameter != null ? tenantParameter.Value : parameter.Definition.DefaultValue;
            ((EmpathyTenantParameter)parameter).IsModified = false;
            this.View.ResetParameter(parameter);
            // Removes the stored group record after the view is reset. Name and Id are then set
            // back to the plain key and 0, so the object stands for a new record and a later Save
            // adds the suffix again.
            this.ConfigurationService.DeleteTenantParameter(parameter.Parameter);
            parameter.Parameter.Name = parameterName;
            parameter.Parameter.Id = 0;
        }

        public void CopyToAll()
        {
        }

        public void CheckHierarchy(Action<Action> longRunningAction)
        {
        }

        /// <summary>
        /// Gets all the current parameters
        /// </summary>
        public void UpdateParameters()
        {
            // Both lists start empty, so with no tenant or no group selected the view is given
            // empty lists.
            var tenantParameterList = new List<ITenantParameter>();
            var groupParameterList = new List<ITenantParameter>();
            if (this.Tenant != null && this.CurrentGroup != null)
            {
                // ToArray fixes the snapshot, so the repeated lookups below do not call the
                // service again.
                this.tenantParameters = this.ConfigurationService.GetTenantParameters(this.Tenant.Id).ToArray();

                foreach (var def in parameterDefinitions)
                {
                    // Integration definitions have no stored value and are wrapped with a null
                    // parameter.
                    if (def.Type == TenantParameterType.Integrations)
                    {
                        /* Handle Integrations */
                        groupParameterList.Add(new EmpathyTenantParameter(null, def));
                    }
                    else
                    {
                        var key = def.Key;

                        // Example: for key "Timeout" and hash "ab12", "Timeout_ab12" is tried
                        // first. If that is missing, "Timeout" is tried, and then the definition's
                        // DefaultValue is used.
                        var groupParameter = this.tenantParameters.FirstOrDefault(p => p.Name == key + "_" + this.CurrentGroup.Hash);
                        if (groupParameter == null)
                        {
                            var tenantParameter = this.tenantParameters.FirstOrDefault(p => p.Name == key);
                            var value = tenantParameter != null ? tenantParameter.Value : def.DefaultValue;

                            // The fallback record is new and carries the plain name. It becomes a
                            // group override only when it is modified and saved.
                            groupParameter = new TenantParameter()
                            {
                                TenantId = this.Tenant.Id,
                                Name = key,
                                Value = value
                            };
                        }
                        groupParameterList.Add(new EmpathyTenantParameter(groupParameter, def));

                    }
                }
            }
            this.View.ShowParameters(groupParameterList, tenantParameterList);

        }

        private static IEnumerable<TenantParameterDefinition> ReadParameterDefinitions()
        {
            // The resource name, including its space, has to match exactly. The stream is null
            // when no such resource exists.
            using (var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Zennonix.Empathy.Admin.ApplicationLogic.Group Parameters.xml"))
            {
                if (stream == null)
                {
                    return new TenantParameterDefinition[0];
                }
                // The XML has to deserialize as an array of definitions. Any exception here
                // surfaces as a TypeInitializationException the first time the class is used.
                var serializer = new XmlSerializer(typeof(TenantParameterDefinition[]));
                return (TenantParameterDefinition[])serializer.Deserialize(stream);
            }
        }
    }
}
