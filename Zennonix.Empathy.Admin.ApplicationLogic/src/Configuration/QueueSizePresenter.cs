/*
 * Reads and writes per-group queue sizes, stored as parameters of the tenant selected in
 * TenantRepository. Initialize loads the groups and caches every tenant parameter. GetQueueSize
 * reads from that cache, while SaveQueueSize writes through ConfigurationService and then reloads
 * the cache. The value -1 means no queue size: it is returned for a missing or unparseable
 * parameter, and saving it deletes the parameter. A "Tenant.Changed" message on the GUI thread
 * runs Initialize again and asks the view to refresh its groups.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    class QueueSizePresenter : PresenterBase<IQueueSizeEditorView>, IQueueSizePresenter
    {
        /// <summary>
        /// Group 7 maps to the parameter name "QueueSize_7".
        /// </summary>
        private const string tenantParameterNameFormat = "QueueSize_{0}";
        /// <summary>
        /// Filled by Initialize and again after every save; both lookups search only this cache.
        /// </summary>
        private IEnumerable<TenantParameter> tenantParameters;

        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        [Inject]
        public IGroupRepository GroupRepository { get; set; }

        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        public IEnumerable<IGroup> Groups { get; private set; }

        [Inject]
        public void Initialize()
        {
            LoadGroups();
            tenantParameters = ConfigurationService.GetTenantParameters(TenantRepository.SelectedTenantId);
        }

        #region IQueueSizePresenter Members

        public int GetQueueSize(int groupId)
        {
            string paramName = string.Format(tenantParameterNameFormat, groupId);
            TenantParameter param = tenantParameters.FirstOrDefault(p => p.Name == paramName);
            if (param == null)
            {
                return -1;
            }
            int value;
            // Text such as "12.5" fails invariant integer parsing and is reported as -1, the same
            // as a missing parameter.
            if (!Int32.TryParse(param.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return -1;
            }
            return value;
        }

        public void SaveQueueSize(int groupId, int queueSize)
        {
            string paramName = string.Format(tenantParameterNameFormat, groupId);
            TenantParameter param = tenantParameters.FirstOrDefault(p => p.Name == paramName);

            // Clearing a size that was never stored needs no service call.
            if (param == null && queueSize == -1)
            {
                return;
            }
            if (queueSize == -1)
            {
                // Reached only when param exists, because the case of no parameter together with
                // -1 has already returned.
                ConfigurationService.DeleteTenantParameter(param);
            }
            else
            {
                if (param == null)
                {
                    param = new TenantParameter
                                {
                                    TenantId = TenantRepository.SelectedTenantId,
                                    Name = paramName
                                };
                }
                // Stored as invariant-culture text, which matches the parsing in GetQueueSize.
                param.Value = queueSize.ToString(CultureInfo.InvariantCulture);
                ConfigurationService.SaveTenantParameter(param);
            }
            // Reloads so that later lookups see the parameter as the service now holds it, whether
            // saved or deleted.
            tenantParameters = ConfigurationService.GetTenantParameters(TenantRepository.SelectedTenantId);
        }

        private void LoadGroups()
        {
            Groups = GroupRepository.FindByTenantId(TenantRepository.SelectedTenantId);
        }

        #endregion

        [Subscribe("Tenant.Changed", Thread = DeliveryThread.GuiThread)]
        public void OnTenantChanged(object sender, EventArgs e)
        {
            // Initialize runs before the refresh so the view reads the groups and sizes of the new
            // tenant.
            Initialize();
            View.RefreshGroups();
        }
    }
}
