// Stand-in for the EnterpriseInsight server process: starts InsightServer on 127.0.0.1.
// Usage: mono EnterpriseInsightServer.exe --port N [--role NAME]... [--user NAME:PASSWORD]... [--no-bulk-load]
// Console commands: "tree" prints the element hierarchy, "quit" stops.
using System;
using System.Threading;

namespace EnterpriseInsightServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			var port = 18080;
			var store = new InsightStore();
			try
			{
				for (int i = 0; i < args.Length; i++)
				{
					switch (args[i])
					{
						case "--port":
							port = int.Parse(args[++i]);
							break;
						case "--role":
							store.AddRole(args[++i]);
							break;
						case "--user":
							string[] parts = args[++i].Split(new[] {':'}, 2);
							store.AddUser(parts[0], parts.Length > 1 ? parts[1] : null);
							break;
						case "--no-bulk-load":
							store.FailChunkLoad = true;
							break;
						default:
							throw new ArgumentException("unknown option " + args[i]);
					}
				}
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex.Message);
				Console.Error.WriteLine("Usage: EnterpriseInsightServer.exe --port N [--role NAME]... [--user NAME:PASSWORD]... [--no-bulk-load]");
				return 2;
			}

			var server = new InsightServer(port, store);
			server.Start();
			Console.WriteLine("EnterpriseInsight stand-in listening; InsightUrl = " + server.BaseUrl);
			string line;
			while ((line = Console.ReadLine()) != "quit")
			{
				if (line == null)
				{
					// No console: run until the process is stopped.
					Thread.Sleep(Timeout.Infinite);
				}
				else if (line == "tree")
				{
					Console.Write(store.PrintTree());
				}
			}
			server.Stop();
			return 0;
		}
	}
}
