using log4net;

using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Tools
{
	/// <summary>
	/// Base of the class compiled from a waiting-time formula: the formula is the body of
	/// Calculate and reads the context set here.
	/// </summary>
	public abstract class WaitingCustomer
	{
		public ILog Log { get; set; }

		public Tenant Tenant { get; set; }

		public Group Group { get; set; }

		public ClientSession Session { get; set; }

		public StatsGroup StatsGroup { get; set; }

		public StatsQueue StatsQueue { get; set; }

		public abstract void Calculate();
	}
}
