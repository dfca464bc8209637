// Replaces Ninject 1.x: the kernel interface (Ninject.Core.IKernel).
namespace Ninject.Core
{
    using System;
    using Ninject.Core.Infrastructure;
    using Ninject.Core.Tracking;

    public interface IKernel
    {
        /// <summary>
        /// Kernel components (logger factory, message broker).
        /// </summary>
        IComponentContainer Components { get; }

        T Get<T>();

        object Get(Type type);

        /// <summary>
        /// Unsubscribes and disposes a transient the kernel created. Singletons, constants and
        /// unknown objects are left alone (returns false).
        /// </summary>
        bool Release(object instance);

        /// <summary>
        /// A scope that remembers the transients it creates and releases them on Dispose.
        /// </summary>
        IScope CreateScope();
    }
}
