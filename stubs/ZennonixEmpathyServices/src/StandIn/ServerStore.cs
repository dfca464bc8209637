// Replaces the Empathy server's data store: one in-memory store shared by every service class, filled from the data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.ReportingClient;
using Zennonix.Empathy.Services.SecurityClient;

namespace Zennonix.Empathy.Services.StandIn
{
    public sealed class ServerStore
    {
        public const string DataFileName = "EmpathyServerData.xml";

        static readonly object sharedLock = new object();
        static ServerStore shared;
        static readonly MethodInfo cloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        readonly Dictionary<Type, List<object>> tables = new Dictionary<Type, List<object>>();
        readonly Dictionary<Type, int> lastIds = new Dictionary<Type, int>();
        readonly Dictionary<string, List<Link>> links = new Dictionary<string, List<Link>>();

        // kind ("Tenant", "Group", "User", "Role", "Module", "SystemServer"), action ("Added", "Updated", "Removed", "Restart"), id
        public static event Action<string, string, int> Changed;

        public ServerData Data { get; private set; }
        public int SelectedTenantId { get; set; }
        public readonly Dictionary<string, List<Dictionary<string, string>>> CsvTables = new Dictionary<string, List<Dictionary<string, string>>>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<int, byte[]> FileContents = new Dictionary<int, byte[]>();
        public readonly Dictionary<string, KeyValuePair<string, DateTime>> Locks = new Dictionary<string, KeyValuePair<string, DateTime>>();
        public readonly Dictionary<string, string> ActiveClients = new Dictionary<string, string>();
        public readonly Dictionary<int, string> AgentMessages = new Dictionary<int, string>();

        public static ServerStore Shared
        {
            get
            {
                lock (sharedLock)
                {
                    if (shared == null)
                        shared = new ServerStore(Read(ServiceConfiguration.DataFile ?? DefaultDataFile()));
                    return shared;
                }
            }
        }

        // Drops all changes and reads the data file again; clients are told with Configuration.SystemServerRestart.
        public static void Reload()
        {
            lock (sharedLock)
                shared = new ServerStore(Read(ServiceConfiguration.DataFile ?? DefaultDataFile()));
            Raise("SystemServer", "Restart", 0);
        }

        public static string DefaultDataFile()
        {
            var assembly = typeof(ServerStore).Assembly;
            var candidates = new List<string>();
            if (!string.IsNullOrEmpty(assembly.CodeBase))
                candidates.Add(Path.GetDirectoryName(new Uri(assembly.CodeBase).LocalPath));
            candidates.Add(Path.GetDirectoryName(assembly.Location));
            candidates.Add(AppDomain.CurrentDomain.BaseDirectory);
            foreach (var dir in candidates)
            {
                var path = Path.Combine(dir ?? "", DataFileName);
                if (File.Exists(path))
                    return path;
            }
            throw new FileNotFoundException("Empathy stand-in data file not found", DataFileName);
        }

        static ServerData Read(string path)
        {
            using (var stream = File.OpenRead(path))
                return (ServerData)new XmlSerializer(typeof(ServerData)).Deserialize(stream);
        }

        public ServerStore(ServerData data)
        {
            Data = data;
            Fill(data.Tenants); Fill(data.TenantParameters); Fill(data.Servers); Fill(data.Groups); Fill(data.Routings);
            Fill(data.Modules); Fill(data.TenantModules); Fill(data.Templates); Fill(data.Users); Fill(data.Roles);
            Fill(data.PopupConnectFactors);
            Links("ServerMapping").AddRange(data.ServerMappings ?? new Link[0]);
            Links("GroupMapping").AddRange(data.GroupMappings ?? new Link[0]);
            Links("UserRole").AddRange(data.UserRoles ?? new Link[0]);
            Links("RoleTarget").AddRange((data.RoleTargets ?? new RoleTarget[0]).Select(t => new Link { Left = t.RoleId, Right = (int)t.Target }));
            Fill(data.Sessions);
            Fill(data.Agendas); Fill(data.Invitations); Fill(data.TextBlockCategories); Fill(data.TextBlockItems);
            Fill(data.WhatsAppNumbers); Fill(data.FacebookPages);
            Links("AgendaGroup").AddRange(data.AgendaGroups ?? new Link[0]);
            foreach (var rows in data.CsvTables ?? new CsvRows[0])
                AddCsvRows(rows.Table, string.Join("\n", rows.Csv.Split('\n').Select(l => l.Trim())));
            Fill(data.IdCards); Fill(data.IdCardItems); Fill(data.IdCardData); Fill(data.Reasons); Fill(data.AbortReasons);
            Fill(data.MediaCategories); Fill(data.MediaItems); Fill<MediaClient.MediaBaseObject>(data.MediaImages);
            foreach (var content in data.FileContents ?? new FileContent[0])
                FileContents[content.FileId] = Convert.FromBase64String(content.Data);
            Fill(data.GlassServiceDevices); Fill(data.ReportedAbuse);
            var firstTenant = Table<Tenant>().Cast<Tenant>().FirstOrDefault();
            SelectedTenantId = firstTenant != null ? firstTenant.Id : 0;
        }

        void Fill<T>(T[] rows)
        {
            var table = Table<T>();
            foreach (var row in rows ?? new T[0])
            {
                table.Add(row);
                var id = row is ReportSession ? 0 : GetId(row);
                if (id > LastId<T>())
                    lastIds[typeof(T)] = id;
            }
        }

        #region generic table access

        List<object> Table<T>()
        {
            List<object> table;
            if (!tables.TryGetValue(typeof(T), out table))
                tables[typeof(T)] = table = new List<object>();
            return table;
        }

