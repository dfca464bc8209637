/*
 * Theme switcher presenter: ThemeTenants as ITenant values, screenshot links as nested
 * dictionaries keyed by int, a read-only current tenant, save and update calls, and a bool
 * NeedsThemeUpdate check.
 */
using System.Collections.Generic;

using Zennonix.Empathy.Admin.Data.Configuration;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IThemeSwitcherPresenter : Ninject.Framework.WinForms.IPresenter
    {
        IEnumerable<ITenant> ThemeTenants { get; }
        Dictionary<int, Dictionary<int, string>> ScreenshotLinks { get; }
        ITenant CurrentTenant { get; }

        void SaveTenant();

        void UpdateThemeTenants();
        bool NeedsThemeUpdate();
    }
}
