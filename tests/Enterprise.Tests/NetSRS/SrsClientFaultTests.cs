/*
 * Checks how SRSClient behaves on a SOAP fault, on IPv6 literal addresses and after its server
 * restarts. The fault test serves hand-written SOAP from an HttpListener on a background thread,
 * and the restart test reuses the same port so the client's stored address stays valid.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using SoldeNex.Net.SRS;
using Xunit;

namespace Enterprise.Tests.NetSRS
{
	public class SrsClientFaultTests
	{
		[Fact]
		public void FaultWithoutServerPrefixBecomesSrsException() {
			int port = SrsTestServer.FreePort();
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			// Answers requests one at a time until listener.Close in the finally block makes
			// GetContext throw, which the empty catch turns into the end of the thread.
			var thread = new Thread(() => {
				try {
					while (true) {
						HttpListenerContext context = listener.GetContext();
						string request = new StreamReader(context.Request.InputStream).ReadToEnd();
						// Only a request naming GetServerVersion gets a normal reply; every other
						// call gets a fault whose faultstring the client is expected to surface.
						string body = request.Contains("GetServerVersion")
							? "<q1:GetServerVersionResponse xmlns:q1=\"http://api.example/wsdl/srs\"><return>1</return></q1:GetServerVersionResponse>"
							: "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>Database is down</faultstring></soap:Fault>";
						byte[] data = Encoding.UTF8.GetBytes("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + body + "</soap:Body></soap:Envelope>");
						// The fault body goes out with status 500, the version reply with 200.
						context.Response.StatusCode = body.Contains("Fault") ? 500 : 200;
						context.Response.ContentType = "text/xml; charset=utf-8";
						context.Response.OutputStream.Write(data, 0, data.Length);
						context.Response.Close();
					}
				}
				catch (Exception) {
				}
			}) { IsBackground = true };
			thread.Start();
			try {
				using (var client = new SRSClient("127.0.0.1:" + port)) {
					Assert.Equal("Database is down", Assert.Throws<SRSException>(() => client.ServerTime).Message);
				}
			}
			finally {
				listener.Close();
			}
		}

		[Fact]
		public void Ipv6LiteralAddressGetsBrackets() {
			// A bare "::1" gets brackets and port 8110, "[::1]:8111" keeps its port, and both gain
			// the /config path.
			using (var client = new SRSClient("::1", "[::1]:8111")) {
				Assert.Equal("http://[::1]:8110/config", client.PrimaryServer);
				Assert.Equal("http://[::1]:8111/config", client.BackupServer);
			}
		}

		[Fact]
		public void LostSessionLogsInAgainAndRegistersUpdatePathsAgain() {
			var server = new SrsTestServer();
			int port = server.Server.Port;
			using (var watcher = server.Login()) {
				watcher.UpdateInterval = TimeSpan.FromMilliseconds(200);
				watcher.UpdatePaths.Add("Servers");
				string firstSession = watcher.SessionId;
				server.Dispose();

				// The restarted server starts empty, so a null Get and a new session id show the
				// watcher logged in again by itself.
				using (var restarted = new SrsTestServer(port))
				using (var writer = restarted.Login()) {
					Assert.Null(watcher.Get("Servers/A"));
					Assert.NotEqual(firstSession, watcher.SessionId);

					var received = new ManualResetEvent(false);
					watcher.ObjectUpdated += (s, e) => received.Set();
					writer.Create(new ConfigObject("Servers/A", ObjectType.Application));
					// An update event within 15 seconds shows the "Servers" watch path was
					// registered again with the new server.
					Assert.True(received.WaitOne(15000));
				}
			}
		}
	}
}
