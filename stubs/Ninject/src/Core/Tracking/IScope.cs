// Replaces Ninject 1.x: activation scopes (Ninject.Core.Tracking.IScope).
namespace Ninject.Core.Tracking
{
    using System;
    using System.Collections.Generic;

    public interface IScope : IDisposable
    {
        /// <summary>
        /// Resolves like the kernel; the transients created are released when the scope is disposed.
        /// </summary>
        T Get<T>();
    }

    internal class KernelScope : IScope
    {
        private readonly StandardKernel kernel;
        private readonly List<object> created = new List<object>();

        public KernelScope(StandardKernel kernel)
        {
            this.kernel = kernel;
        }

        public T Get<T>()
        {
            return (T)this.kernel.Resolve(typeof(T), null, this.created);
        }

        public void Dispose()
        {
            object[] instances;
            lock (this.created)
            {
                instances = this.created.ToArray();
                this.created.Clear();
            }
            for (var i = instances.Length - 1; i >= 0; i--)
            {
                this.kernel.Release(instances[i]);
            }
        }
    }
}
