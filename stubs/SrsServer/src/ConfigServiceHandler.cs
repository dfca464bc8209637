// Stand-in for the SRS repository server: its calls, users, sessions, configuration objects, update queues and console.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using SoldeNex.Net.Core.Log;
using SoldeNex.Net.SRS;

namespace SrsServer
{
	/// <summary>
	/// The SRS "config" service. Every public method is a SOAP call of the same name and
	/// parameters; all state is kept in memory.
	/// </summary>
	public class ConfigServiceHandler
	{
		public const string ServerVersion = "SRS stand-in 1.0";
		private const string InvalidSession = "SessionID is not valid";

		private class User
		{
			public string Name;
			public string PasswordMD5;
			public AccessLevel Level;
		}

		private class Session
		{
			public string Id;
			public User User;
			public DateTime Started;
			public readonly List<string> Paths = new List<string>();
			public readonly List<string> Updates = new List<string>();
		}

		private readonly object sync = new object();
		private readonly Dictionary<string, User> users = new Dictionary<string, User>(StringComparer.Ordinal);
		private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>(StringComparer.Ordinal);
		private readonly SortedDictionary<string, ConfigObject> objects = new SortedDictionary<string, ConfigObject>(StringComparer.Ordinal);
		private readonly Dictionary<string, string> services = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly StringBuilder console = new StringBuilder();
		private int lastId;
		private FileLog log;
		private string logDirectory = Path.Combine(Environment.CurrentDirectory, "srs-logs");

		internal string LogDirectory {
			get { return logDirectory; }
			set { logDirectory = value; }
		}

		internal void AddUser(string name, string password, AccessLevel level) {
			lock (sync) {
				users[name] = new User { Name = name, PasswordMD5 = Hash(password), Level = level };
			}
		}

		internal void OpenLog(int port) {
			Directory.CreateDirectory(logDirectory);
			log = new FileLog(Path.Combine(logDirectory, "srs-" + port + "_{0:yyyy-MM-dd}.log"));
		}

		internal void CloseLog() {
			if (log != null) log.Dispose();
		}

		internal object Invoke(MethodInfo method, object[] args) {
			// one line per call, except the update polls and the reads of the log itself
			if (method.Name != "GetUpdates" && method.Name != "GetLogText") log.Info("{0}", method.Name);
			return method.Invoke(this, args);
		}

		/// <summary>The form in which the client sends passwords: Base64(MD5(UTF-16LE(password))).</summary>
		private static string Hash(string password) {
			using (MD5 md5 = MD5.Create()) {
				return Convert.ToBase64String(md5.ComputeHash(Encoding.Unicode.GetBytes(password)));
			}
		}

		#region Sessions

		public string GetServerVersion() {
			return ServerVersion;
		}

		public DateTime GetServerTime() {
			return DateTime.Now;
		}

		/// <summary>Returns a new session id, or "" when the user or password is wrong.</summary>
		public string LoginMD5(string userName, string passwordMD5) {
			lock (sync) {
				User user;
				if (userName == null || !users.TryGetValue(userName, out user) || user.PasswordMD5 != passwordMD5 || user.Level <= AccessLevel.NoAccess) {
					log.Warn("Login for user '{0}' rejected", userName);
					return "";
				}
				Session session = new Session { Id = Guid.NewGuid().ToString("N"), User = user, Started = DateTime.Now };
				sessions.Add(session.Id, session);
				log.Info("User '{0}' logged in", userName);
				return session.Id;
			}
		}

		public void Logout(string sessionId) {
			lock (sync) {
				Session session = Check(sessionId);
				sessions.Remove(session.Id);
				foreach (KeyValuePair<string, string> service in new List<KeyValuePair<string, string>>(services)) {
					if (service.Value == session.Id) services.Remove(service.Key);
				}
			}
		}

