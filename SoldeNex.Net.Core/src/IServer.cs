using System;

using SoldeNex.Net.Core;
using SoldeNex.Net.Core.Threading;
using SoldeNex.Net.Core.Log;
using SoldeNex.Net.Core.Encoding;

namespace SoldeNex.Net.Core
{
	/// <summary>
	/// Status codes for LoginPacket.
	/// <seealso cref="SoldeNex.Net.Core.Packets.LoginPacket"/>
	/// </summary>
	public enum LoginStatus
	{
		/// <summary>
		/// Values are implicit and start at zero, so Success is 0; inserting a member renumbers
		/// every status after it on the wire.
		/// </summary>
		Success,
		GeneralFailure,
		InvalidLogin,
		InvalidUserName,
		InvalidPassword,
		InvalidLicense,
		LicenseHasExpired,
		LicenseLimitReached,
		MissingInformation,
		AccessDenied,
		SecurityViolation,
		InternalError,
		/// <summary>
		/// Status never set; the server answers it as GeneralFailure.
		/// </summary>
		Unknown
	}

	/// <summary>
	/// Status codes for LogoutPacket.
	/// <seealso cref="SoldeNex.Net.Core.Packets.LogoutPacket"/>
	/// </summary>
	public enum LogoutStatus
	{
		/// <summary>
		/// Success is pinned to 0; the remaining codes follow in declaration order, so append new
		/// ones at the end.
		/// </summary>
		Success = 0,
		NoSession,
		NotLoggedIn,
		GeneralFailure
	}

	/// <summary>
	/// Status codes for ReconnectPacket.
	/// <seealso cref="SoldeNex.Net.Core.Packets.ReconnectPacket"/>
	/// </summary>
	public enum ReconnectStatus
	{
		/// <summary>
		/// Implicit numbering from zero; keep the order stable because the numeric value is what
		/// clients compare against.
		/// </summary>
		Success,
		GeneralFailure,
		NoSession,
		SessionInUse,
		UnknownSession,
		InternalError
	}

	/// <summary>
	/// Delegate used for easier registering callbacks
	/// </summary>
	public delegate void PacketCallback(ServerConnection connection, ServerSession session, Packet packet);

	/// <summary>
	/// Public interface for SoldeNex.Net.Core.ServerSocket.
	/// </summary>
	public interface IServer : IService, ILogger
	{
		/// <summary>
		/// Raised before login is accepted, giving the host a chance to accept or reject the
		/// credentials.
		/// </summary>
		event PacketEventHandler Authenticate;
		event PacketEventHandler LoggedIn;
		event PacketEventHandler Reconnected;
		event PacketEventHandler LoggingOut;
		string Version { get; }
		ISessionHandler SessionHandler { get; set; }
		IPacketEncoding PacketEncoding { get; set; }
		/// <summary>
		/// Sessions idle longer than this are dropped by the session handler's timeout check.
		/// </summary>
		TimeSpan SessionTimeout { get; set; }

		PacketRegistration Register(Type packetType);
		PacketRegistration Register(Type packetType, bool requiresAuthentication);
		PacketRegistration Register(Type packetType, PacketCallback callback);
		PacketRegistration Register(Type packetType, PacketCallback callback, string description);
		PacketRegistration Register(Type packetType, bool requiresAuthentication, PacketCallback callback);
		/// <summary>
		/// The overloads differ only in which of authentication flag, callback and description are
		/// supplied.
		/// </summary>
		PacketRegistration Register(Type packetType, bool requiresAuthentication, PacketCallback callback, string description);

		PacketRegistration Register(PacketRegistration packetRegistration);

		void Unregister(Type packetType);
		void Unregister(string xmlTagName);
		void Unregister(PacketRegistration packetRegistration);
	}
}
