namespace SoldeNex.Net.SRS
{
	/// <summary>
	/// Handler of configuration object update events.
	/// </summary>
	public delegate void ConfigObjectEventHandler(object sender, ConfigObjectEventArgs e);
}
