namespace SoldeNex.Net.SRS
{
	/// <summary>
	/// Result of <see cref="SRSClient.CountObjects"/>: the counts answered by the server, the
	/// first being the number of matching objects.
	/// </summary>
	public class ObjectCount
	{
		private readonly int[] counts;

		public ObjectCount(int[] counts) {
			this.counts = counts ?? new int[0];
		}

		public int Total {
			get { return counts.Length > 0 ? counts[0] : 0; }
		}
	}
}
