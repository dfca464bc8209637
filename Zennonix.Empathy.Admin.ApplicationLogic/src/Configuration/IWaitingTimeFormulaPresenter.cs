/*
 * Presenter for waiting time formula templates: a base template plus group-specific ones, each
 * read, saved, reset and checked by group id.
 */
using System.Collections.Generic;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IWaitingTimeFormulaPresenter : IPresenter
    {
        IGroupRepository GroupRepository { get; set; }
        IEnumerable<IGroup> Groups { get; }
        string FormulaTemplate { get; }
        IEnumerable<TenantGroupspecificTemplate> FormulaGroupSpecificTemplates { get; }
        string CurrentTemplate { get; set; }
        int CurrentGroupId { get; set; }

        void SaveTemplate(string template, int groupId);
        void ResetTemplate(int groupId);
        void ReloadFormulaTemplates();
        string GetTemplate(int groupId);
        bool ExistsGroupspecificTemplate(int groupId);
        /// <summary>
        /// Takes no group id, unlike the other template checks.
        /// </summary>
        bool IsDefaultTemplate();
    }
}
