/*
 * Caches the selected tenant's user-group mapping from the configuration service and answers
 * user-to-group and group-to-user lookups from it. The mapping loads in the constructor. A tenant,
 * user or group notification from the message bus clears it, and the next lookup reloads it. When
 * the service returns a null mapping, IsSupported becomes false and lookups return an empty list.
 * Lookups reload only while IsSupported is true, so after that point only a direct
 * RefreshUserGroupMapping call can load a mapping again.
 */
using System;
using System.Collections.Generic;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
	public class UserGroupRepository : IUserGroupRepository
	{
		private readonly IConfigurationService configurationService;
		private readonly ITenantRepository tenantRepository;

		/// <summary>
		/// Shared empty result returned while the mapping is unsupported.
		/// </summary>
		static readonly int[] emptyList = new int[0];

		private ClientUserGroupMapping userGroupMapping;
		
		public bool IsSupported { get; private set; }

		public UserGroupRepository(IConfigurationService configurationService, ITenantRepository tenantRepository)
		{
			this.configurationService = configurationService;
			this.tenantRepository = tenantRepository;
			RefreshUserGroupMapping(tenantRepository.SelectedTenantId);
		}

		public IList<int> GetUsersOfGroup(int groupId)
		{
			lock (this)
			{
				// Null here means a notification cleared the cache, so the mapping is reloaded for
				// whichever tenant is selected now.
				if (IsSupported && userGroupMapping == null)
				{
					RefreshUserGroupMapping(tenantRepository.SelectedTenantId);
				}
				if (!IsSupported)
				{
					return emptyList;
				}
				int[] users;
				if (!userGroupMapping.GroupUserList.TryGetValue(groupId, out users))
				{
					// An unknown group yields a new empty array, not null.
					users = new int[0];
				}
				return users;
			}
		}

		public IList<int> GetGroupsOfUser(int userId)
		{
			lock (this)
			{
				if (IsSupported && userGroupMapping == null)
				{
					RefreshUserGroupMapping(tenantRepository.SelectedTenantId);
				}
				if (!IsSupported)
				{
					return emptyList;
				}
				int[] groups;
				if (!userGroupMapping.UserGroupList.TryGetValue(userId, out groups))
				{
					groups = new int[0];
				}
				return groups;
			}
		}

		/// <summary>
		/// Public so callers can load the mapping for a specific tenant; this is also the only path
		/// that can set IsSupported back to true.
		/// </summary>
		public void RefreshUserGroupMapping(int tenantId)
		{
			userGroupMapping = configurationService.GetUserGroupMapping(tenantId);
			IsSupported = userGroupMapping != null;
		}

		/// <summary>
		/// Only drops the cache; the reload waits until the next lookup.
		/// </summary>
		private void Clear()
		{
			lock (this)
			{
				userGroupMapping = null;
			}
		}

		#region NotificationHandling

		[Subscribe("Tenant.Changed")]
		private void OnTenantChanged(object sender, EventArgs e)
		{
			Clear();
		}

		[Subscribe("Configuration.UserAdded")]
		[Subscribe("Configuration.UserUpdated")]
		private void OnUserUpdated(object sender, NotificationEventArgs e)
		{
			Clear();
		}

		/// <summary>
		/// Removal and group notifications arrive on a background thread. Because Clear takes the
		/// same lock as the lookups, a reset cannot interleave with a lookup in progress.
		/// </summary>
		[Subscribe("Configuration.UserRemoved", Thread = DeliveryThread.Background)]
		private void OnUserRemoved(object sender, NotificationEventArgs e)
		{
			Clear();
		}

		[Subscribe("Configuration.GroupUpdated", Thread = DeliveryThread.Background)]
		[Subscribe("Configuration.GroupAdded", Thread = DeliveryThread.Background)]
		private void OnGroupUpdated(object sender, NotificationEventArgs e)
		{
			Clear();
		}

		[Subscribe("Configuration.GroupRemoved", Thread = DeliveryThread.Background)]
		private void OnGroupRemoved(object sender, NotificationEventArgs e)
		{
			Clear();
		}

		#endregion
	}
}
