using System;
using System.Runtime.Serialization;

namespace SoldeNex.Net.Core.Threading
{
    /// <summary>
    /// A worker thread was started or stopped twice.
    /// </summary>
    [Serializable]
    public class WorkerThreadException : LibraryException
    {
        public WorkerThreadException(string message) : base(message)
        {
        }

        protected WorkerThreadException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
