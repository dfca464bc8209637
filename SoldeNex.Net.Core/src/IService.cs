namespace SoldeNex.Net.Core
{
	/// <summary>
	/// Public interface for all services.
	/// </summary>
	public interface IService
	{
		bool IsAlive { get; }

		/// <summary>
		/// Start and Stop are expected to be called alternately; WorkerThread throws on a second
		/// Start or Stop.
		/// </summary>
		void Start();
		void Stop();
	}
}
