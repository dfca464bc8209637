using System;

namespace SoldeNex.Net.SRS
{
	/// <summary>
	/// Data of a configuration object update event.
	/// </summary>
	public class ConfigObjectEventArgs : EventArgs
	{
		private readonly ConfigObject configObject;

		public ConfigObjectEventArgs(ConfigObject configObject) {
			this.configObject = configObject;
		}

		public ConfigObject ConfigObject {
			get { return configObject; }
		}
	}
}
