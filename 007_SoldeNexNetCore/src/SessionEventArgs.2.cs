using SoldeNex.Net.Core.Log;

namespace SoldeNex.Net.Core
{
	/// <summary>
	/// Event handler for session abandoned events.
	/// </summary>
	public delegate void SessionEventHandler(object sender, SessionEventArgs e);
}
