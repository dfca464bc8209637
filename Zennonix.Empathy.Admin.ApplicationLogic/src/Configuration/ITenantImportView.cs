/*
 * Import view with a settable TargetTenant, modal display over an owner window, a read-only
 * Exception in Ex, a settable ProgressLabel and a locale text lookup by key.
 */
using System;
using System.Windows.Forms;

using Zennonix.Empathy.Admin.Data.Configuration;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface ITenantImportView : Ninject.Framework.WinForms.IView
    {
        ITenant TargetTenant { get; set; }

        DialogResult ShowDialog(IWin32Window owner);

        Exception Ex { get; }

        string ProgressLabel { get; set; }

        string GetLocaleText(string key);
    }
}
