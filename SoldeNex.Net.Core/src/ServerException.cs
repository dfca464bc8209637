/*
 * Lets an exception report error information held in an ExceptionDetails object. When that object
 * is present, Message, Source, StackTrace and ToString read from it instead of from the base
 * exception. When it is null, every override falls back to the base behaviour. The details object
 * is written to and read back from SerializationInfo under one key, so it survives serialization.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SoldeNex.Net.Core
{
    [Serializable]
    public class ServerException : LibraryException
    {
        private ExceptionDetails exceptionDetails;


        public override string Message
        {
            get
            {
                if (exceptionDetails == null)
                {
                    return base.Message;
                }
                // Example: details with TypeName "IOException" and Message "disk full" give
                // "IOException: disk full".
                return exceptionDetails.TypeName + ": " + exceptionDetails.Message;
            }
        }

        public override string Source
        {
            get
            {
                if (exceptionDetails == null)
                {
                    return base.Source;
                }
                return exceptionDetails.Source;
            }
            set
            {
                if (exceptionDetails == null)
                {
                    base.Source = value;
                }
                else
                {
                    // With details present, the new value goes into the details object and the
                    // base Source stays unchanged, so the getter returns the value just set.
                    exceptionDetails.Source = value;
                }
            }
        }

        public override string StackTrace
        {
            get
            {
                if (exceptionDetails == null)
                {
                    return base.StackTrace;
                }
                return exceptionDetails.StackTrace;
            }
        }


        public ServerException()
        {
        }

        public ServerException(string message) : base(message)
        {
        }

        public ServerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        internal ServerException(ExceptionDetails exceptionDetails)
        {
            this.exceptionDetails = exceptionDetails;
        }

        internal ServerException(ExceptionDetails exceptionDetails, Exception innerException)
            : base("", innerException)
        {
            this.exceptionDetails = exceptionDetails;
        }

        protected ServerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // This must use the same key that GetObjectData writes, or the details come back
            // missing after deserialization.
            exceptionDetails = (ExceptionDetails)info.GetValue("exceptionDetails", typeof(ExceptionDetails));
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("exceptionDetails", exceptionDetails, typeof(ExceptionDetails));
        }

        public override string ToString()
        {
            if (exceptionDetails != null)
            {
                // The text is built only from the details-based Message and StackTrace, not from
                // base.ToString.
                return Message + Environment.NewLine + StackTrace;
            }
            return base.ToString();
        }
    }
}
