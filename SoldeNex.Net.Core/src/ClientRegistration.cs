/*
 * Ties a Packet subclass to an optional callback and derives the XML tag name for that type.
 * Setting PacketType validates the type and fixes the tag; DoCallback then passes a client and
 * packet to the callback when one is set.
 */
namespace SoldeNex.Net.Core
{
    using System.Xml.Serialization;
    using System;

    public class ClientRegistration
    {
        private Type packetType;
        private String tagName;
        private ClientCallback callback;

        public Type PacketType
        {
            get { return this.packetType; }
            set 
            {
                if (value == null) 
                {
                    throw new ArgumentNullException("value");
                }

                // IsSubclassOf is false for Packet itself, so only strict subclasses pass.
                if (!value.IsSubclassOf(typeof(Packet))) 
                {
                    throw new ArgumentException(String.Format("{0} must extend base class interface {1}", value.FullName, typeof(Packet).FullName));
                }

                this.packetType = value;
                // The type name is the default tag: a class LoginPacket gives "LoginPacket" unless
                // XmlRoot("login") makes it "login".
                this.tagName = value.Name;
                // Extract root node name from packet type.
                object[] rootAttrs = (value.GetCustomAttributes(typeof(XmlRootAttribute), true));
                // Inherited XmlRoot attributes count too; only the first one found is used.
                XmlRootAttribute rootAttr = (rootAttrs.Length > 0) ? (rootAttrs[0] as XmlRootAttribute) : null;
                if (rootAttr != null && !String.IsNullOrEmpty(rootAttr.ElementName)) 
                {
                    // An XmlRoot with no element name keeps the type name as the tag.
                    this.tagName = rootAttr.ElementName;
                }
            }
        }

        public String TagName
        {
            get {  return this.tagName; }
        }

        public ClientCallback Callback {
            get { return this.callback; }
            set { this.callback = value; }
        }

        public bool HasCallback
        {
            get { return (this.callback != null); }
        }
        
        public ClientRegistration(Type packetType)
        {
            // Going through the setter gives constructors the same validation and tag derivation.
            this.PacketType = packetType;
        }

        public ClientRegistration(Type packetType, ClientCallback callback)
        {
            this.PacketType = packetType;
            this.callback = callback;
        }

        /// <summary>
        /// Returns true only when a callback exists and was invoked.
        /// </summary>
        public bool DoCallback(ClientSocket client, Packet packet)
        {
            if (this.callback != null)
            {
                this.callback(client, packet);
                return true;
            }
            return false;
        }
    }
}
