/*
 * ClientException that also carries the primary and backup server strings given when connecting
 * failed, and exposes them through two read-only properties.
 */
using System;
using System.Runtime.Serialization;

namespace SoldeNex.Net.Core
{
    /// <summary>
    /// No connection could be established to the primary (or backup) server.
    /// </summary>
    [Serializable]
    public class ConnectionException : ClientException
    {
        private readonly string primaryServer;
        private readonly string backupServer;

        public string PrimaryServer
        {
            get { return primaryServer; }
        }

        public string BackupServer
        {
            get { return backupServer; }
        }

        public ConnectionException(string message, string primaryServer, string backupServer)
            : base(message)
        {
            this.primaryServer = primaryServer;
            this.backupServer = backupServer;
        }

        /// <summary>
        /// Only the base data is restored here; the two server fields are not read from info, so
        /// both are null after deserialization.
        /// </summary>
        protected ConnectionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
