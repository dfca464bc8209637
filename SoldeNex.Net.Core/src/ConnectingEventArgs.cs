/*
 * Read-only event data holding a server string, an IP endpoint and a backup flag, all fixed at
 * construction.
 */
using System;
using System.Net;

namespace SoldeNex.Net.Core
{
	public class ConnectingEventArgs : EventArgs
	{
		private readonly string server;
		private readonly IPEndPoint endPoint;
		private readonly bool isBackup;

		public string Server
		{
			get { return this.server; }
		}
		
		public IPEndPoint EndPoint
		{
			get { return this.endPoint; }
		}
		
		public bool IsBackup
		{
			get { return this.isBackup; }
		}
	
		public ConnectingEventArgs(string server, IPEndPoint endPoint, bool isBackup)
		{
			this.server = server;
			this.endPoint = endPoint;
			this.isBackup = isBackup;
		}
	}
}
