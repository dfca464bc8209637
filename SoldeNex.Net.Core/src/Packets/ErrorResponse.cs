/*
 * Wraps an exception for sending as a response packet, holding it as ExceptionDetails and exposing
 * it to XML serialization twice: as a binary-formatted byte array and as the ExceptionDetails
 * object itself.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace SoldeNex.Net.Core.Packets
{
	[Serializable]
	[XmlRoot("ErrorResponse", Namespace="", IsNullable=false)]
	public class ErrorResponse : Response
	{
		#region Public properties

		private ExceptionDetails exceptionDetails;
		[XmlIgnore]
		public Exception Exception
		{
			get { return exceptionDetails.Exception; }
		}

		[XmlElement("Exception")]
		public byte[] SerializedException
		{
			get
			{
				try
				{
					using (MemoryStream stream = new MemoryStream(65536))
					{
						// An exception type that the BinaryFormatter cannot serialize yields null
						// instead of throwing.
						new BinaryFormatter().Serialize(stream, exceptionDetails.Exception);
						stream.Close();
						return stream.ToArray();
					}
				}
				catch (System.Runtime.Serialization.SerializationException)
				{
					return null;
				}
			}
			// Incoming bytes are discarded, so after XML deserialization the exception comes only
			// from the SException element.
			set
			{
			}
		}

		[XmlElement("SException")]
		public ExceptionDetails SerializableException
		{
			get { return exceptionDetails; }
			set { exceptionDetails = value; }
		}

		#endregion

		#region Construction

		public ErrorResponse()
		{
		}

		public ErrorResponse(Exception exception)
		{
			exceptionDetails = new ExceptionDetails(exception);
		}

		#endregion
	}
}
