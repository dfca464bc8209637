/*
 * Defines an exception type derived from LibraryException. It offers the usual empty, message and
 * message-with-inner constructors, plus the protected serialization constructor that lets
 * instances be rebuilt from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace SoldeNex.Net.Core
{
    [Serializable]
    public class FailOverException : LibraryException
    {
        public FailOverException()
        {
        }

        public FailOverException(string message) : base(message)
        {
        }

        public FailOverException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected FailOverException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
