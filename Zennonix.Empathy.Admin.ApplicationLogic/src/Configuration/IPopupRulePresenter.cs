/*
 * Presenter for popup connect rules. It holds a settable current rule from Rules, reloads, saves
 * and deletes rules, and creates rules and default factors. Two lookups take a group hash or a
 * factor id and return a name string.
 */
using System.Collections.Generic;

using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IPopupRulePresenter : Ninject.Framework.WinForms.IPresenter
    {
        IEnumerable<PopupConnectRule> Rules { get; }
        PopupConnectRule CurrentRule { get; set; }

        IEnumerable<Group> Groups { get; }

        void ReloadRules(string filter);
        void DeleteRule();
        void SaveRule(bool addToList);

        int GetCurrentSelectedTenantId { get; }
        IEnumerable<PopupConnectFactor> Factors { get; }

        PopupConnectRule CreateRule();
        PopupConnectFactor CreateDefaultFactor(string name);

        string GetGroupName(string groupHash);
        string GetFactorName(int factorId);
    }
}
