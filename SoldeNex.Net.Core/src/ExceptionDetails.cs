/*
 * Captures an exception's type name, message, source, stack trace, inner chain and LoginException
 * status as XML-serializable properties, and rebuilds an Exception from them on the other side.
 * The constructor flattens a live exception recursively. The lazy Exception getter first turns the
 * stored fields into a ServerException chain. It then tries to recreate the named type through its
 * (string, Exception) constructor. If that fails, it returns a ServerException whose message is
 * prefixed with the short type name.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using SoldeNex.Net.Core.Packets;

namespace SoldeNex.Net.Core
{
	/// <summary>
	/// A serializable exception class to contain exceptions while transversing between server and client.
	/// </summary>
	[Serializable]
	public class ExceptionDetails
	{
		/// <summary>
		/// This caches the Exception getter's result. It is set directly when built from a live
		/// exception, so the getter then returns that original instance.
		/// </summary>
		private Exception exception = null;

		#region Constructors

		public ExceptionDetails()
		{
		}

		public ExceptionDetails(Exception exception)
		{
			this.exception = exception;
			this.typeName = exception.GetType().AssemblyQualifiedName;
			if (exception.InnerException != null)
				this.innerException = new ExceptionDetails(exception.InnerException);
			this.message = exception.Message;
			this.source = exception.Source;
			this.stackTrace = exception.StackTrace;
			// The status of a LoginException is not part of its (string, Exception) constructor.
			LoginException loginException = exception as LoginException;
			if (loginException != null)
				this.status = loginException.Status.ToString();
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets the client exception that corrosponds to types exception details.
		/// </summary>
		[XmlIgnore]
		public Exception Exception
		{
			get
			{
				if (exception == null)
				{
					// Inner details rebuild through their own getter inside CreateServerException,
					// so the chain is built from the innermost exception outward.
					exception = CreateClientException(CreateServerException());
				}
				return exception;
			}
		}

		[XmlAttribute]
		public string TypeName { get { return typeName; } set { typeName = value; } }

		public ExceptionDetails InnerException { get { return innerException; } set { innerException = value; } }

		[XmlAttribute]
		public string Message { get { return message; } set { message = value; } }

		[XmlAttribute]
		public string Source { get { return source; } set { source = value; } }

		public string StackTrace { get { return stackTrace; } set { stackTrace = value; } }

		[XmlAttribute]
		public string Status { get { return status; } set { status = value; } }
		#endregion

		#region Private Members

		Exception CreateServerException()
		{
			if (innerException == null)
				return new ServerException(this);
			return new ServerException(this, innerException.Exception);
		}

		Exception CreateClientException(Exception serverException)
		{
			// Any failure here falls through to the ServerException fallback below. This covers an
			// unknown type, a missing or throwing constructor, and an unparsable status.
			try
			{
				// Fetching type
				Type type = Type.GetType(typeName, false);
				if (type != null)
				{
					ConstructorInfo ci =
						type.GetConstructor(
							new Type[] { typeof(string), typeof(Exception) });
					if (ci != null)
					{
						Exception result = (Exception)ci.Invoke(
							new object[] { message, serverException });
						// The status is parsed back by enum name, matching the ToString call in
						// the constructor.
						if (status != null && result is LoginException)
							((LoginException)result).Status = (LoginStatus)Enum.Parse(typeof(LoginStatus), status);
						return result;
					}
				}
			}
			catch { }

			// Keeps only the part before the first comma, so "A.B, Asm" gives "A.B"; a name
			// without a comma is used whole.
			int indx = typeName.IndexOf(',');
			string trueTypeName = (indx > 0 ? typeName.Substring(0, indx) : typeName);
			return new ServerException(trueTypeName + ": " + message, serverException);
		}
		#endregion

		#region Private Fields

		string typeName;

		ExceptionDetails innerException;

		string message;

		string source;

		string stackTrace;

		string status;

		#endregion
	}
}
