/*
 * Pools memory streams in one shared, locked queue: Fetch reuses a queued stream or creates one
 * with 0x4000 (16384) bytes of capacity.
 */
using System.Collections.Generic;
using System.IO;

namespace SoldeNex.Net.Core
{
	public sealed class MemoryStreamPool
	{
		private MemoryStreamPool() {}

		private static object syncRoot = new object();
		private static Queue<MemoryStream> pool = new Queue<MemoryStream>();

		public static MemoryStream Fetch()
		{
			lock (syncRoot) {
				if (pool.Count > 0) {
					return pool.Dequeue();
				}
			}

			return new MemoryStream(0x4000);
		}

		public static void Return(MemoryStream ms)
		{
			if (ms != null) {
				// Reset before queueing, so Fetch hands back an empty stream at position zero.
				ms.SetLength(0);
				ms.Position = 0;

				lock (syncRoot) {
					pool.Enqueue(ms);
				}
			}
		}
	}
}
