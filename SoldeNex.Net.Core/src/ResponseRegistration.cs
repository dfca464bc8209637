/*
 * A mailbox for responses to one ID: producers call Add to queue a packet and signal an auto-reset
 * event, while a waiting thread calls WaitForResponse and then drains packets through
 * NextResponse. The queue is guarded by locking the instance itself, and Close releases the event.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace SoldeNex.Net.Core
{
	/// <summary>
	/// Encapsulates a mailbox for an ID (normally the request ID) to wait for.
	/// </summary>
	internal class ResponseRegistration
	{
		#region Private variables

		private readonly Queue<Packet> responses = new Queue<Packet>();
		private readonly EventWaitHandle waitHandle;

		#endregion

		#region Public constants

		private readonly int id;
		public int Id
		{
			get { return id; }
		}

		private readonly bool singleCall;
		public bool SingleCall
		{
			get { return singleCall; }
		}

		public Packet NextResponse
		{
			get 
			{ 
				lock (this)
				{
					return responses.Count == 0 ? null : responses.Dequeue(); 
				}
			}
		}

		#endregion

		#region Constructors

		public ResponseRegistration(int id, bool singleCall)
		{
			this.id = id;
			this.singleCall = singleCall;
			waitHandle = new AutoResetEvent(false);
		}

		#endregion

		#region Public methods

		public void Add(Packet packet)
		{
			if (packet == null) throw new ArgumentNullException("packet");

			lock (this)
			{
				responses.Enqueue(packet);
			}

			waitHandle.Set();
		}

		public void Close()
		{
			waitHandle.Close();
		}

		public bool WaitForResponse(TimeSpan timeout)
		{
			lock (this)
			{
				// Returning early when packets are already queued avoids blocking on a signal that
				// an earlier WaitOne may already have consumed.
				if (responses.Count > 0)
				{
					return true;
				}
			}

			bool result = waitHandle.WaitOne(timeout, false);
			if (!singleCall)
			{
				waitHandle.Reset();
			}

			return result;
		}

		#endregion
	}
}
