// Stand-in for the SRS repository server: the console program that starts it.
using System;
using System.IO;
using System.Threading;

namespace SrsServer
{
	/// <summary>
	/// SrsServer [port] [--port N] [--user name:password:AccessLevel]... [--users file] [--logs dir]
	/// Without --user and --users the users come from users.txt beside the program.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args) {
			int port = 8110;
			string usersFile = null;
			string logs = null;
			var userDefinitions = new System.Collections.Generic.List<string>();
			try {
				for (int i = 0; i < args.Length; i++) {
					switch (args[i]) {
						case "--port": port = int.Parse(args[++i]); break;
						case "--user": userDefinitions.Add(args[++i]); break;
						case "--users": usersFile = args[++i]; break;
						case "--logs": logs = args[++i]; break;
						default: port = int.Parse(args[i]); break;
					}
				}
			}
			catch (Exception) {
				Console.Error.WriteLine("usage: SrsServer [port] [--port N] [--user name:password:AccessLevel]... [--users file] [--logs dir]");
				return 2;
			}

			using (RepositoryServer server = new RepositoryServer(port)) {
				if (logs != null) server.LogDirectory = logs;
				if (usersFile == null && userDefinitions.Count == 0) {
					usersFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users.txt");
				}
				if (usersFile != null) server.LoadUsers(usersFile);
				foreach (string user in userDefinitions) {
					server.AddUser(user);
				}
				server.Start();
				Console.WriteLine("SRS stand-in listening on {0} (logs in {1}); Ctrl+C stops it", server.Url, server.LogDirectory);

				ManualResetEvent stop = new ManualResetEvent(false);
				Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
				stop.WaitOne();
			}
			return 0;
		}
	}
}
