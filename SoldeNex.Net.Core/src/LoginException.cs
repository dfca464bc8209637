/*
 * Carries a LoginStatus alongside the usual message and inner exception, and keeps that status
 * across runtime serialization.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SoldeNex.Net.Core
{
	[Serializable]
	public class LoginException : LibraryException
	{
		#region Public properties

		private LoginStatus status;
		public LoginStatus Status
		{
			get { return status; }
			set { status = value; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// The parameterless constructor leaves status at the enum's default value, unlike the
		/// message constructors, which set GeneralFailure.
		/// </summary>
		public LoginException() {}
		public LoginException(string message) : base(message) 
		{
			status = LoginStatus.GeneralFailure;
		}
		public LoginException(string message, Exception innerException) : base(message, innerException) 
		{
			status = LoginStatus.GeneralFailure;
		}

		public LoginException(LoginStatus status, string message) : base(message) 
		{
			this.status = status;
		}
		public LoginException(LoginStatus status, string message, Exception innerException) : base(message, innerException) 
		{
			this.status = status;
		}

		protected LoginException(SerializationInfo info, StreamingContext context) : base(info, context) 
		{
			if (info != null)
			{
				// Reads back the integer written under the same "status" key in GetObjectData; the
				// two keys must stay in step.
				status = (LoginStatus) info.GetInt32("status");
			}
		}

		#endregion

		#region Implementation of ISerializable

		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info != null)
			{
				// The status is stored as an int and cast back to LoginStatus when deserializing.
				info.AddValue("status", (int) status);
			}

			base.GetObjectData(info, context);
		}

		#endregion
	}
}
