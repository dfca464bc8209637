/*
 * Gives the code that handles one received packet a view of the connection the packet came in on.
 * Almost every member forwards to the shared ServerConnectionContext. Each instance also keeps the
 * id of the request it answers and its own send count. Send stamps that id on responses and, on
 * every 64th send, first waits for the client to acknowledge that id.
 */
namespace SoldeNex.Net.Core
{
    using System;
    using System.Reflection;
    using System.Diagnostics;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Security.Permissions;
    using SoldeNex.Net.Core.Encoding;
    using SoldeNex.Net.Core.Log;
    using SoldeNex.Net.Core.Packets;

    public class ServerConnection
    {
        #region Constructors

        /// <summary>
        /// Used by ServerConnectionContext, which sets context to itself.
        /// </summary>
        protected ServerConnection()
        {
        }

        public ServerConnection(ServerConnectionContext serverConnectionContext, int packetId)
        {
            if (serverConnectionContext == null)
                throw new ArgumentNullException("serverConnectionContext");
            this.context = serverConnectionContext;
            // packetId is the Id of the request being answered, or 0 when there is none.
            this.currentPacketId = packetId;
        }

        #endregion

        #region Public properties

        public ServerSocket Server
        {
            get { return this.context.Server; }
        }

        public Socket Client
        {
            get { return this.context.Client; }
        }

        public ILog Log
        {
            get { return context.Server.Log; }
        }

        public virtual ServerSession Session
        {
            get { return this.context.Session; }
        }

        public virtual IPAddress ClientIPAddress
        {
            get { return this.context.ClientIPAddress; }
        }

        public int LoginAttempts
        {
            get { return context.LoginAttempts; }
        }

        public int CurrentPacketId
        {
            get { return currentPacketId; }
        }

        public int SendCount
        {
            get { return this.sendCount; }
        }

        public bool HttpMode
        {
            get { return this.context.HttpMode; }
        }

        /// <summary>
        /// The packet encoding instance of this connection, e.g. a DynamicPacketEncoding to switch.
        /// </summary>
        public IPacketEncoding PacketEncoding
        {
            get { return this.context.PacketEncoding; }
        }

        #endregion

        #region Public methods

        public void Close()
        {
            context.Close();
        }

        public virtual void Send(Packet packet)
        {
            if (packet == null)
                throw new ArgumentNullException("packet");
            Stopwatch sw = Stopwatch.StartNew();
            // Every 64th send (sendCount 64, 128, ...) waits unless acknowledgement has been
            // switched off: 64 & 0x3F is 0, while 65 & 0x3F is 1. The wait pauses 10 ms and then
            // polls every 5 ms for up to 5 seconds.
            if (this.sendCount > 0 && (this.sendCount & 0x3F) == 0 && !context.DisableAcknowledge)
            {
                Stopwatch waitSw = Stopwatch.StartNew();
                Thread.Sleep(10);
                // IsAcknowledged consumes the matching id, so each acknowledgement releases only
                // one wait.
                while (!context.IsAcknowledged(this.currentPacketId) && waitSw.ElapsedMilliseconds < 5000)
                    Thread.Sleep(5);
                if (waitSw.ElapsedMilliseconds >= 5000)
                {
                    Log.Info("A timeout occurred while waiting for an acknowledge packet");
                    // A timeout switches waiting off for the whole connection context, not only
                    // for this instance.
                    context.DisableAcknowledge = true;
                }
            }
            Response response = packet as Response;
            if (response != null)
                response.Id = this.currentPacketId;
            this.sendCount++;
            context.Send(packet);
            // The recorded time includes any acknowledgement wait.
            Performance.Add("ServerConnection.Send", sw.Elapsed);
        }

        internal void SetSession(ServerSession newSession)
        {
            context.SetSession(newSession);
        }

        internal void IncreaseLoginAttempts()
        {
            context.IncreaseLoginAttempts();
        }

        internal void AddAcknowledge(int id)
        {
            context.AddAcknowledge(id);
        }

        /// <summary>
        /// Caches, per type, whether DisableDebugAttribute is declared on it or inherited. The lock
        /// is needed because the cache is static and shared by every connection.
        /// </summary>
        internal static bool DisableDebug(Type type)
        {
            lock (disableDebugCollection)
            {
                bool result;
                if (!disableDebugCollection.TryGetValue(type, out result))
                {
                    object[] array = type.GetCustomAttributes(typeof(DisableDebugAttribute), true);
                    result = (array != null) && (array.Length > 0);
                    disableDebugCollection[type] = result;
                }
                return result;
            }
        }

        #endregion

        #region Static fields and constants

        private static readonly Dictionary<Type, bool> disableDebugCollection = new Dictionary<Type, bool>();

        #endregion

        internal ServerConnectionContext context;
        private readonly int currentPacketId;
        private int sendCount;
    }
}