		public bool ChangePassword(string sessionId, string oldPasswordMD5, string newPasswordMD5) {
			lock (sync) {
				User user = Check(sessionId).User;
				if (user.PasswordMD5 != oldPasswordMD5 || string.IsNullOrEmpty(newPasswordMD5)) return false;
				user.PasswordMD5 = newPasswordMD5;
				return true;
			}
		}

		public AccessLevel GetAccess(string sessionId, string pathOrName) {
			lock (sync) {
				return Check(sessionId).User.Level;
			}
		}

		public bool RegisterService(string sessionId, string service, int extra) {
			lock (sync) {
				Session session = Check(sessionId);
				string holder;
				if (services.TryGetValue(service, out holder) && holder != session.Id && sessions.ContainsKey(holder)) return false;
				services[service] = session.Id;
				return true;
			}
		}

		public void UnregisterService(string sessionId, string service) {
			lock (sync) {
				Session session = Check(sessionId);
				string holder;
				if (services.TryGetValue(service, out holder) && holder == session.Id) services.Remove(service);
			}
		}

		private Session Check(string sessionId) {
			Session session;
			if (sessionId == null || !sessions.TryGetValue(sessionId, out session)) {
				throw new SecurityException(InvalidSession);
			}
			return session;
		}

		private Session CheckWriter(string sessionId) {
			Session session = Check(sessionId);
			if (session.User.Level < AccessLevel.Editor) throw new SecurityException("Access denied");
			return session;
		}

		#endregion

		#region Objects

		public ConfigObject Get(string sessionId, DateTime now, string objectName) {
			return GetSpecific(sessionId, now, objectName, null);
		}

		public ConfigObject GetSpecific(string sessionId, DateTime now, string objectName, string[] propertyNames) {
			lock (sync) {
				Session session = Check(sessionId);
				ConfigObject stored;
				if (objectName == null || !objects.TryGetValue(objectName, out stored)) return null;
				return Copy(stored, session.User.Level, propertyNames);
			}
		}

		public int[] GetCount(string sessionId, string byName, string notByName, int type, string propertyName, string valueLike) {
			lock (sync) {
				Check(sessionId);
				return new int[] { Find(byName, notByName, type, propertyName, valueLike).Count };
			}
		}

		public string[] GetListFast(string sessionId, DateTime now, string byName, string notByName, int type, string propertyName, string valueLike, string[] propertyNames) {
			lock (sync) {
				Session session = Check(sessionId);
				List<string> result = new List<string>();
				foreach (ConfigObject o in Find(byName, notByName, type, propertyName, valueLike)) {
					result.Add(ToListFormat(o, o.Type, session.User.Level, propertyNames));
				}
				return result.ToArray();
			}
		}

		public bool Create(string sessionId, string objectName, ObjectType type, Property[] properties) {
			lock (sync) {
				Session session = CheckWriter(sessionId);
				CheckObject(objectName, type, properties);
				if (objects.ContainsKey(objectName)) throw new DuplicateNameException(objectName + " already exists");
				DateTime now = DateTime.Now;
				ConfigObject o = new ConfigObject(objectName, type, ObjectStatus.Enabled) {
					Created = now, CreatedBy = session.User.Name, Modified = now, ModifiedBy = session.User.Name,
					ID = ++lastId, SequenceNumber = 1
				};
				SetProperties(o, properties);
				objects.Add(objectName, o);
				Notify(o.Name, o, o.Type);
				return true;
			}
		}

		/// <summary>Replaces type, status and the whole property set.</summary>
		public bool Update(string sessionId, string objectName, ObjectType type, int status, Property[] properties) {
			lock (sync) {
				Session session = CheckWriter(sessionId);
				CheckObject(objectName, type, properties);
				ConfigObject o;
				if (!objects.TryGetValue(objectName, out o)) return false;
				o.Type = type;
				o.Status = (ObjectStatus)status;
				SetProperties(o, properties);
				Touch(o, session);
				Notify(o.Name, o, o.Type);
				return true;
			}
		}

