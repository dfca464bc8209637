/*
 * Hosts a RepositoryServer on a loopback port with one Manager user and its own temporary log
 * folder. The port constructor lets a test restart a server where an earlier one ran; Dispose
 * stops the server and removes the logs, ignoring IOException, which also covers a folder that was
 * never created.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SoldeNex.Net.SRS;
using SrsServer;

namespace Enterprise.Tests.NetSRS
{
	/// <summary>The SRS stand-in on a free loopback port with user admin/secret (Manager).</summary>
	internal sealed class SrsTestServer : IDisposable
	{
		public readonly RepositoryServer Server;
		private readonly string logs = Path.Combine(Path.GetTempPath(), "srs-test-" + Guid.NewGuid().ToString("N"));

		public SrsTestServer() : this(FreePort()) {
		}

		public SrsTestServer(int port) {
			Server = new RepositoryServer(port) { LogDirectory = logs };
			Server.AddUser("admin", "secret", AccessLevel.Manager);
			Server.Start();
		}

		public string Address {
			get { return "127.0.0.1:" + Server.Port; }
		}

		/// <summary>
		/// The returned client is already logged in as admin; the caller disposes it.
		/// </summary>
		public SRSClient Login() {
			SRSClient client = new SRSClient(Address);
			client.Login("admin", "secret");
			return client;
		}

		public static int FreePort() {
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public void Dispose() {
			Server.Stop();
			try { Directory.Delete(logs, true); } catch (IOException) { }
		}
	}
}
