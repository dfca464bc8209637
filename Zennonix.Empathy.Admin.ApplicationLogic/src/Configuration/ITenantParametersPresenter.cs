/*
 * Tenant parameter presenter paired with ITenantParametersView, whose Presenter property refers
 * back to this type.
 */
using System;

using Zennonix.Empathy.Admin.Data.Configuration;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface ITenantParametersPresenter
    {
        ITenantParametersView View { get; set; }

        ITenant Tenant { get; set; }

        bool IsSuperUser { get; }

        void Save(ITenantParameter parameter);
        void Delete(ITenantParameter parameter);
        void CopyToAll();
        /// <summary>
        /// The parameter is an Action&lt;Action&gt;: a delegate that is itself handed an Action.
        /// </summary>
        void CheckHierarchy(Action<Action> longRunningAction);
    }
}
