/*
 * Declares the user store that admin logic works against. It covers lookups by id or by name,
 * counts and paged searches filtered by name text and group ids, creating, saving (optionally into
 * a given tenant) and deleting users. Its event reports users added, updated or removed elsewhere.
 */
using System;
using System.Collections.Generic;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Admin.Data.Security;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.SecurityClient;
using UserSortBy = Zennonix.Empathy.Services.SecurityClient.UserSortBy;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    public interface IUserRepository
    {
        /// <summary>
        /// In UserRepository this is raised on the message broker's background thread after the
        /// cache has been updated.
        /// </summary>
        event EventHandler<NotificationEventArgs> UsersChanged;
        IUser Create();
        IUser Get(int userId);
        IUser Get(string userName);
        IEnumerable<IUser> AllUsersFromAllTenants { get; }
        IEnumerable<IUser> AllUsers { get; }
        IUser GetAllTenantUsers(string userName);
        int GetCount(string nameContains);
        int GetCountFromGroups(string nameContains, int[] groups);
        IEnumerable<IUser> Find(string nameContains, UserSortBy sortBy, bool sortDesc, int pageNum, int pageSize, int[] groups);
        void Save(IUser user);
        void SaveUserToTenant(IUser user, int tenantId);        
        void Delete(IUser user);
    }
}