		/// <summary>Renames the object and every object below it.</summary>
		public bool Move(string sessionId, string oldObjectName, string newObjectName) {
			lock (sync) {
				Session session = CheckWriter(sessionId);
				if (oldObjectName == null || string.IsNullOrEmpty(newObjectName) || !objects.ContainsKey(oldObjectName)) return false;
				List<ConfigObject> moved = new List<ConfigObject>();
				foreach (ConfigObject o in objects.Values) {
					if (o.Name == oldObjectName || o.Name.StartsWith(oldObjectName + "/", StringComparison.Ordinal)) moved.Add(o);
				}
				foreach (ConfigObject o in moved) {
					if (objects.ContainsKey(newObjectName + o.Name.Substring(oldObjectName.Length))) return false;
				}
				foreach (ConfigObject o in moved) {
					objects.Remove(o.Name);
					Notify(o.Name, o, ObjectType.Deleted);
					o.Name = newObjectName + o.Name.Substring(oldObjectName.Length);
					Touch(o, session);
					objects.Add(o.Name, o);
					Notify(o.Name, o, o.Type);
				}
				return true;
			}
		}

		public bool Delete(string sessionId, string objectName) {
			lock (sync) {
				CheckWriter(sessionId);
				ConfigObject o;
				if (objectName == null || !objects.TryGetValue(objectName, out o)) return false;
				objects.Remove(objectName);
				Notify(o.Name, o, ObjectType.Deleted);
				return true;
			}
		}

		private static void CheckObject(string objectName, ObjectType type, Property[] properties) {
			if (string.IsNullOrEmpty(objectName) || objectName.Length > 999) throw new ArgumentException("The object name must have 1 to 999 characters");
			if (type == ObjectType.Unknown || type == ObjectType.Deleted || (int)type > 9) throw new ArgumentException("Invalid object type " + type);
			if (properties != null) {
				foreach (Property p in properties) {
					if (p == null || string.IsNullOrEmpty(p.Key) || p.Key.Length > 999) throw new ArgumentException("A property key must have 1 to 999 characters");
				}
			}
		}

		private static void SetProperties(ConfigObject o, Property[] properties) {
			o.Data.Clear();
			if (properties == null) return;
			foreach (Property p in properties) {
				o.Data.Add(new Property(p.Key, p.Value ?? ""));
			}
		}

		private static void Touch(ConfigObject o, Session session) {
			o.Modified = DateTime.Now;
			o.ModifiedBy = session.User.Name;
			o.SequenceNumber++;
		}

		private static ConfigObject Copy(ConfigObject o, AccessLevel access, string[] propertyNames) {
			ConfigObject copy = new ConfigObject(o.Name, o.Type, o.Status) {
				Created = o.Created, CreatedBy = o.CreatedBy, Modified = o.Modified, ModifiedBy = o.ModifiedBy,
				SequenceNumber = o.SequenceNumber, ID = o.ID, Access = access
			};
			foreach (Property p in o.Data) {
				if (propertyNames == null || Array.IndexOf(propertyNames, p.Key) >= 0) copy.Data.Add(new Property(p.Key, p.Value));
			}
			return copy;
		}

		/// <summary>
		/// The objects whose name is LIKE byName (all for an empty pattern) and not LIKE notByName,
		/// of the given type (0 = any), and whose property propertyName is LIKE valueLike.
		/// </summary>
		private List<ConfigObject> Find(string byName, string notByName, int type, string propertyName, string valueLike) {
			Regex include = string.IsNullOrEmpty(byName) ? null : Like(byName);
			Regex exclude = string.IsNullOrEmpty(notByName) ? null : Like(notByName);
			Regex value = string.IsNullOrEmpty(propertyName) ? null : Like(valueLike ?? "");
			List<ConfigObject> result = new List<ConfigObject>();
			foreach (ConfigObject o in objects.Values) {
				if (include != null && !include.IsMatch(o.Name)) continue;
				if (exclude != null && exclude.IsMatch(o.Name)) continue;
				if (type != 0 && (int)o.Type != type) continue;
				if (value != null && (o[propertyName] == null || !value.IsMatch(o[propertyName]))) continue;
				result.Add(o);
			}
			return result;
		}

