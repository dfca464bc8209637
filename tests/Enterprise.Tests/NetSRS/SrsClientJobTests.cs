/*
 * Exercises SRSClient and SRSConsoleClient end to end against SrsTestServer: login, object
 * create/read/update/delete and listing, change notification, failover to a backup, console
 * commands and logs, passwords and service registration, and the offline ConfigObject property
 * bag. Each test starts its own server with its own log folder, so tests share no state.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SoldeNex.Net.SRS;
using Xunit;

namespace Enterprise.Tests.NetSRS
{
	public class SrsClientJobTests
	{
		[Fact]
		public void LoginAcceptsKnownUserAndRefusesWrongPassword() {
			using (var server = new SrsTestServer())
			using (var client = new SRSClient(server.Address)) {
				// A wrong password throws with a message naming the user and leaves the client
				// logged out.
				var ex = Assert.Throws<SRSException>(() => client.Login("admin", "wrong"));
				Assert.Equal("Login for user 'admin' rejected", ex.Message);
				Assert.False(client.LoggedIn);

				client.Login("admin", "secret");
				Assert.True(client.LoggedIn);
				Assert.NotEmpty(client.SessionId);
				// Manager is the level SrsTestServer gives admin.
				Assert.Equal(AccessLevel.Manager, client.GetAccess("Servers"));
			}
		}

		[Fact]
		public void CreateReadUpdateDeleteAndListObjects() {
			using (var server = new SrsTestServer())
			using (var client = server.Login()) {
				var created = new ConfigObject("Servers/A", ObjectType.CfgApplication);
				created["Server/Port"] = "9000";
				Assert.True(client.Create(created));
				client.Create(new ConfigObject("Folders/B", ObjectType.Folder));

				ConfigObject read = client.Get("Servers/A");
				Assert.Equal("9000", read["Server/Port"]);
				Assert.Equal(ObjectType.CfgApplication, read.Type);
				// CreatedBy is filled by the server with the logged-in user, and the history
				// records each initial value.
				Assert.Equal("admin", read.CreatedBy);
				Assert.Contains("Server/Port = '9000'", read["history"]);

				read["Server/Port"] = "9001";
				Assert.True(client.Update(read));
				read = client.Get("Servers/A");
				Assert.Equal("9001", read["Server/Port"]);
				// One update moves the sequence number to 2, and the history keeps the creation
				// entry next to the change entry.
				Assert.Equal(2, read.SequenceNumber);
				Assert.Contains("Server/Port: '9000' -> '9001'", read["history"]);
				Assert.Contains("Server/Port = '9000'", read["history"]);

				// The type filter leaves the folder out of the list, while the count with
				// ObjectType.Unknown includes it, giving 2.
				ConfigObject[] list = client.GetList("%", "", ObjectType.CfgApplication);
				Assert.Equal("Servers/A", Assert.Single(list).Name);
				Assert.Equal("9001", list[0]["Server/Port"]);
				Assert.Equal(2, client.CountObjects("%", "", ObjectType.Unknown, "", "").Total);

				Assert.True(client.Delete("Servers/A"));
				Assert.Null(client.Get("Servers/A"));
				// Deleting an object that is already gone returns false instead of throwing.
				Assert.False(client.Delete("Servers/A"));
			}
		}

		[Fact]
		public void WatchedObjectChangeArrivesThroughUpdateManager() {
			using (var server = new SrsTestServer())
			using (var watcher = server.Login())
			using (var writer = server.Login()) {
				var received = new System.Collections.Concurrent.BlockingCollection<ConfigObject>();
				watcher.ObjectUpdated += (s, e) => received.Add(e.ConfigObject);
				watcher.UpdatePaths.Add("Servers");

				// Other/B lies outside the watched path; the two events taken are the create and
				// then the delete of Servers/A.
				writer.Create(new ConfigObject("Servers/A", ObjectType.Application));
				writer.Create(new ConfigObject("Other/B", ObjectType.Application));
				writer.Delete("Servers/A");

				ConfigObject update, delete;
				Assert.True(received.TryTake(out update, 15000));
				Assert.True(received.TryTake(out delete, 15000));
				Assert.Equal("Servers/A", update.Name);
				// The object was created as Application but arrives typed CfgApplication, and its
				// deletion arrives as DeletedApplication.
				Assert.Equal(ObjectType.CfgApplication, update.Type);
				Assert.Equal("Servers/A", delete.Name);
				Assert.Equal(ObjectType.DeletedApplication, delete.Type);
				Assert.Equal("Servers/A", watcher.ReceiveObjectUpdates().Name);
			}
		}

		[Fact]
		public void ClientSwitchesToBackupWhenPrimaryIsDown() {
			using (var primary = new SrsTestServer())
			using (var backup = new SrsTestServer())
			using (var client = new SRSClient(primary.Address, backup.Address)) {
				client.Login("admin", "secret");
				Assert.True(client.Create(new ConfigObject("Servers/A", ObjectType.Application)));
				Assert.False(client.IsBackup);

				// Once the primary stops, the next call moves to the backup, which never saw
				// Servers/A, so Get returns null and IsBackup turns true.
				primary.Server.Stop();
				Assert.Null(client.Get("Servers/A"));
				Assert.True(client.IsBackup);
				// The new object lands on the backup, confirmed by a separate client logged in
				// there directly.
				Assert.True(client.Create(new ConfigObject("Servers/B", ObjectType.Application)));
				using (var direct = backup.Login()) {
					Assert.NotNull(direct.Get("Servers/B"));
				}
			}
		}

		[Fact]
		public void ConsoleClientRunsCommandsAndReadsLogs() {
			using (var server = new SrsTestServer())
			using (var client = server.Login())
			using (var console = new SRSConsoleClient(server.Address)) {
				client.Create(new ConfigObject("Servers/A", ObjectType.Application));
				console.Login("admin", "secret");

				console.SendConsoleCommand("show objects Servers/%");
				// Reading the console log twice shows that reading does not clear it; only
				// ResetConsoleLog empties it.
				Assert.Contains("\r\nServers/A\t", console.RequestConsoleLog());
				Assert.Contains("\tEnabled\r\n1 object(s)", console.RequestConsoleLog());
				console.ResetConsoleLog();
				Assert.Equal("", console.RequestConsoleLog());

				string file = Assert.Single(console.RequestLogFiles());
				int size = console.RequestLogFileSize(file);
				Assert.True(size > 0);
				// A time one minute ahead with TimeSpan.Zero returns the whole log, at least as
				// long as the reported size; the same time with one day returns nothing.
				string all = console.RequestLogText(file, DateTime.Now.TimeOfDay.Add(TimeSpan.FromMinutes(1)), TimeSpan.Zero);
				Assert.Contains("\tCreate\r\n", all);
				Assert.True(all.Length >= size);
				Assert.Equal("", console.RequestLogText(file, DateTime.Now.TimeOfDay.Add(TimeSpan.FromMinutes(1)), TimeSpan.FromDays(1)));

				Assert.Equal("The specified file was not found", Assert.Throws<SRSException>(() => console.RequestLogFileSize("missing.log")).Message);
			}
		}

		[Fact]
		public void PasswordServiceRegistryAndUnsupportedCalls() {
			using (var server = new SrsTestServer())
			using (var client = server.Login())
			using (var other = server.Login()) {
				Assert.Equal("SRS stand-in 1.0", client.ServerVersion);
				Assert.True(Math.Abs((client.ServerTime - DateTime.Now).TotalMinutes) < 1);

				// A wrong old password returns false; after a real change, a new client can no
				// longer log in with the old one.
				Assert.False(client.ChangePassword("wrong", "newer"));
				Assert.True(client.ChangePassword("secret", "newer"));
				using (var fresh = new SRSClient(server.Address)) {
					Assert.Throws<SRSException>(() => fresh.Login("admin", "secret"));
					fresh.Login("admin", "newer");
				}

				// A service name stays held by the first client to register it until that client
				// unregisters it.
				Assert.True(client.RegisterService("Example", 0));
				Assert.False(other.RegisterService("Example", 0));
				client.UnregisterService("Example");
				Assert.True(other.RegisterService("Example", 0));

				// Each of these calls throws SRSException; only the first message is checked.
				Assert.Equal("ExecuteQuery is not supported by this server", Assert.Throws<SRSException>(() => client.ExecuteQuery("select 1")).Message);
				Assert.Throws<SRSException>(() => client.ExecuteNonQuery("delete"));
				Assert.Throws<SRSException>(() => client.GenesysLookup("Person", "a%", ""));
				Assert.Throws<SRSException>(() => client.GenesysUpdate("Person", 1, new[] { "a=b" }));
			}
		}

		[Fact]
		public void ConfigObjectPropertyBagWorksOffline() {
			var o = new ConfigObject("Servers/A", ObjectType.CfgApplication, ObjectStatus.Disabled) { Access = AccessLevel.Editor };
			o.Set("Misc", "Port", "1");
			o.Set("", "Host", "h");
			o.Set("Log", "Level", "Info");
			// A value set under section "Misc" is read back as plain "Port", while section "Log"
			// stays in the key as "Log/Level"; an empty or null section adds no prefix.
			Assert.Equal("1", o["Port"]);
			Assert.Equal("Info", o["Log/Level"]);
			Assert.Equal("h", o.Get(null, "Host"));
			o["Port"] = null;
			Assert.Null(o.Get("Misc", "Port"));
			Assert.True(o.Changed);
			// CfgApplication passes Is(Application), and Editor passes Is(Reader) but not
			// Is(Manager).
			Assert.True(o.Is(ObjectType.Application) && o.Is(AccessLevel.Reader) && !o.Is(AccessLevel.Manager) && o.Is(ObjectStatus.Disabled));

			var copy = new ConfigObject("Servers/B", ObjectType.Folder);
			// Only the property bag is copied, and Port is gone after being set to null, leaving
			// two sorted keys.
			copy.CopyFromSortedList(o.ToSortedList());
			Assert.Equal(new[] { "Host", "Log/Level" }, copy.ToSortedList().Keys.Cast<string>());
		}
	}
}
