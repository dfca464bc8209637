using System;
using System.Collections.Generic;

using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    /// <summary>
    /// Access to groups, with lookup by id, hash, name filter or tenant.
    /// </summary>
    public interface IGroupRepository
    {
        /// <summary>
        /// Liste aller bekannten Gruppen (es gibt keinen Filter)
        /// </summary>
        IEnumerable<IGroup> AllGroups { get; }

        /// <summary>
        /// Erzeugt eine neue Gruppe
        /// </summary>
        IGroup Create();

        /// <summary>
        /// Erzeugt eine Gruppe in einem bestimmten Mandanten
        /// </summary>
        IGroup Create(int tenantId);

        /// <summary>
        /// Lädt die gruppe anhand einer ihr ID
        /// </summary>
        IGroup GetById(int groupId);

        /// <summary>
        /// Lädt die gruppe anhand seines Hashwertes
        /// </summary>
        IGroup GetByHash(String groupHash);

        /// <summary>
        /// Sucht gruppen anhand von Filterkriterien
        /// </summary>
        IEnumerable<IGroup> Find(string nameContains, GroupSortedBy sortBy, bool sortDesc, int pageNum, int pageSize);

        /// <summary>
        /// Sucht gruppen anhand von Filterkriterien
        /// </summary>
        IEnumerable<IGroup> Find(string nameContains);

        /// <summary>
        /// Sucht gruppen eines Mandanten
        /// </summary>
        IEnumerable<IGroup> FindByTenantId(int tenantId);

        /// <summary>
        /// Speichert die Gruppe
        /// </summary>
        void Save(IGroup group);

        /// <summary>
        /// Löscht die Gruppe
        /// </summary>
        void Delete(IGroup group);

        /// <summary>
        /// Raised when groups are created, saved or deleted through this repository.
        /// </summary>
        event EventHandler<NotificationEventArgs> GroupsChanged;
    }
}
