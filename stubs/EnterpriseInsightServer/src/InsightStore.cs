// Stand-in for the EnterpriseInsight server's data: replaces the server's element hierarchy, attached
// data, users, roles and user rights with an in-memory store behind one lock.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zennonix.EnterpriseInsight.Services;
using Zennonix.EnterpriseInsight.Services.ConfigurationClient;
using Zennonix.EnterpriseInsight.Services.SecurityClient;

namespace EnterpriseInsightServer
{
	/// <summary>
	/// A request the store refuses; answered as a SOAP fault.
	/// </summary>
	public class InsightFault : Exception
	{
		public InsightFault(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Objects handed out are never changed afterwards: a save stores a new object.
	/// </summary>
	public class InsightStore
	{
		private readonly object syncRoot = new object();
		private readonly Dictionary<int, Element> elements = new Dictionary<int, Element>();
		private readonly Dictionary<int, AttachedData> attachedDatas = new Dictionary<int, AttachedData>();
		private readonly Dictionary<int, StoredUser> users = new Dictionary<int, StoredUser>();
		private readonly Dictionary<int, Role> roles = new Dictionary<int, Role>();
		private readonly Dictionary<int, List<UserRight>> rights = new Dictionary<int, List<UserRight>>();
		private int nextElementId = 1;
		private int nextAttachedDataId = 1;
		private int nextUserId = 1;
		private int nextRoleId = 1;

		private static readonly Dictionary<AttachedDataType, Type> dataTypes = new Dictionary<AttachedDataType, Type>
			{
				{AttachedDataType.DataElement, typeof(AttachedData)},
				{AttachedDataType.Division, typeof(DivisionData)},
				{AttachedDataType.ForecastGroup, typeof(ForecastGroupData)},
				{AttachedDataType.ForecastGroupGrouping, typeof(ForecastGroupGroupingData)},
				{AttachedDataType.Location, typeof(LocationData)},
				{AttachedDataType.Operation, typeof(OperationData)},
				{AttachedDataType.OrgUnit, typeof(OrgUnitData)},
				{AttachedDataType.Service, typeof(ServiceData)},
				{AttachedDataType.Team, typeof(TeamData)}
			};

		private class StoredUser
		{
			public int Id;
			public string Name;
			public string LastName;
			public string Password;
		}

		/// <summary>
		/// Holds the two roots and their first children, which the client looks up by name and
		/// position.
		/// </summary>
		public InsightStore()
		{
			var serviceRoot = Insert(new Element {Name = "ServiceRoot"}, "system");
			var orgRoot = Insert(new Element {Name = "OrgRoot"}, "system");
			Insert(new Element {Name = "Services", ParentId = serviceRoot.ObjectId}, "system");
			Insert(new Element {Name = "Organization", ParentId = orgRoot.ObjectId}, "system");
		}

		/// <summary>
		/// Makes LoadElementsChunk fail, so clients fall back to one query per parent.
		/// </summary>
		public bool FailChunkLoad { get; set; }

		public Role AddRole(string name)
		{
			lock (syncRoot)
			{
				var role = new Role {Id = nextRoleId++, Name = name};
				roles.Add(role.Id, role);
				return role;
			}
		}

		public int AddUser(string name, string password)
		{
			return SaveUser(new User {Name = name, Password = password}, "system").ObjectId;
		}

		#region Configuration service

		public Element[] GetElements(ElementQuery query)
		{
			lock (syncRoot)
			{
				if (query.Id != 0)
				{
					return elements.Values.Where(e => e.Id == query.Id).ToArray();
				}
				return elements.Values.Where(e => e.ParentId == query.ParentId).OrderBy(e => e.Id).ToArray();
			}
		}

		public Element[] LoadElementsChunk(int chunkSize, int chunkIndex)
		{
			if (FailChunkLoad)
			{
				throw new InsightFault("Bulk load is not supported");
			}
			lock (syncRoot)
			{
				return elements.Values.OrderBy(e => e.Id).Skip(chunkIndex * chunkSize).Take(chunkSize).ToArray();
			}
		}

		public AttachedData[] GetAllAttachedData()
		{
			lock (syncRoot)
			{
				return attachedDatas.Values.OrderBy(d => d.Id).ToArray();
			}
		}

		public AttachedData GetAttachedData(AttachedDataQuery query)
		{
			lock (syncRoot)
			{
				Type type = dataTypes[query.DataType];
				return attachedDatas.Values.OrderBy(d => d.Id).FirstOrDefault(d => d.ElementId == query.ElementId && d.GetType() == type);
			}
		}

		public SaveResponse SaveElement(Element element, string userName)
		{
			lock (syncRoot)
			{
				if (element.ParentId != 0 && !elements.ContainsKey(element.ParentId))
				{
					throw new InsightFault("Parent element " + element.ParentId + " does not exist");
				}
				if (element.Id == 0)
				{
					return Insert(element, userName);
				}
				Element existing;
				if (!elements.TryGetValue(element.Id, out existing))
				{
					throw new InsightFault("Element " + element.Id + " does not exist");
				}
				if (element.ParentId == element.Id)
				{
					throw new InsightFault("Element " + element.Id + " cannot be its own parent");
				}
				var saved = new Element
					{
						Id = existing.Id,
						Name = element.Name,
						Description = element.Description,
						ParentId = element.ParentId,
						Created = existing.Created,
						CreatedBy = existing.CreatedBy
					};
				elements[saved.Id] = saved;
				return Stamp(saved, userName);
			}
		}

		private SaveResponse Insert(Element element, string userName)
		{
			var saved = new Element
				{
					Id = nextElementId++,
					Name = element.Name,
					Description = element.Description,
					ParentId = element.ParentId,
					Created = DateTime.Now,
					CreatedBy = userName
				};
			elements.Add(saved.Id, saved);
			return Stamp(saved, userName);
		}

		/// <summary>
		/// Removes the element with all its descendants, their attached data and the rights on
		/// them.
		/// </summary>
		public void DeleteElement(Element element)
		{
			lock (syncRoot)
			{
				if (!elements.ContainsKey(element.Id))
				{
					throw new InsightFault("Element " + element.Id + " does not exist");
				}
				var removed = new HashSet<int> {element.Id};
				var pending = new Queue<int>(removed);
				while (pending.Count > 0)
				{
					int parentId = pending.Dequeue();
					foreach (Element child in elements.Values.Where(e => e.ParentId == parentId))
					{
						removed.Add(child.Id);
						pending.Enqueue(child.Id);
					}
				}
				foreach (int id in removed)
				{
					elements.Remove(id);
				}
				foreach (AttachedData data in attachedDatas.Values.Where(d => removed.Contains(d.ElementId)).ToList())
				{
					attachedDatas.Remove(data.Id);
				}
				foreach (List<UserRight> userRights in rights.Values)
				{
					userRights.RemoveAll(r => r.Type == UserRightType.Element && removed.Contains(r.ObjectId));
				}
			}
		}

		public SaveResponse SaveAttachedData(AttachedData data, string userName)
		{
			lock (syncRoot)
			{
				if (!elements.ContainsKey(data.ElementId))
				{
					throw new InsightFault("Element " + data.ElementId + " does not exist");
				}
				if (data.Id == 0)
				{
					data.Id = nextAttachedDataId++;
					data.Created = DateTime.Now;
					data.CreatedBy = userName;
				}
				else
				{
					AttachedData existing;
					if (!attachedDatas.TryGetValue(data.Id, out existing))
					{
						throw new InsightFault("Attached data " + data.Id + " does not exist");
					}
					data.Created = existing.Created;
					data.CreatedBy = existing.CreatedBy;
				}
				// The object came from the request, so the store can keep it.
				attachedDatas[data.Id] = data;
				return Stamp(data, userName);
			}
		}

		private static SaveResponse Stamp(DbObject saved, string userName)
		{
			saved.Modified = DateTime.Now;
			saved.ModifiedBy = userName;
			return new SaveResponse
				{
					ObjectId = saved.Id,
					Created = saved.Created,
					CreatedBy = saved.CreatedBy,
					Modified = saved.Modified,
					ModifiedBy = saved.ModifiedBy
				};
		}

		#endregion

		#region Security service

		/// <summary>
		/// Passwords go out only encrypted, and only when the query asks for them.
		/// </summary>
		public User[] GetUsers(UserQuery query)
		{
			lock (syncRoot)
			{
				IEnumerable<StoredUser> found = users.Values.OrderBy(u => u.Id);
				if (query.NameEquals != null)
				{
					found = found.Where(u => u.Name == query.NameEquals);
				}
				if (!string.IsNullOrEmpty(query.NameContains))
				{
					found = found.Where(u => u.Name.IndexOf(query.NameContains, StringComparison.OrdinalIgnoreCase) >= 0);
				}
				if (query.PageSizeSpecified)
				{
					int pageNumber = query.PageNumberSpecified ? query.PageNumber : 0;
					found = found.Skip(pageNumber * query.PageSize).Take(query.PageSize);
				}
				bool encrypt = query.EncryptPasswordsSpecified && query.EncryptPasswords;
				return found.Select(u => new User
					{
						Id = u.Id,
						Name = u.Name,
						LastName = u.LastName,
						PasswordEncrypted = encrypt && u.Password != null ? SecureStringEI.Encrypt(u.Password) : null
					}).ToArray();
			}
		}

		public Role[] GetRoles(RoleQuery query)
		{
			lock (syncRoot)
			{
				string part = query.NameContains ?? "";
				return roles.Values.Where(r => r.Name.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(r => r.Id).ToArray();
			}
		}

		public UserRights GetUserRights(int userId)
		{
			lock (syncRoot)
			{
				if (!users.ContainsKey(userId))
				{
					return null;
				}
				return new UserRights {UserId = userId, Rights = rights[userId].Select(Copy).ToArray()};
			}
		}

		/// <summary>
		/// Removes, then adds; a right names an existing role or element.
		/// </summary>
		public void UpdateUserRights(int userId, UserRight[] addedRights, UserRight[] removedRights)
		{
			lock (syncRoot)
			{
				if (!users.ContainsKey(userId))
				{
					throw new InsightFault("User " + userId + " does not exist");
				}
				addedRights = addedRights ?? new UserRight[0];
				foreach (UserRight right in addedRights)
				{
					bool exists = right.Type == UserRightType.Role ? roles.ContainsKey(right.ObjectId) : elements.ContainsKey(right.ObjectId);
					if (!exists)
					{
						throw new InsightFault(right.Type + " " + right.ObjectId + " does not exist");
					}
				}
				List<UserRight> userRights = rights[userId];
				foreach (UserRight right in removedRights ?? new UserRight[0])
				{
					userRights.RemoveAll(r => r.Type == right.Type && r.ObjectId == right.ObjectId && r.Deny == right.Deny);
				}
				foreach (UserRight right in addedRights)
				{
					userRights.RemoveAll(r => r.Type == right.Type && r.ObjectId == right.ObjectId);
					userRights.Add(Copy(right));
				}
			}
		}

		/// <summary>
		/// The password sent encrypted wins over a plain one; an update without either keeps the
		/// stored password.
		/// </summary>
		public SaveResponse SaveUser(User user, string userName)
		{
			lock (syncRoot)
			{
				if (string.IsNullOrEmpty(user.Name))
				{
					throw new InsightFault("A user needs a name");
				}
				if (users.Values.Any(u => u.Name == user.Name && u.Id != user.Id))
				{
					throw new InsightFault("User " + user.Name + " already exists");
				}
				string password = !string.IsNullOrEmpty(user.PasswordEncrypted) ? SecureStringEI.Decrypt(user.PasswordEncrypted) : user.Password;
				StoredUser stored;
				if (user.Id == 0)
				{
					stored = new StoredUser {Id = nextUserId++};
					users.Add(stored.Id, stored);
					rights.Add(stored.Id, new List<UserRight>());
				}
				else if (!users.TryGetValue(user.Id, out stored))
				{
					throw new InsightFault("User " + user.Id + " does not exist");
				}
				stored.Name = user.Name;
				stored.LastName = user.LastName;
				if (user.Id == 0 || password != null)
				{
					stored.Password = password;
				}
				return new SaveResponse {ObjectId = stored.Id, Created = DateTime.Now, CreatedBy = userName, Modified = DateTime.Now, ModifiedBy = userName};
			}
		}

		public void DeleteUser(User user)
		{
			lock (syncRoot)
			{
				if (!users.Remove(user.Id))
				{
					throw new InsightFault("User " + user.Id + " does not exist");
				}
				rights.Remove(user.Id);
			}
		}

		private static UserRight Copy(UserRight right)
		{
			return new UserRight {Type = right.Type, ObjectId = right.ObjectId, Deny = right.Deny};
		}

		#endregion

		/// <summary>
		/// The hierarchy as "Name (Id)" lines, indented by a tab per level.
		/// </summary>
		public string PrintTree()
		{
			lock (syncRoot)
			{
				var sb = new StringBuilder();
				PrintChildren(sb, 0, 0);
				return sb.ToString();
			}
		}

		private void PrintChildren(StringBuilder sb, int parentId, int depth)
		{
			foreach (Element element in elements.Values.Where(e => e.ParentId == parentId).OrderBy(e => e.Id))
			{
				sb.Append('\t', depth).AppendFormat("{0} ({1})", element.Name, element.Id).AppendLine();
				PrintChildren(sb, element.Id, depth + 1);
			}
		}
	}
}
