/*
 * Keeps the agenda editor's state for the selected tenant: the agenda being edited, the tenant's
 * agendas and its groups. Creates, saves, deletes and group assignments go to the configuration
 * service. CreateAgenda only builds an unsaved agenda in memory with localized default texts, and
 * SaveAgenda is what stores it. Initialize runs after injection and subscribes to GroupsChanged on
 * the group repository, so group changes reload Groups and refresh the view. A tenant change drops
 * the current agenda. Group assignments are sent as additions and removals computed against the
 * assignment the service currently holds.
 */
using System;
using System.Collections.Generic;
using Ninject.Core;
using Ninject.Framework.WinForms;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Agenda = Zennonix.Empathy.Services.ConfigurationClient.Agenda;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    /// <summary>
    /// Presents the logic about the agenda editor
    /// </summary>
    public class AgendaEditorPresenter : PresenterBase<IAgendaEditorView>, IAgendaEditorPresenter
    {
        #region Injectable properties

        [Inject]
        public IGroupRepository GroupRepository { get; set; }

        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        [Inject]
        public Admin.Framework.IUserInteraction UserInteraction { get; set; }

        [Inject]
        public Admin.Framework.ILocalizationService LocalizationService { get; set; }
        #endregion

        /// <summary>
        /// Gets the groups of the selected tenant
        /// </summary>
        public IEnumerable<IGroup> Groups { get; private set; }

        /// <summary>
        /// Gets all the agendas of the selected tenant
        /// </summary>
        public IEnumerable<Agenda> TenantAgendas { get; private set; }

        /// <summary>
        /// Gets or sets the current agenda in the editor
        /// </summary>
        public Agenda CurrentAgenda { get; set; }

        /// <summary>
        /// Gets the group Ids of the current agenda
        /// </summary>
        public IEnumerable<int> CurrentAgendaGroupIds
        {
            // The service is asked again on every read, with nothing cached. With no current
            // agenda an empty array is returned, so callers can enumerate the result without
            // checking for null.
            get { return this.CurrentAgenda != null ? this.ConfigurationService.GetAgendaGroupIds(this.CurrentAgenda.Id) : new int[0]; }
        }

        /// <summary>
        /// Gets the text of a new agenda item
        /// </summary>
        public string NewAgendaItemText
        {
            get { return this.LocalizationService.GetText("NewAgendaItemName") ; }
        }
        #region Public Methods

        /// <summary>
        /// Marked for injection, so it runs once the injected properties are set and
        /// GroupRepository is available to subscribe to.
        /// </summary>
        [Inject]
        public void Initialize()
        {
            GroupRepository.GroupsChanged += new EventHandler<NotificationEventArgs>(GroupRepository_GroupsChanged);
        }

        public void CreateAgenda()
        {
            // The agenda exists only in memory until SaveAgenda is called, and no Id is assigned
            // here. It starts with a single item that uses the localized new item text.
            this.CurrentAgenda = new Agenda()
            {
                TenantId = this.TenantRepository.SelectedTenantId,
                Name = LocalizationService.GetText("NewAgendaName"),
                Title = LocalizationService.GetText("NewAgendaTitle"),
                Items = new[] { NewAgendaItemText }
            };
        }

        public void SaveAgenda()
        {
            // Does nothing when no agenda is being edited.
            if (CurrentAgenda != null)
            {
                this.ConfigurationService.SaveAgenda(this.CurrentAgenda);
            }
        }

        public void DeleteAgenda()
        {
            if (CurrentAgenda != null)
            {
                this.ConfigurationService.DeleteAgenda(this.CurrentAgenda);
            }
            // Cleared even when nothing was deleted, so the editor ends up empty either way.
            this.CurrentAgenda = null;
        }

        /// <summary>
        /// Sends only the changes. For example, with stored groups {1,2,3} and selected {2,4,4},
        /// added is {4}, because the repeated 4 is skipped by the added.Contains check. Removed is
        /// {1,3}, and group 2 is not sent because it is unchanged. The selected array is enumerated
        /// directly, so it must not be null.
        /// </summary>
        public void UpdateAgendaGroups(int[] selectedGroupIds)
        {
            if (CurrentAgenda == null)
            {
                return;
            }
            // Only the difference to the stored assignment is sent.
            var storedGroupIds = new List<int>(this.CurrentAgendaGroupIds);
            var added = new List<int>();
            foreach (var groupId in selectedGroupIds)
            {
                if (!storedGroupIds.Contains(groupId) && !added.Contains(groupId))
                {
                    added.Add(groupId);
                }
            }
            // Removed groups are the stored ones that no longer appear anywhere in the selection.
            var removed = storedGroupIds.FindAll(groupId => Array.IndexOf(selectedGroupIds, groupId) < 0);
            this.ConfigurationService.SaveAgendaGroups(this.CurrentAgenda.Id, added.ToArray(), removed.ToArray());
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Groups are reloaded before the view is told to update, so the view reads the fresh list.
        /// </summary>
        void GroupRepository_GroupsChanged(object sender, NotificationEventArgs e)
        {
            this.ReloadGroups();
            this.View.UpdateGroups();
        }

        /// <summary>
        /// The subscription delivers this on a background thread. CurrentAgenda is cleared before
        /// the refresh so the view never shows an agenda from the previous tenant.
        /// </summary>
        [Subscribe("Tenant.Changed", Thread=DeliveryThread.Background)]
        public void OnTenantChanged(object sender, EventArgs e)
        {
            this.CurrentAgenda = null;
            this.View.RefreshView();
        }

        public void ReloadAgendas()
        {
            // Replaces the whole list for the currently selected tenant. A tenant change does not
            // call this by itself.
            this.TenantAgendas = ConfigurationService.GetAgendas(TenantRepository.SelectedTenantId);
        }

        public void ReloadGroups()
        {
            // Copying into a list turns the repository result into a fixed snapshot, so Groups
            // does not change until the next reload.
            var groups = new List<IGroup>();
            groups.AddRange(this.GroupRepository.FindByTenantId(this.TenantRepository.SelectedTenantId));
            this.Groups = groups;
        }
        #endregion
    }
}