        int LastId<T>()
        {
            int id;
            return lastIds.TryGetValue(typeof(T), out id) ? id : 0;
        }

        static PropertyInfo IdProperty(object item)
        {
            return item.GetType().GetProperty("Id");
        }

        public static int GetId(object item)
        {
            return (int)IdProperty(item).GetValue(item, null);
        }

        static void SetId(object item, int id)
        {
            IdProperty(item).SetValue(item, id, null);
        }

        // A copy, as a remote call would hand out: callers' changes reach the store only through Save.
        public static T Clone<T>(T item)
        {
            if (item == null)
                return item;
            var copy = (T)cloneMethod.Invoke(item, null);
            foreach (var property in copy.GetType().GetProperties().Where(p => p.PropertyType.IsArray && p.CanWrite))
            {
                var array = (Array)property.GetValue(copy, null);
                if (array != null)
                    property.SetValue(copy, array.Clone(), null);
            }
            return copy;
        }

        public List<T> Query<T>(Func<T, bool> where = null)
        {
            lock (this)
                return Table<T>().Cast<T>().Where(where ?? (x => true)).Select(Clone).ToList();
        }

        public T Get<T>(int id) where T : class
        {
            lock (this)
                return Clone(Table<T>().Cast<T>().FirstOrDefault(x => GetId(x) == id));
        }

        // Id 0 inserts and writes the new Id back; otherwise updates. A row for which clash(stored row) is true
        // refuses the save (the Id stays as it was). kind names the change notification, if any.
        public bool Save<T>(T item, Func<T, bool> clash = null, string kind = null)
        {
            int id;
            bool inserted;
            lock (this)
            {
                var table = Table<T>();
                id = GetId(item);
                if (clash != null && table.Cast<T>().Any(x => GetId(x) != id && clash(x)))
                    return false;
                inserted = id == 0;
                if (inserted)
                {
                    id = LastId<T>() + 1;
                    lastIds[typeof(T)] = id;
                    SetId(item, id);
                    table.Add(Clone(item));
                }
                else
                {
                    var index = table.FindIndex(x => GetId(x) == id);
                    if (index < 0)
                        throw new DoNotDeliverException(string.Format("{0} {1} does not exist.", typeof(T).Name, id));
                    table[index] = Clone(item);
                }
            }
            if (kind != null)
                Raise(kind, inserted ? "Added" : "Updated", id);
            return true;
        }

        // A row saved without a tenant belongs to the selected tenant.
        public void InSelectedTenant(object item)
        {
            var property = item.GetType().GetProperty("TenantId");
            if ((int)property.GetValue(item, null) == 0)
                property.SetValue(item, SelectedTenantId, null);
        }

        public bool Delete<T>(int id, string kind = null)
        {
            bool removed;
            lock (this)
                removed = Table<T>().RemoveAll(x => GetId(x) == id) > 0;
            if (removed && kind != null)
                Raise(kind, "Removed", id);
            return removed;
        }

        public int DeleteWhere<T>(Func<T, bool> where)
        {
            lock (this)
                return Table<T>().RemoveAll(x => where((T)x));
        }

        #endregion

        #region mapping tables

        List<Link> Links(string name)
        {
            List<Link> list;
            if (!links.TryGetValue(name, out list))
                links[name] = list = new List<Link>();
            return list;
        }

        public void AddLink(string name, int left, int right)
        {
            lock (this)
                if (!Links(name).Any(l => l.Left == left && l.Right == right))
                    Links(name).Add(new Link { Left = left, Right = right });
        }

        public void RemoveLink(string name, int left, int right)
        {
            lock (this)
                Links(name).RemoveAll(l => l.Left == left && l.Right == right);
        }

        public void ChangeLinks(string name, int left, int[] added, int[] removed)
        {
            foreach (var right in removed ?? new int[0])
                RemoveLink(name, left, right);
            foreach (var right in added ?? new int[0])
                AddLink(name, left, right);
        }

        public void RemoveLinks(string name, Func<Link, bool> where)
        {
            lock (this)
                Links(name).RemoveAll(l => where(l));
        }

        public int[] Rights(string name, int left)
        {
            lock (this)
                return Links(name).Where(l => l.Left == left).Select(l => l.Right).ToArray();
        }

        public int[] Lefts(string name, int right)
        {
            lock (this)
                return Links(name).Where(l => l.Right == right).Select(l => l.Left).ToArray();
        }

        #endregion

        // Rows of a semicolon CSV chunk (header line first) stored under the table name; returns the rows stored.
        public int AddCsvRows(string tableName, string csvChunk)
        {
            var lines = Csv.Parse(csvChunk);
            if (lines.Count == 0)
                return 0;
            var header = lines[0].Select(h => h.Trim().ToLowerInvariant()).ToArray();
            var stored = 0;
            lock (this)
            {
                List<Dictionary<string, string>> table;
                if (!CsvTables.TryGetValue(tableName, out table))
                    CsvTables[tableName] = table = new List<Dictionary<string, string>>();
                foreach (var line in lines.Skip(1).Where(l => l.Length == header.Length))
                {
                    var row = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < header.Length; i++)
                        row[header[i]] = line[i];
                    table.Add(row);
                    stored++;
                }
            }
            return stored;
        }

        public int TenantOrSelected(int tenantId)
        {
            return tenantId != 0 ? tenantId : SelectedTenantId;
        }

        public static void Raise(string kind, string action, int id)
        {
            var handler = Changed;
            if (handler != null)
                handler(kind, action, id);
        }
    }
}
