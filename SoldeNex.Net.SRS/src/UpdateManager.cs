/*
 * Keeps the client's monitored update paths in step with the server and, on a worker thread, polls
 * for changed objects while logged in. Each polled object is queued for ReceiveObjectUpdates and
 * also passed to ObjectUpdated subscribers, so callers may either pull or subscribe. Paths are
 * changed in the local list first, and the server call follows only while logged in.
 */
using System;
using System.Collections.Generic;
using SoldeNex.Net.Core.Log;
using SoldeNex.Net.Core.Threading;

namespace SoldeNex.Net.SRS
{
	/// <summary>
	/// Polls the server for updates of the monitored paths while the client is logged in, raises
	/// <see cref="ObjectUpdated"/> for each changed object and queues it for
	/// <see cref="ReceiveObjectUpdates"/>. Deleted objects arrive with type Deleted.
	/// </summary>
	internal class UpdateManager : ILogger
	{
		private readonly SRSClient client;
		private readonly WorkerThread worker;
		private readonly UpdatePathCollection updatePaths;
		private readonly Queue<ConfigObject> updates = new Queue<ConfigObject>();
		/// <summary>
		/// Starts as NullLog so that logging calls need no null checks; the Log setter keeps it
		/// non-null.
		/// </summary>
		private ILog log = NullLog.Instance;

		public event ConfigObjectEventHandler ObjectUpdated;

		public UpdateManager(SRSClient client) {
			this.client = client;
			updatePaths = new UpdatePathCollection(this);
			worker = new WorkerThread(Poll);
			// Both worker timings get the same value; the default is two seconds.
			UpdateInterval = TimeSpan.FromSeconds(2);
		}

		public ILog Log {
			get { return log; }
			set {
				log = value ?? NullLog.Instance;
				worker.Log = log;
			}
		}

		public UpdatePathCollection UpdatePaths {
			get { return updatePaths; }
		}

		public TimeSpan UpdateInterval {
			get { return worker.WaitingTime; }
			set {
				worker.WaitingTime = value;
				worker.MinimumTime = value;
			}
		}

		public bool IsAlive {
			get { return worker.IsAlive; }
		}

		public void Start() {
			worker.Start();
		}

		public void Stop() {
			worker.Stop();
		}

		public void ClearObjectUpdates() {
			lock (updates) {
				updates.Clear();
			}
		}

		public void ClearUpdatePaths() {
			updatePaths.Clear();
			if (client.LoggedIn) {
				client.CallWebService(true, false, () => { client.ConfigService.ClearUpdatePaths(client.SessionId); return null; });
			}
		}

		public void AddUpdatePaths(string[] paths) {
			foreach (string path in paths) {
				updatePaths.AddLocal(path);
			}
			// AddLocal skips duplicates, but the whole array, duplicates included, is still sent
			// to the server.
			RegisterPaths(paths);
		}

		public ConfigObject ReceiveObjectUpdates() {
			lock (updates) {
				return updates.Count > 0 ? updates.Dequeue() : null;
			}
		}

		/// <summary>
		/// Registers paths on the server; without a login they are registered by
		/// SRSClient.OnConnected after the next login.
		/// </summary>
		internal void RegisterPaths(string[] paths) {
			if (client.LoggedIn && paths.Length > 0) {
				client.CallWebService(true, false, () => { client.ConfigService.AddUpdatePaths(client.SessionId, paths); return null; });
			}
		}

		private void Poll(object sender, EventArgs e) {
			if (!client.LoggedIn) return;

			// A null reply ends this poll with nothing queued.
			string[] data = (string[])client.CallWebService(true, false, () => client.ConfigService.GetUpdates(client.SessionId));
			if (data == null) return;

			foreach (string objectData in data) {
				ConfigObject configObject = new ConfigObject(objectData);
				lock (updates) {
					// The object is queued before the handler runs, so a handler that calls
					// ReceiveObjectUpdates can already dequeue it.
					updates.Enqueue(configObject);
				}
				// Copying the delegate first keeps a concurrent unsubscribe from leaving a null
				// between the check and the call.
				ConfigObjectEventHandler handler = ObjectUpdated;
				if (handler != null) {
					// A failing handler is logged and skipped, so the remaining objects of the
					// batch are still queued and raised.
					try {
						handler(client, new ConfigObjectEventArgs(configObject));
					}
					catch (Exception ex) {
						log.Error("ObjectUpdated handler failed for '{0}': {1}", configObject.Name, ex.Message);
						log.Debug("{0}", ex);
					}
				}
			}
		}
	}
}
