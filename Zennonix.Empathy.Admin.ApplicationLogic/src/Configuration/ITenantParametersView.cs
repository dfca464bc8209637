/*
 * Tenant parameter view that holds a reference to its presenter, shows plain and localized
 * parameter sequences in one call, and updates or resets a single ITenantParameter.
 */
using System.Collections.Generic;

using Zennonix.Empathy.Admin.Data.Configuration;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface ITenantParametersView
    {
        ITenantParametersPresenter Presenter { get; set; }

        void ShowParameters(IEnumerable<ITenantParameter> parameters, IEnumerable<ITenantParameter> localizedParameters);

        void UpdateParameter(ITenantParameter parameter);
        void ResetParameter(ITenantParameter parameter);
    }
}
