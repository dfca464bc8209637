/*
 * Declares the paired presenter and view contracts for editing agendas. The presenter holds one
 * Agenda that callers can set, next to read-only sequences of groups, tenant agendas and the
 * current agenda's group ids, and offers reload, create, save and delete operations. The view
 * exposes refresh methods for the whole view, the agendas and the groups.
 */
using System.Collections.Generic;

using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IAgendaEditorPresenter : Ninject.Framework.WinForms.IPresenter
    {
        IGroupRepository GroupRepository { get; }
        ITenantRepository TenantRepository { get; }

        IEnumerable<IGroup> Groups { get; }
        Agenda CurrentAgenda { get; set; }
        IEnumerable<int> CurrentAgendaGroupIds { get; }
        IEnumerable<Agenda> TenantAgendas { get; }
        string NewAgendaItemText { get; }

        void ReloadAgendas();
        void ReloadGroups();

        void CreateAgenda();
        void SaveAgenda();
        void DeleteAgenda();

        /// <summary>
        /// Takes the selected group ids as an int array, while CurrentAgendaGroupIds exposes ids as
        /// a read-only sequence.
        /// </summary>
        void UpdateAgendaGroups(int[] selectedGroupIds);
    }

    public interface IAgendaEditorView : Ninject.Framework.WinForms.IView
    {
        void RefreshView();
        void UpdateAgendas();
        void UpdateGroups();
    }
}
