/*
 * Runs an action with a new kernel scope wrapped in Scope; the scope is disposed when the action
 * returns or throws.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    using System;

    public class ScopeExecutor : IScopeExecutor
    {
        private readonly Ninject.Core.IKernel kernel;

        public ScopeExecutor(Ninject.Core.IKernel kernel)
        {
            this.kernel = kernel;
        }

        public void Execute(Action<IScope> action)
        {
            using (var scope = this.kernel.CreateScope())
            {
                action(new Scope(scope));
            }
        }
    }
}
