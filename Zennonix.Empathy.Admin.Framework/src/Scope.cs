/*
 * Adapts a Ninject tracking scope to the framework's IScope by forwarding each Get call to it.
 */
using Ninject.Core;
using Ninject.Core.Infrastructure;
using Ninject.Core.Tracking;

namespace Zennonix.Empathy.Admin.Framework
{
	public class Scope : IScope
	{
		private readonly Ninject.Core.Tracking.IScope scope;

		public Scope(Ninject.Core.Tracking.IScope scope)
		{
			this.scope = scope;
		}

		public T Get<T>()
		{
			return scope.Get<T>();
		}
	}
}
