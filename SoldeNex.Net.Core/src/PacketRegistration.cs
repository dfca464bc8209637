/*
 * Describes one handled packet type: the Packet subclass, the XML tag it appears under, its
 * assembly name, whether it needs an authenticated session, an optional description and an
 * optional callback. Every constructor goes through the PacketType setter, so the type check and
 * the derived tag and assembly names are computed when the registration is built. DoCallback
 * invokes the handler and tells the caller whether one was set.
 */
using System;
using System.Xml.Serialization;

namespace SoldeNex.Net.Core
{
	/// <summary>
	/// Contains a registration for a packet type.
	/// </summary>
	public class PacketRegistration
	{
		#region Public properties

		private Type packetType;
		public Type PacketType
		{
			get { return packetType; }
			set {
				if (value == null) throw new ArgumentNullException("value");
				// IsSubclassOf is false for Packet itself, so only strict subclasses are accepted.
				if (!value.IsSubclassOf(typeof(Packet))) throw new ArgumentException(string.Format("{0} must extend base class SoldeNex.Net.Core.Packet", value.FullName));

				packetType = value;

				// The tag defaults to the class name and is replaced by the ElementName of an
				// XmlRootAttribute found on the type or its bases; a class marked
				// [XmlRoot("Ping")] gets tag Ping, while an empty ElementName keeps the class
				// name.
				tagName = value.Name;
				object[] attributes = value.GetCustomAttributes(typeof(XmlRootAttribute), true);
				XmlRootAttribute rootAttribute = attributes.Length > 0 ? attributes[0] as XmlRootAttribute : null;
				if (rootAttribute != null && !string.IsNullOrEmpty(rootAttribute.ElementName)) tagName = rootAttribute.ElementName;

				assemblyName = value.Assembly.GetName().Name;
			}
		}

		private string tagName;
		public string TagName
		{
			get { return tagName; }
		}

		private string assemblyName;
		public string AssemblyName
		{
			get { return assemblyName; }
		}

		private PacketCallback callback;
		public PacketCallback Callback
		{
			get { return callback; }
			set { callback = value; }
		}

		/// <summary>
		/// Registrations require authentication unless a constructor is given false.
		/// </summary>
		private bool requiresAuthentication = true;
		public bool RequiresAuthentication
		{
			get { return requiresAuthentication; }
			set { requiresAuthentication = value; }
		}

		private string description;
		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		#endregion

		#region Constructors

		public PacketRegistration(Type packetType) : this(packetType, true)
		{
		}

		public PacketRegistration(Type packetType, string description) : this(packetType, true, description)
		{
		}

		public PacketRegistration(Type packetType, bool requiresAuthentication)
		{
			PacketType = packetType;
			this.requiresAuthentication = requiresAuthentication;
		}

		public PacketRegistration(Type packetType, bool requiresAuthentication, string description)
		{
			PacketType = packetType;
			this.requiresAuthentication = requiresAuthentication;
			this.description = description;
		}

		public PacketRegistration(Type packetType, PacketCallback callback) : this(packetType, true, callback)
		{
		}

		public PacketRegistration(Type packetType, PacketCallback callback, string description) : this(packetType, true, callback, description)
		{
		}

		public PacketRegistration(Type packetType, bool requiresAuthentication, PacketCallback callback)
		{
			PacketType = packetType;
			this.requiresAuthentication = requiresAuthentication;
			this.callback = callback;
		}

		public PacketRegistration(Type packetType, bool requiresAuthentication, PacketCallback callback, string description)
		{
			PacketType = packetType;
			this.requiresAuthentication = requiresAuthentication;
			this.callback = callback;
			this.description = description;
		}

		#endregion

		#region Public methods

		public bool DoCallback(ServerConnection connection, ServerSession session, Packet packet)
		{
			if (callback != null)
			{
				callback(connection, session, packet);
				return true;
			}

			// False tells the caller that no callback is set and the packet was not handled here.
			return false;
		}

		#endregion
	}
}
