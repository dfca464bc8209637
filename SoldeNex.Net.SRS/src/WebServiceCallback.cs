namespace SoldeNex.Net.SRS
{
	/// <summary>
	/// Web service call wrapped for execution by the client.
	/// </summary>
	public delegate object WebServiceCallback();
}
