/*
 * Tenant picker view that is filled with ITenant values through Initialize, is shown modally and
 * exposes SelectedTenant.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using Zennonix.Empathy.Admin.Data.Configuration;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface ISelectTenantView : Ninject.Framework.WinForms.IView
    {
        ITenant SelectedTenant { get; }

        DialogResult ShowDialog();

        void Initialize(IEnumerable<ITenant> tenants);
    }
}
