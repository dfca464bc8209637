/*
 * Keeps a wanted list of rights, seeded from the user's current rights, and compares it with the
 * current list each time AddedRights or RemovedRights is read. SetRight first removes any wanted
 * right with the same type and object, so it leaves exactly one wanted entry for that pair.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zennonix.EnterpriseInsight.Services.SecurityClient
{
	/// <summary>
	/// Collects the rights a user should have, starting from the rights the user has now, and
	/// tells which rights must be added and removed to get there.
	/// </summary>
	public class UserRightsUpdater
	{
		private readonly List<UserRight> currentRights;
		private readonly List<UserRight> wantedRights;

		public UserRightsUpdater(UserRights rights)
		{
			// A null Rights array is treated as no rights.
			currentRights = new List<UserRight>(rights.Rights ?? new UserRight[0]);
			wantedRights = new List<UserRight>(currentRights);
		}

		public bool RequiresUpdate
		{
			get { return AddedRights.Length > 0 || RemovedRights.Length > 0; }
		}

		public UserRight[] AddedRights
		{
			get { return wantedRights.Where(w => !currentRights.Any(c => IsSame(c, w))).ToArray(); }
		}

		public UserRight[] RemovedRights
		{
			get { return currentRights.Where(c => !wantedRights.Any(w => IsSame(c, w))).ToArray(); }
		}

		public void AddRole(Role role)
		{
			SetRight(UserRightType.Role, role.Id, false);
		}

		public void RemoveRole(Role role)
		{
			wantedRights.RemoveAll(r => r.Type == UserRightType.Role && r.ObjectId == role.Id);
		}

		public void RemoveAllElements()
		{
			wantedRights.RemoveAll(r => r.Type == UserRightType.Element);
		}

		public void AddElement(int elementId)
		{
			SetRight(UserRightType.Element, elementId, false);
		}

		public void DenyElement(int elementId)
		{
			SetRight(UserRightType.Element, elementId, true);
		}

		private void SetRight(UserRightType type, int objectId, bool deny)
		{
			wantedRights.RemoveAll(r => r.Type == type && r.ObjectId == objectId);
			wantedRights.Add(new UserRight {Type = type, ObjectId = objectId, Deny = deny});
		}

		/// <summary>
		/// Deny counts toward a match. For example, if the current rights hold Element 5 allowed
		/// and DenyElement(5) is called, AddedRights holds Element 5 denied and RemovedRights holds
		/// Element 5 allowed.
		/// </summary>
		private static bool IsSame(UserRight a, UserRight b)
		{
			return a.Type == b.Type && a.ObjectId == b.ObjectId && a.Deny == b.Deny;
		}
	}
}
