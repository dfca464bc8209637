/*
 * Root exception type of the library, which ClientException and WorkerThreadException derive from;
 * each constructor only forwards to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace SoldeNex.Net.Core
{
    /// <summary>
    /// Common base exception of the library.
    /// </summary>
    [Serializable]
    public class LibraryException : Exception
    {
        public LibraryException()
        {
        }

        public LibraryException(string message) : base(message)
        {
        }

        public LibraryException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor, needed so the Serializable type can be rebuilt from
        /// SerializationInfo.
        /// </summary>
        protected LibraryException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