		/// <summary>An SQL LIKE pattern: % any run of characters, _ one character, case-insensitive.</summary>
		private static Regex Like(string pattern) {
			string regex = Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".");
			return new Regex("^" + regex + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}

		/// <summary>
		/// The fixed-width list format read by the client: ticks, 3-digit lengths before strings,
		/// one digit for type and access, 9-digit lengths before values.
		/// </summary>
		private static string ToListFormat(ConfigObject o, ObjectType type, AccessLevel access, string[] propertyNames) {
			CultureInfo c = CultureInfo.InvariantCulture;
			StringBuilder sb = new StringBuilder();
			sb.Append(o.Created.Ticks.ToString("D19", c));
			AppendShort(sb, o.CreatedBy);
			sb.Append(o.Modified.Ticks.ToString("D19", c));
			AppendShort(sb, o.ModifiedBy);
			sb.Append(o.SequenceNumber.ToString("D9", c));
			sb.Append(((int)type).ToString(c));
			sb.Append(((int)access).ToString(c));
			sb.Append(o.ID.ToString("D9", c));
			AppendShort(sb, o.Name);
			sb.Append(((int)o.Status).ToString("D3", c));
			List<Property> data = o.Data.FindAll(p => propertyNames == null || Array.IndexOf(propertyNames, p.Key) >= 0);
			sb.Append(data.Count.ToString("D6", c));
			foreach (Property p in data) {
				AppendShort(sb, p.Key);
				sb.Append(p.Value.Length.ToString("D9", c)).Append(p.Value);
			}
			return sb.ToString();
		}

		private static void AppendShort(StringBuilder sb, string text) {
			text = text ?? "";
			sb.Append(text.Length.ToString("D3", CultureInfo.InvariantCulture)).Append(text);
		}

		#endregion

		#region Updates

		public void ClearUpdates(string sessionId) {
			lock (sync) {
				Check(sessionId).Updates.Clear();
			}
		}

		public void AddUpdatePaths(string sessionId, string[] paths) {
			lock (sync) {
				Session session = Check(sessionId);
				if (paths == null) return;
				foreach (string path in paths) {
					if (!string.IsNullOrEmpty(path) && !session.Paths.Contains(path)) session.Paths.Add(path);
				}
			}
		}

		public void ClearUpdatePaths(string sessionId) {
			lock (sync) {
				Check(sessionId).Paths.Clear();
			}
		}

		/// <summary>Returns and empties this session's queue of changed objects.</summary>
		public string[] GetUpdates(string sessionId) {
			lock (sync) {
				Session session = Check(sessionId);
				string[] result = session.Updates.ToArray();
				session.Updates.Clear();
				return result;
			}
		}

		/// <summary>Queues the object's state for each session watching a path that covers the name.</summary>
		private void Notify(string name, ConfigObject o, ObjectType type) {
			foreach (Session session in sessions.Values) {
				foreach (string path in session.Paths) {
					if (name == path || name.StartsWith(path + "/", StringComparison.Ordinal)) {
						ConfigObject state = Copy(o, session.User.Level, null);
						state.Name = name;
						session.Updates.Add(ToListFormat(state, type, session.User.Level, null));
						break;
					}
				}
			}
		}

		#endregion

		#region Outside directory and queries

		public string[] GenesysLookup(string sessionId, string objectType, string query, string format) {
			throw NotSupported(sessionId, "GenesysLookup");
		}

		public int GenesysUpdate(string sessionId, string objectType, int objectDbid, string[] updates) {
			throw NotSupported(sessionId, "GenesysUpdate");
		}

