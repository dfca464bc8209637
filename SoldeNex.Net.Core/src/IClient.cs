using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using SoldeNex.Net.Core;
using SoldeNex.Net.Core.Threading;
using SoldeNex.Net.Core.Log;
using SoldeNex.Net.Core.Xml;
using SoldeNex.Net.Core.Compression;
using SoldeNex.Net.Core.Encoding;
using SoldeNex.Net.Core.Packets;
using SoldeNex.Net.Core.Http;

namespace SoldeNex.Net.Core
{
	/// <summary>
	/// Client packet callback delegate, used for handling incoming packets in client registrations.
	/// </summary>
	public delegate void ClientCallback(ClientSocket client, Packet packet);

	/// <summary>
	/// Event handler for client packet registration callbacks.
	/// </summary>
	public delegate void ClientPacketEventHandler(object sender, ClientPacketEventArgs e);

	/// <summary>
	/// Event handler for client connection events.
	/// </summary>
	public delegate void ConnectingEventHandler(object sender, ConnectingEventArgs e);

	/// <summary>
	/// Public interface for SoldeNex.Net.Core.ClientSocket.
	/// </summary>
	public interface IClient : ILogger
	{
		/// <summary>
		/// Occurs when the Client has successfully logged in to the Server.
		/// </summary>
		event EventHandler LoggedIn;

		/// <summary>
		/// Occurs when client has logged out of the Server.
		/// </summary>
		event EventHandler LoggedOut;

		/// <summary>
		/// Occurs after the Client has automatically reconnected.
		/// </summary>
		event EventHandler Reconnected;

		/// <summary>
		/// Occurs when an Error occurs while communicating with the Server.
		/// </summary>
		event ErrorEventHandler Error;

		/// <summary>
		/// Occurs when the client is failing over.
		/// </summary>
		event EventHandler FailOver;

		/// <summary>
		/// Gets the version of the SoldeNex.Net server at the server.
		/// </summary>
		string Version { get; }

		/// <summary>
		/// Gets whether client is connected or not
		/// </summary>
		bool IsAlive { get; }

		/// <summary>
		/// Gets whether client is connected to a backup server.
		/// </summary>
		/// <remarks>
		/// Returns true if client is connected to backup server.
		/// In a failover scenario a physical server may act as both backup and primary server.
		/// </remarks>
		bool IsBackup { get; }

		/// <summary>
		/// Gets the primary server this client was configured to logon against.
		/// </summary>
		string PrimaryServer { get; }

		/// <summary>
		/// Gets the backup server this client was configured to logon against.
		/// </summary>
		string BackupServer { get; }

		/// <summary>
		/// Gets or sets the socket connect timeout for SoldeNex.Net.Core.ClientSocket.
		/// </summary>
		TimeSpan ConnectTimeout { get; set; }

		/// <summary>
		/// Gets or sets the socket timeout for SoldeNex.Net.Core.ClientSocket.
		/// </summary>
		TimeSpan SocketTimeout { get; set; }

		/// <summary>
		/// Gets session timeout as stipulated by the SoldeNex.Net core server.
		/// </summary>
		TimeSpan SessionTimeout { get; }

		/// <summary>
		/// Gets or sets the packet encoding type used by this client.
		/// </summary>
		IPacketEncoding PacketEncoding { get; set; }

		/// <summary>
		/// Gets the user name used for logging in at the SoldeNex.Net server.
		/// </summary>
		string UserName { get; }

		/// <summary>
		/// Gets the session identity for this client as given by the server.
		/// </summary>
		string SessionId { get; }

		/// <summary>
		/// Gets or sets whether client should throw exceptions when they are incurred.
		/// </summary>
		bool ThrowExceptions { get; set; }

