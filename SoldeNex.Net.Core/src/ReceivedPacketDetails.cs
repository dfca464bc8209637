/*
 * Pairs a client registration with a received packet, so that the registration's callback can be
 * run later against a client socket, with any failure logged through that socket.
 */
namespace SoldeNex.Net.Core
{
    using System;

    internal sealed class ReceivedPacketDetails
    {
        #region Constructors

        public ReceivedPacketDetails(ClientRegistration clientRegistration, Packet packet)
        {
            this.clientRegistration = clientRegistration;
            this.packet = packet;
        }

        #endregion

        #region Public properties

        public ClientRegistration ClientRegistration
        {
            get { return clientRegistration; }
        }

        #endregion

        #region Public methods

        public void DoCallback(object state)
        {
            // state must be a ClientSocket. The cast sits outside the try, so a wrong type throws
            // without being logged.
            ClientSocket clientSocket = (ClientSocket)state;
            try
            {
                clientRegistration.DoCallback(clientSocket, packet);
            }
            catch (Exception e)
            {
                clientSocket.Log.Error("{0}", e);
                // When ThrowExceptions is off, the exception stops here after logging.
                if (clientSocket.ThrowExceptions)
                    throw;
            }
        }

        #endregion

        #region Private fields

        private readonly ClientRegistration clientRegistration;
        private readonly Packet packet;

        #endregion
    }
}
