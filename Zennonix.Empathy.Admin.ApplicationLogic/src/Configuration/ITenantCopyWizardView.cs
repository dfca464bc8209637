/*
 * Copy wizard view shown modally over an owner window. It takes source and target tenants through
 * Set or a single tenant through Export, takes progress text through UpdateProgressLabel, and
 * holds a settable Exception in Ex.
 */
using System;
using System.Windows.Forms;

using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface ITenantCopyWizardView : Ninject.Framework.WinForms.IView
    {
        Exception Ex { get; set; }

        DialogResult ShowDialog(IWin32Window owner);

        void Set(Tenant sourceTenant, ITenant tenant);
        void Export(ITenant tenant);

        void UpdateProgressLabel(string text);
    }
}
