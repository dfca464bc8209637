/*
 * Backs a group editor in an admin UI: a member list that tracks additions and removals against a
 * stored snapshot, and a presenter that loads the selected tenant's groups, tenant parameters and
 * routings and edits group membership. The presenter loads all of this when initialized and again
 * when the tenant changes, and checks Enterprise Insight support on a thread-pool thread.
 * Membership changes write group mappings through the configuration service at once for saved
 * groups, or after the first save for new ones, and each change is synchronized to the monitoring
 * repository. Selecting or saving a group takes a snapshot string of its settings, which
 * GroupConfigurationChanged compares against.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using log4net;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.ApplicationLogic.EnterpriseInsight;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Data.Security;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Routing = Zennonix.Empathy.Services.ConfigurationClient.Routing;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
	/// <summary>
	/// The list itself holds the current members and storedUsers holds the last committed array, so
	/// the difference between the two gives the pending changes.
	/// </summary>
	public class GroupUserCollection : List<IUser>, IUserCollection
	{
		private readonly IGroup owner;
        private IUser[] storedUsers;

		public int[] AddedUsers
		{
			get
			{
				List<int> addedUsers = new List<int>();
				foreach (IUser user in this)
				{
					// Example: a snapshot of {A, B} and a list of {B, C} give AddedUsers [C.Id]
					// and RemovedUsers [A.Id].
					if (Array.IndexOf(storedUsers, user) < 0)
					{
						addedUsers.Add(user.Id);
					}
				}
				// Returns null instead of an empty array when nothing was added; RemovedUsers does
				// the same.
				return addedUsers.Count == 0 ? null : addedUsers.ToArray();
			}
		}

		public int[] RemovedUsers
		{
			get
			{
				List<int> removedUsers = new List<int>();
				foreach (IUser user in storedUsers)
				{
					if (!base.Contains(user))
					{
						removedUsers.Add(user.Id);
					}
				}
				return removedUsers.Count == 0 ? null : removedUsers.ToArray();
			}
		}

		public GroupUserCollection(IGroup owner, IUser[] users)
		{
			this.owner = owner;
			this.storedUsers = users;
			// The snapshot is the caller's array itself, so both views start with the same
			// members.
			AddRange(users);
		}

		/// <summary>
		/// Matches by Id, unlike the inherited Contains(IUser).
		/// </summary>
		public bool Contains(int userId)
		{
			foreach (IUser user in this)
			{
				if (user.Id == userId)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Only calls through IUserCollection mark the owner as modified; calling Add on the class
		/// itself reaches List.Add directly.
		/// </summary>
		void IUserCollection.Add(IUser user)
		{
			Add(user);
			owner.SetAsModified();
		}

		/// <summary>
		/// Removes only the first member with this Id, and returns at once so the loop never steps
		/// its enumerator after the list was changed.
		/// </summary>
		public bool Remove(int userId)
		{
			foreach (IUser user in this)
			{
				if (user.Id == userId)
				{
					Remove(user);
					owner.SetAsModified();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The owner is marked as modified only when the user was actually in the list.
		/// </summary>
		bool IUserCollection.Remove(IUser user)
		{
			if (Remove(user))
			{
			    owner.SetAsModified();
				return true;	
			}
			return false;
		}

		/// <summary>
		/// After this, AddedUsers and RemovedUsers return null until the list changes again.
		/// </summary>
		public void CommitChanges()
		{
			this.storedUsers = ToArray();
		}
	}

	public class GroupEditorPresenter : PresenterBase<IGroupEditorView>, IGroupEditorPresenter
	{
		private List<IGroup> groups;
		private IGroup currentGroup;
		/// <summary>
		/// Baseline built by CreateGroupConfiguration; member changes are not part of it.
		/// </summary>
		private string groupConfiguration;
		private List<Routing> routings;
		private IEnumerable<TenantParameter> tenantParameters;

		[Inject]
		public IGroupRepository GroupRepository { get; set; }

		[Inject]
		public IUserRepository UserRepository { get; set; }

		[Inject]
		public ICurrentAccess CurrentAccess { get; set; }

		[Inject]
		public ILocalizationService LocalizationService { get; set; }

		[Inject]
		public IConfigurationService ConfigurationService { get; set; }

		[Inject]
		public ITenantRepository TenantRepository { get; set; }

		[Inject]
		public IMonitoringRepository MonitoringRepository { get; set; }

		[Inject]
		public IExceptionHandler ExceptionHandler { get; set; }

		[Inject]
		public IUserInteraction UserInteraction { get; set; }

		/// <summary>
		/// Written by the thread-pool check, so it stays false until that check finishes.
		/// </summary>
		public bool SupportsEnterpriseInsight { get; private set; }


		public IEnumerable<IGroup> Groups
		{
			get { return groups; }
		}

		public IGroup CurrentGroup
		{
			get { return currentGroup; }
			set
			{
				currentGroup = value;
				// Selecting a group resets the baseline, so a newly selected group never reads as
				// changed.
				groupConfiguration = CreateGroupConfiguration();
			}
		}

		public bool GroupConfigurationChanged
		{
			// Example: editing InsightLocation makes this true until SaveGroup or a new selection
			// resets the baseline.
			get { return groupConfiguration != CreateGroupConfiguration(); }
		}

		public IEnumerable<IUser> AllUsers
		{
			get { return UserRepository.AllUsers; }
		}

		public IEnumerable<Routing> Routings
		{
			get { return routings; }
		}

		public event EventHandler<NotificationEventArgs> GroupsChanged;

		[Inject]
		public void Initialize(ILocalizationService localizationService)
		{
			// Loads synchronously, then queues the Enterprise Insight check so it does not block
			// initialization.
			ReloadGroups(string.Empty);
			ReloadTenantParameters();
			ReloadRoutings();
			ThreadPool.QueueUserWorkItem(ValidateSupportForEnterpriseInsight);
			GroupRepository.GroupsChanged += GroupRepository_GroupsChanged;
		}

		[Subscribe("Tenant.Changed", Thread = DeliveryThread.Background)]
		public void OnTenantChanged(object sender, EventArgs e)
	    {
	        // Clearing the selection first also empties the baseline before the new tenant's data
	        // is loaded.
	        CurrentGroup = null;
            ReloadGroups(String.Empty);
            ReloadTenantParameters();
            ReloadRoutings();
            ThreadPool.QueueUserWorkItem(ValidateSupportForEnterpriseInsight);
            View.UpdateGroups();
        }

		private void ReloadTenantParameters()
		{
			tenantParameters = ConfigurationService.GetTenantParameters(TenantRepository.SelectedTenantId);
		}

		private void ReloadRoutings()
		{
			IEnumerable<Routing> loadedRoutings = ConfigurationService.GetRoutings(new RoutingQuery { TenantId = TenantRepository.SelectedTenantId });
			// A null result from the service is treated as no routings.
			routings = (loadedRoutings ?? new Routing[] { }).ToList();
			// Sorts by name with the invariant culture, so the order does not depend on the user's
			// locale.
			routings.Sort((a, b) => string.Compare(a.Name, b.Name, CultureInfo.InvariantCulture, CompareOptions.None));
		}

		private void ValidateSupportForEnterpriseInsight(object state)
		{
			try
			{
				// Users are cached only when the tenant's hierarchy validates.
				TenantConfiguration configuration = MonitoringRepository.GetConfiguration(TenantRepository.SelectedTenant);
				SupportsEnterpriseInsight = MonitoringRepository.ValidateHierarchy(configuration);
			    if (SupportsEnterpriseInsight)
			    {
			        MonitoringRepository.CacheUsers(TenantRepository.SelectedTenant);
			    }

			}
			catch
			{
				// Any failure in reading the configuration, validating or caching turns support off,
				// which makes SynchronizeUsers do nothing.
				SupportsEnterpriseInsight = false;
			}
		}

        private void GroupRepository_GroupsChanged(object sender, NotificationEventArgs e)
        {
        }

		public string GetTenantParameter(string parameterName)
		{
			// Null when the parameters could not be loaded; an unknown name also yields null, and
			// with duplicate names the first one wins.
			if (tenantParameters == null)
			{
				return null;
			}
			TenantParameter parameter = tenantParameters.FirstOrDefault(p => p.Name == parameterName );
			return parameter == null ? null : parameter.Value;
		}

        public void ReloadGroups(string filter)
		{
			// Replaces the list instead of clearing it, so a sequence taken earlier from Groups
			// keeps its old content.
			groups = new List<IGroup>();
			groups.AddRange(GroupRepository.Find(filter));
		}

		public IGroup CreateGroup()
		{
			// The new group exists only in the local list and in the repository's object until
			// SaveGroup.
			IGroup group = GroupRepository.Create();
			group.Name = LocalizationService.GetText("DefaultGroupName");
			groups.Add(group);
			return group;
		}

		public void DeleteGroup()
		{
			GroupRepository.Delete(CurrentGroup);
			groups.Remove(CurrentGroup);
			CurrentGroup = null;
		}

		public void SaveGroup()
		{
			// An Id of 0 marks an unsaved group, whose mappings can only be written once the save
			// has assigned an Id.
			bool isNew = CurrentGroup.Id == 0;
			// The members are taken before saving too: the save announces Group.Changed, and a
			// document reloading its groups then gives this group a fresh member list from the
			// server, which has no mappings for it yet.
			IUser[] users = CurrentGroup.Users.ToArray();
			GroupRepository.Save(CurrentGroup);
			if (isNew)
			{
				foreach (IUser user in users)
				{
					ConfigurationService.AddGroupMapping(user.Id, CurrentGroup.Id);
				}
			}
			// The saved settings become the new baseline.
			groupConfiguration = CreateGroupConfiguration();
		}

		public void AddUser(IUser user)
		{
			// For a saved group the mapping is written immediately; for a new one it waits for
			// SaveGroup.
			if (!CurrentGroup.Users.Contains(user.Id))
			{
				if (CurrentGroup.Id != 0)
				{
					ConfigurationService.AddGroupMapping(user.Id, CurrentGroup.Id);
				}
				CurrentGroup.Users.Add(user);
			}
			
			// Keeps the user's own group list consistent with the group's member list.
			if (!user.Groups.Contains(CurrentGroup))
			{
				user.Groups.Add(CurrentGroup);	
			}
			// Synchronization failures are shown to the user as an EICommunicationError message
			// instead of being thrown; this runs whether or not SupportsEnterpriseInsight is set.
			ExceptionHandler
				.TrySync(
					() => MonitoringRepository.SynchronizeUser(TenantRepository.SelectedTenant, user, x => x))
			 	.Catch(ex => UserInteraction.Deliver("EICommunicationError", ex.Message));
		}

		public void RemoveUser(IUser user)
		{
			ConfigurationService.RemoveGroupMapping(user.Id, CurrentGroup.Id);
			CurrentGroup.Users.Remove(user);
			if (user.Groups.Contains(CurrentGroup))
			{
				user.Groups.Remove(CurrentGroup);	
			}
			ExceptionHandler
				.TrySync(
					() => MonitoringRepository.SynchronizeUser(TenantRepository.SelectedTenant, user, x => x))
				.Catch(ex => UserInteraction.Deliver("EICommunicationError", ex.Message));
		}

		public void SynchronizeUsers()
		{
			// Does nothing until the background check has confirmed support, or when no group is
			// selected.
			if (SupportsEnterpriseInsight && CurrentGroup != null)
			{
				ExceptionHandler
					.TrySync(
						() =>
						    {
						        // The whole loop runs inside one TrySync, so an exception stops
						        // the remaining users from being synchronized.
						        foreach (IUser user in CurrentGroup.Users)
						        {
                                        if (!user.Groups.Contains(CurrentGroup))
                                        {
                                            user.Groups.Add(CurrentGroup);
                                        }
						            MonitoringRepository.SynchronizeUser(TenantRepository.SelectedTenant, user, x => x);
						        }
						    })
					.Catch(ex => UserInteraction.Deliver("EICommunicationError", ex.Message));
			}
		}

		private string CreateGroupConfiguration()
		{
			// Appends the values without separators to build a comparison string.
			StringBuilder sb = new StringBuilder();
			if (currentGroup != null)
			{
				sb.Append(currentGroup.GroupType);
				sb.Append(currentGroup.InsightServiceGroup);
				sb.Append(currentGroup.InsightLocation);
				sb.Append(currentGroup.InsightDepartment);
			}
			return sb.ToString();
		}
	}
}
