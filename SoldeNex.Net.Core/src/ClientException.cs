/*
 * Exception for client socket failures, a LibraryException subtype whose constructors pass the
 * message, inner exception or serialized data straight to the base.
 */
using System;
using System.Runtime.Serialization;

namespace SoldeNex.Net.Core
{
    /// <summary>
    /// Error of the client socket.
    /// </summary>
    [Serializable]
    public class ClientException : LibraryException
    {
        public ClientException(string message) : base(message)
        {
        }

        public ClientException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets the serializer rebuild a thrown instance.
        /// </summary>
        protected ClientException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