		/// <summary>
		/// Gets or sets whether client should synchronize callbacks through the main GUI thread
		/// for easy handling of GUI events.
		/// </summary>
		/// <remarks>
		/// Wont apply to <see cref="SoldeNex.Net.Core.ClientEventHandler"/> or to polled registrations.
		/// </remarks>
		/// <seealso cref="SoldeNex.Net.Core.ClientSocket.GUIWindow"/>
		/// <exception cref="NotSupportedException">
		/// If GUIWindow is null and SynchronizeCallbacks is being set to true.
		/// </exception>
		bool SynchronizeCallbacks { get; set; }

		/// <summary>
		/// Automatically logs out client
		/// </summary>
		/// <remarks>
		/// Log out should be the last command sent prior to Close() or destroying this
		/// instance.
		/// <seealso cref="Close()"/>
		/// </remarks>
		void LoadBalance();

		/// <summary>
		/// Switches over to backup server.
		/// </summary>
		/// <remarks>
		/// If no backup server is defined, this method sends a LoadBalancePacket and logs out of the server.
		/// </remarks>
		void SwitchOver();

		/// <summary>
		/// Automatically logs in and issue SetSessionPacket
		/// </summary>
		/// <param name="userName">User name for login</param>
		/// <param name="password">Password for log in</param>
		/// <exception cref="LoginException">
		/// If login fails, a LoginException is thrown with details of problem.
		/// </exception>
		void Login(string userName, string password);

		/// <summary>
		/// Logs out user gracefully from SoldeNex.Net core server.
		/// </summary>
		void Logout();

		/// <summary>
		/// Closes client socket connection.
		/// </summary>
		/// <remarks>
		/// Will terminate client connection forcing the server to immediately 
		/// log out user if connection instance is single bound. If session instance is
		/// multi bound; AbandonSessionPacket is sent to the server, the socket is then
		/// immediately terminated. This will leave the session instance open and resumable.
		/// This method should be the last command executed prior to destroying instance.
		/// <seealso cref="Logout()"/>
		/// </remarks>
		void Close();

		/// <summary>
		/// Sends packet to server and fetches response packet if applicable.
		/// </summary>
		/// <remarks>
		/// All exceptions are raised when IClient.ThrowExceptions is true.
		/// If ThrowExceptions is set to false, result of invoke can be null.
		/// </remarks>
		/// <param name="packet">Packet to send</param>
		/// <returns>Packet received from server (can be null).</returns>
		Packet Send(Packet packet);

		/// <summary>
		/// Sends packet to server and fetches response packet if applicable.
		/// </summary>
		/// <remarks>
		/// All exceptions are raised when IClient.ThrowExceptions is true.
		/// If ThrowExceptions is set to false, result of invoke can be null.
		/// </remarks>
		/// <param name="packet">Packet to send</param>
		/// <param name="enableExceptions">If true, exceptions are raised, if any occur.</param>
		/// <returns>Packet received from server (can be null).</returns>
		Packet Send(Packet packet, bool enableExceptions);

		/// <summary>
		/// Invokes all packet requests of given MultiRequestPacket and fetches all
		/// response packets.
		/// </summary>
		/// <param name="multiRequest">MultiRequestPacket to invoke</param>
		/// <returns>Array of packets received from server (can be null).</returns>
		Packet[] MultiSend(MultiRequest multiRequest);

		/// <summary>
		/// Invokes all packet requests of given MultiRequestPacket and fetches all
		/// response packets.
		/// </summary>
		/// <param name="multiRequest">MultiRequestPacket to invoke</param>
		/// <param name="progressCallback">
		/// Callback method called everytime a packet is returned from the server.
		/// This can e.g. be used to display the progress.
		/// </param>
		/// <returns>Array of packets received from server (can be null).</returns>
		Packet[] MultiSend(MultiRequest multiRequest, ClientCallback progressCallback);

		/// <summary>
		/// Registers a client Packet type to isse a callback to at reception from
		/// server.
		/// </summary>
		/// <remarks>
		/// This method simply registers for raising ClientEventHandler
		/// events at reception of a known type.
		/// </remarks>
		/// <param name="packetType">
		/// Type that inherits from SoldeNex.Net.Core.Packets.Packet.
		/// </param>
		/// <exception cref="ArgumentException">
		/// Packet XML tag name has already been registered.
		/// </exception>
		/// <exception cref="ArgumentNullException">
		/// Type is null.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// Type doesn't inherit from SoldeNex.Net.Core.Packets.Packet.
		/// </exception>
		void Register(Type packetType);

