/*
 * Presents one tenant's configuration parameters for editing. Definitions are read once from an
 * embedded XML resource and matched against the values stored for the tenant, and a definition's
 * default fills any gap. The view receives a general list and a separate list of per-language
 * variants. Setting Tenant triggers the reload, so View and ConfigurationService must be set
 * before Tenant. Save and Delete write single parameters and refresh monitoring. CopyToAll pushes
 * this tenant's two Insight URL values to other active tenants after a confirmation, and
 * CheckHierarchy runs monitoring hierarchy checks through a caller-supplied wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using Ninject.Core;
using Zennonix.Empathy.Admin.ApplicationLogic.EnterpriseInsight;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Data;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using ConfigurationClient = Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public class TenantParametersPresenter : ITenantParametersPresenter
    {
        /// <summary>
        /// Static, so it is loaded once per process when the type is first used. If deserialization
        /// throws here, it surfaces as a TypeInitializationException on first use of the class.
        /// </summary>
        private static readonly IEnumerable<TenantParameterDefinition> parameterDefinitions = ReadParameterDefinitions();

        private ITenant tenant;

        public ITenant Tenant
        {
            get { return tenant; }
            set
            {
                // The field is assigned before Update runs because Update reads it. Assigning null
                // still calls Update, and the view then receives two empty lists.
                tenant = value;
                Update();
            }
        }

        public ITenantParametersView View { get; set; }

        public bool IsSuperUser
        {
            get { return CurrentAccess.IsSuperUser; }
        }

        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        [Inject]
        public IMonitoringRepository MonitoringRepository { get; set; }

        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        [Inject]
        public IUserInteraction UserInteraction { get; set; }

        /// <summary>
        /// Rebuilds both lists from the service on every call, so unsaved edits the view holds are
        /// replaced by the stored values.
        /// </summary>
        private void Update()
        {
            var languageParameters = new List<ITenantParameter>();
            var parameters = new List<ITenantParameter>();
            if (tenant != null)
            {
                // Materialized once because the stored values are searched several times per
                // definition.
                var values = ConfigurationService.GetTenantParameters(tenant.Id).ToArray();
                foreach (var definition in parameterDefinitions)
                {
                    var key = definition.Key;
                    // If the service returns duplicate names, the first match wins.
                    var parameter = values.FirstOrDefault(p => p.Name == key);
                    if (parameter == null)
                    {
                        // A missing value becomes an unsaved parameter that carries the
                        // definition's default.
                        parameter = new ConfigurationClient.TenantParameter {TenantId = tenant.Id, Name = key, Value = definition.DefaultValue};
                    }
                    parameters.Add(new EmpathyTenantParameter(parameter, definition));

                    // Look for Language-based parameters
                    if (definition.Type == TenantParameterType.MultiLanguage)
                    {
                        // The base entry is inserted at the front while its variants are appended
                        // at the end. With definitions A then B the list becomes [B, A, A_en,
                        // A_nl, B_en, B_nl].
                        languageParameters.Insert(0, new EmpathyTenantParameter(parameter, definition));

                        // List Language-based parameters, both declared and missing
                        var withLocalisedDefinition = values.Where(p => p.Name.StartsWith(key) &&
                                                                        (p.Name.EndsWith("_en",
                                                                            StringComparison.OrdinalIgnoreCase) ||
                                                                         p.Name.EndsWith("_nl",
                                                                             StringComparison.OrdinalIgnoreCase)))
                            .ToList();

                        var found = new List<string>();
                        if (withLocalisedDefinition.Count > 0)
                        {
                            foreach (var localisedParameter in withLocalisedDefinition)
                            {
                                languageParameters.Add(new EmpathyTenantParameter(localisedParameter, definition));
                                found.Add(localisedParameter.Name);
                            }
                        }
                        // A language with no stored variant gets an empty placeholder, so the view
                        // always offers both _en and _nl for every multi-language definition.
                        if (found.All(s => !s.Equals(key + "_en")))
                        {
                            var extraParameter = new ConfigurationClient.TenantParameter {TenantId = tenant.Id, Name = key + "_en", Value = ""};
                            languageParameters.Add(new EmpathyTenantParameter(extraParameter, definition));
                        }
                        if (found.All(s => !s.Equals(key + "_nl")))
                        {
                            var extraParameter = new ConfigurationClient.TenantParameter {TenantId = tenant.Id, Name = key + "_nl", Value = ""};
                            languageParameters.Add(new EmpathyTenantParameter(extraParameter, definition));
                        }
                    }
                }
            }
            // Called even when no tenant is set, which clears the view.
            View.ShowParameters(parameters, languageParameters);
        }

        public void Save(ITenantParameter parameter)
        {
            // Unmodified parameters are skipped entirely. Otherwise the order is store, update the
            // view, then refresh monitoring.
            if (parameter.IsModified)
            {
                ConfigurationService.SaveTenantParameter(parameter.Parameter);
                View.UpdateParameter(parameter);
                MonitoringRepository.Refresh(parameter.Parameter);
            }
        }

        public void Delete(ITenantParameter parameter)
        {
            // Unlike Save, there is no IsModified check, so the delete call is always sent.
            ConfigurationService.DeleteTenantParameter(parameter.Parameter);
            MonitoringRepository.Refresh(parameter.Parameter);
            // Shown again as stored: the deleted parameter with its default, to be saved anew.
            Update();
        }

        public void CopyToAll()
        {
            // Reads the stored values from the service rather than from the view, so unsaved edits
            // are not copied. A parameter this tenant lacks is copied as an empty string.
            var eiUrlParameters = ConfigurationService.GetTenantParameters(Tenant.Id);
            var webServiceUrl = "";
            var empathyUrl = "";
            foreach (var parameter in eiUrlParameters)
            {
                if (parameter.Name == "InsightUrl")
                {
                    webServiceUrl = parameter.Value;
                }
                else if (parameter.Name == "InsightEmpathyUrl")
                {
                    empathyUrl = parameter.Value;
                }
            }

            var changedParameters = new List<ConfigurationClient.TenantParameter>();
            var first = 0;
            var col = 0;
            var message = new StringBuilder();
            message.AppendFormat("WebService URL: {0}\r\n", webServiceUrl);
            message.AppendFormat("Empathy URL:       {0}\r\n", empathyUrl);
            message.Append("\r\n");
            // Excludes the current tenant and inactive tenants. Alphabetical order only shapes the
            // confirmation text.
            foreach (var targetTenant in TenantRepository.AllTenants.Where(t => t.Id != Tenant.Id && t.State == ConfigurationClient.ObjectState.Active).OrderBy(t => t.Name))
            {
                var changed = false;
                var parameters = ConfigurationService.GetTenantParameters(targetTenant.Id);
                // Only parameters that a target already stores are changed. A target that lacks
                // one does not get it created.
                foreach (var parameter in parameters)
                {
                    if (parameter.Name == "InsightUrl")
                    {
                        if (parameter.Value != webServiceUrl)
                        {
                            parameter.Value = webServiceUrl;
                            changedParameters.Add(parameter);
                            changed = true;
                        }
                    }
                    else if (parameter.Name == "InsightEmpathyUrl")
                    {
                        if (parameter.Value != empathyUrl)
                        {
                            parameter.Value = empathyUrl;
                            changedParameters.Add(parameter);
                            changed = true;
                        }
                    }
                }
                if (changed)
                {
                    // The post-increment puts a comma before every name except the first.
                    if (first++ > 0)
                    {
                        message.Append(", ");
                    }
                    // col counts only the characters of names on the current line. With col 75 and
                    // a 6-character name, 81 >= 80, so a new line starts and col becomes 6.
                    if (col + targetTenant.Name.Length >= 80)
                    {
                        message.Append("\r\n");
                        col = 0;
                    }
                    col += targetTenant.Name.Length;
                    message.AppendFormat("{0}", targetTenant.Name);
                }
            }
            // Nothing is saved until the user confirms. The dialog appears even when no tenant
            // needs a change.
            if (UserInteraction.Confirm("CustomMessage", "EI URL Copy to all tenants", "Copy tenant parameters to ALL active tenants.", message.ToString()))
            {
                foreach (var parameter in changedParameters)
                {
                    ConfigurationService.SaveTenantParameter(parameter);
                }
                UserInteraction.Notify("CustomMessage", "EI URL Copy to all tenants", "Updated ALL active tenants", "");
            }
        }

        /// <summary>
        /// longRunningAction must run the action before it returns, because hierarchyText and
        /// result are read right after each call.
        /// </summary>
        public void CheckHierarchy(Action<Action> longRunningAction)
        {
            var config = MonitoringRepository.GetConfiguration(Tenant);
            string hierarchyText = null;
            // The validation's return value, if any, is not used; the call is made only for its
            // effect.
            longRunningAction(() => MonitoringRepository.ValidateHierarchy(config));
            longRunningAction(() => hierarchyText = MonitoringRepository.ViewHierarchy(config));
            UserInteraction.ShowLogInfo("CustomMessage", hierarchyText, "Empathy", "Current Hierarchy in EI", "");
            if (UserInteraction.Confirm("CustomMessage", "Empathy", "Do you want to cleanup the Hierarchy ?", ""))
            {
                string result = null;
                longRunningAction(() => result = MonitoringRepository.CleanupHierarchy(config, false));
                UserInteraction.ShowLogInfo("CustomMessage", result, "Empathy", "Hierarchy after cleanup", "");
            }
        }

        private static IEnumerable<TenantParameterDefinition> ReadParameterDefinitions()
        {
            // Without the resource, an empty array is returned, so the presenter shows no
            // parameters instead of failing.
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Zennonix.Empathy.Admin.ApplicationLogic.Tenant Parameters.xml"))
            {
                if (stream == null)
                {
                    return new TenantParameterDefinition[] {};
                }
                var serializer = new XmlSerializer(typeof (TenantParameterDefinition[]));
                return (TenantParameterDefinition[])serializer.Deserialize(stream);
            }
        }
    }
}
