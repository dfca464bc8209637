/*
 * License manager contracts. The presenter works on a settable TenantId, reads and writes named
 * base parameters as strings, validates the license as a whole or one feature signature, and adds,
 * lists and removes features. The view has one UpdateLicenses method.
 */
using System.Collections.Generic;

using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface ILicenseManagerPresenter : Ninject.Framework.WinForms.IPresenter
    {
        int TenantId { get; set; }

        string GetBaseParameter(string name);
        void SetBaseParameter(string name, string value);

        void Clear();
        bool ValidateLicense();
        LicenseType ValidateFeature(string signature);
        List<TenantParameter> GetFeatures();
        void AddFeature(string name, string signature);
        bool RemoveLicense(LicenseType type);
    }

    public interface ILicenseManagerView : Ninject.Framework.WinForms.IView
    {
        void UpdateLicenses();
    }
}