		/// <summary>
		/// Same as above, but you can specify a callback at registration time.
		/// </summary>
		/// <param name="packetType">
		/// Type that inherits from SoldeNex.Net.Core.Packets.Packet.
		/// </param>
		/// <param name="callback">
		/// Method conforming with ClientCallback to call at packet reception.
		/// </param>
		/// <exception cref="ArgumentException">
		/// Packet XML tag name has already been registered.
		/// </exception>
		/// <exception cref="ArgumentNullException">
		/// Type or Callback is null.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// Type doesn't inherit from SoldeNex.Net.Core.Packets.Packet.
		/// </exception>
		void Register(Type packetType, ClientCallback callback);

		/// <summary>
		/// Sole method for registering a client side registration.
		/// </summary>
		/// <param name="clientRegistration">
		/// ClientRegistration containing all information needed for client callback.
		/// </param>
		void Register(ClientRegistration clientRegistration);

		/// <summary>
		/// Registers all client types in the given Assembly.
		/// </summary>
		/// <seealso cref="ClientRegistrationAttribute"/>
		/// <param name="assembly">Assembly that holds types to scan.</param>
		/// <exception cref="ArgumentNullException">Assembly is null.</exception>
		void RegisterAll(Assembly assembly);

		/// <summary>
		/// Unregisters any previously Registered client packet type.
		/// </summary>
		/// <param name="packetType">Type being previously registered as a client packet.</param>
		/// <exception cref="ArgumentNullException">Packet is null.</exception>
		/// <exception cref="ArgumentException">Packet has not been registered.</exception>
		void Unregister(Type packetType);

		/// <summary>
		/// Unregisters any previously Registered client packet type.
		/// </summary>
		/// <param name="xmlTagName">XML tag name of previously regsitered packet type.</param>
		/// <exception cref="ArgumentNullException">XmlTagName is null.</exception>
		/// <exception cref="ArgumentException">Packet has not been registered.</exception>
		void Unregister(string xmlTagName);

		/// <summary>
		/// Unregisters any previously Registered client packet type.
		/// </summary>
		/// <param name="clientRegistration">
		/// ClientRegistration being previously registered as a client packet.
		/// </param>
		/// <exception cref="ArgumentNullException">Packet is null.</exception>
		/// <exception cref="ArgumentException">Packet has not been registered.</exception>
		void Unregister(ClientRegistration clientRegistration);

		/// <summary>
		/// Unregisters all Client types in the given Assembly.
		/// </summary>
		/// <seealso cref="ClientRegistrationAttribute"/>
		/// <param name="assembly">Assembly that holds types to unregister.</param>
		/// <exception cref="ArgumentNullException">Assembly is null.</exception>
		void UnregisterAll(Assembly assembly);

		/// <summary>
		/// Processes a packet as if it came from server.
		/// </summary>
		/// <remarks>
		/// Routes packet through the registered callbacks for routing purposes, etc.
		/// Useful especially for GUI clients to route packets from multiple clients
		/// to a centralized client instance.
		/// </remarks>
		/// <param name="packet">Packet to process.</param>
		void ProcessPacket(Packet packet);

		/// <summary>
		/// Processes a packet as if it came from server, only issues callback
		/// for specified ClientRegistration.
		/// </summary>
		/// <remarks>
		/// Routes packet through the registered callbacks for routing purposes, etc.
		/// Useful especially for GUI clients to route packets from multiple clients
		/// to a centralized client instance.
		/// </remarks>
		/// <param name="packet">Packet to process.</param>
		/// <param name="clientRegistration">
		/// ClientRegistration to use for issuing callback for given packet.
		/// </param>
		void ProcessPacket(ClientRegistration clientRegistration, Packet packet);
	}
}
