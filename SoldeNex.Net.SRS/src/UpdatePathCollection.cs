using System.Collections;
using System.Collections.Generic;

namespace SoldeNex.Net.SRS
{
	/// <summary>
	/// Configuration object paths monitored for repository updates. Thread-safe; Add also
	/// registers the path on the server when the client is logged in.
	/// </summary>
	public class UpdatePathCollection : IEnumerable<string>
	{
		private readonly UpdateManager manager;
		private readonly List<string> paths = new List<string>();

		internal UpdatePathCollection(UpdateManager manager) {
			this.manager = manager;
		}

		public void Add(string path) {
			AddLocal(path);
			manager.RegisterPaths(new string[] { path });
		}

		public string[] CopyCurrentPaths() {
			lock (paths) {
				return paths.ToArray();
			}
		}

		public IEnumerator<string> GetEnumerator() {
			return ((IEnumerable<string>)CopyCurrentPaths()).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		internal void AddLocal(string path) {
			lock (paths) {
				if (!paths.Contains(path)) paths.Add(path);
			}
		}

		internal void Clear() {
			lock (paths) {
				paths.Clear();
			}
		}
	}
}
