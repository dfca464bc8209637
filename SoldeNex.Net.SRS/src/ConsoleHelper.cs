using System;

namespace SoldeNex.Net.SRS
{
	/// <summary>
	/// Log file size and time stamp lookups for <see cref="SRSConsoleClient"/>, done with
	/// chunked reads of the log text.
	/// </summary>
	internal class ConsoleHelper
	{
		private const int ChunkSize = 16 * 1024;
		private const int LineChunkSize = 256;

		private readonly SRSConsoleClient client;

		public ConsoleHelper(SRSConsoleClient client) {
			this.client = client;
		}

		/// <summary>
		/// Reads the file in chunks until a read comes back short.
		/// </summary>
		public int CalculateLogFileSize(string file) {
			int size = 0;
			while (true) {
				string text = client.RequestLogText(file, size, ChunkSize) ?? "";
				size += text.Length;
				if (text.Length < ChunkSize) return size;
			}
		}

		/// <summary>
		/// Binary search for the offset of the first line whose time of day is at or after
		/// <paramref name="time"/>; the file size when there is none.
		/// </summary>
		public int FindTimeStampInLogFile(string file, TimeSpan time) {
			int size = CalculateLogFileSize(file);
			int lo = 0, hi = size, result = size;
			while (lo < hi) {
				int mid = lo + (hi - lo) / 2;
				int start;
				TimeSpan lineTime;
				if (!FindEntry(file, mid, hi, out start, out lineTime)) {
					hi = mid;
				}
				else if (lineTime >= time) {
					result = start;
					hi = start;
				}
				else {
					lo = start + 1;
				}
			}
			return result;
		}

		/// <summary>
		/// Finds the first line starting at or after <paramref name="position"/> and before
		/// <paramref name="limit"/> that begins with a time stamp.
		/// </summary>
		private bool FindEntry(string file, int position, int limit, out int start, out TimeSpan time) {
			time = TimeSpan.Zero;
			start = position == 0 ? 0 : NextLineStart(file, position);
			while (start >= 0 && start < limit) {
				string text = client.RequestLogText(file, start, LineChunkSize) ?? "";
				int tab = text.IndexOf('\t');
				DateTime stamp;
				if (tab > 0 && DateTime.TryParse(text.Substring(0, tab), out stamp)) {
					time = stamp.TimeOfDay;
					return true;
				}
				start = NextLineStart(file, start + 1);
			}
			return false;
		}

		/// <summary>
		/// Offset of the first line starting at or after <paramref name="position"/>; -1 at the end.
		/// </summary>
		private int NextLineStart(string file, int position) {
			int offset = position - 1;
			while (true) {
				string text = client.RequestLogText(file, offset, LineChunkSize) ?? "";
				int index = text.IndexOf('\n');
				if (index >= 0) return offset + index + 1;
				if (text.Length < LineChunkSize) return -1;
				offset += text.Length;
			}
		}
	}
}