		public int ExecuteNonQuery(string sessionId, string command) {
			throw NotSupported(sessionId, "ExecuteNonQuery");
		}

		public object[][] ExecuteQuery(string sessionId, string command) {
			throw NotSupported(sessionId, "ExecuteQuery");
		}

		private Exception NotSupported(string sessionId, string name) {
			lock (sync) {
				Check(sessionId);
			}
			return new NotSupportedException(name + " is not supported by this server");
		}

		#endregion

		#region Console

		public void ResetConsoleLog(string sessionId) {
			lock (sync) {
				CheckManager(sessionId);
				console.Length = 0;
			}
		}

		public string GetConsoleLog(string sessionId) {
			lock (sync) {
				CheckManager(sessionId);
				return console.ToString();
			}
		}

		/// <summary>Commands: help, show sessions, show objects [pattern].</summary>
		public void SendConsoleCommand(string sessionId, string command) {
			lock (sync) {
				CheckManager(sessionId);
				command = (command ?? "").Trim();
				console.Append("> ").Append(command).Append("\r\n");
				string[] words = command.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				string verb = words.Length > 0 ? words[0].ToLowerInvariant() : "";
				string what = words.Length > 1 ? words[1].ToLowerInvariant() : "";
				if (verb == "help") {
					console.Append("help                   this text\r\n");
					console.Append("show sessions          live sessions with user and update paths\r\n");
					console.Append("show objects [pattern] objects (LIKE pattern) with type and status\r\n");
				}
				else if (verb == "show" && what == "sessions") {
					foreach (Session s in sessions.Values) {
						console.AppendFormat("{0}\t{1}\t{2:yyyy-MM-dd HH:mm:ss}\t{3}\r\n", s.Id, s.User.Name, s.Started, string.Join(", ", s.Paths.ToArray()));
					}
					console.AppendFormat("{0} session(s)\r\n", sessions.Count);
				}
				else if (verb == "show" && what == "objects") {
					List<ConfigObject> found = Find(words.Length > 2 ? words[2] : "", "", 0, "", "");
					foreach (ConfigObject o in found) {
						console.AppendFormat("{0}\t{1}\t{2}\r\n", o.Name, o.Type, o.Status);
					}
					console.AppendFormat("{0} object(s)\r\n", found.Count);
				}
				else {
					console.AppendFormat("Unknown command '{0}', type help\r\n", command);
				}
			}
		}

		/// <summary>The names of the server's own log files.</summary>
		public string[] GetLogFiles(string sessionId) {
			lock (sync) {
				CheckManager(sessionId);
			}
			List<string> names = new List<string>();
			foreach (string file in Directory.GetFiles(logDirectory)) {
				names.Add(Path.GetFileName(file));
			}
			names.Sort(StringComparer.Ordinal);
			return names.ToArray();
		}

		/// <summary>Up to length characters from startIndex; fewer at the end, "" past it.</summary>
		public string GetLogText(string sessionId, string fileName, int startIndex, int length) {
			lock (sync) {
				CheckManager(sessionId);
			}
			string file = Path.Combine(logDirectory, Path.GetFileName(fileName ?? ""));
			if (string.IsNullOrEmpty(fileName) || !File.Exists(file)) throw new FileNotFoundException(fileName);
			string text;
			using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8)) {
				text = reader.ReadToEnd();
			}
			if (startIndex < 0 || length < 0) throw new ArgumentOutOfRangeException("startIndex", "startIndex and length must not be negative");
			if (startIndex >= text.Length) return "";
			return text.Substring(startIndex, Math.Min(length, text.Length - startIndex));
		}

		private Session CheckManager(string sessionId) {
			Session session = Check(sessionId);
			if (session.User.Level < AccessLevel.Manager) throw new SecurityException("Access denied");
			return session;
		}

		#endregion
	}
}
