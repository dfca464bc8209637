/*
 * Lists tenants for selection, sorted by name, and narrows the list by a case-insensitive
 * substring typed by the user.
 */
using System;
using System.Linq;
using Ninject.Framework.WinForms;
using Ninject.Core;
using Zennonix.Empathy.Admin.Data.Configuration;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public class SelectTenantPresenter : PresenterBase<ISelectTenantView>, ISelectTenantPresenter
    {
        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        protected override void OnViewConnected(ISelectTenantView view)
        {
            base.OnViewConnected(view);
            // An empty filter shows every tenant when the view first connects.
            UpdateFilter("");
        }

        public void UpdateFilter(string filter)
        {
            var tenants = TenantRepository.AllTenants;
            if (!string.IsNullOrEmpty(filter))
            {
                // A tenant matches if the filter occurs anywhere in its name, description, address
                // or contact, ignoring case; the null checks skip fields that are not set. For
                // example, "ber" matches a tenant named "Berlin".
                tenants = tenants.Where(t => t.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0 || (t.Description != null && t.Description.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0) || (t.Address != null && t.Address.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0) || (t.Contact != null && t.Contact.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0));
            }
            // Sorting is applied after filtering, so the view always receives name order.
            View.Initialize(tenants.OrderBy(t => t.Name));
        }
    }
}
