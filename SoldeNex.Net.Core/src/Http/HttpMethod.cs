namespace SoldeNex.Net.Core.Http
{
	/// <summary>
	/// Lists HTTP request methods; Unknown is zero, the default value.
	/// </summary>
	public enum HttpMethod
	{
		Unknown = 0,
		Options,
		Get,
		Head,
		Post,
		Put,
		Delete,
		Trace
	}
}
