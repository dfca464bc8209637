// Replaces Ninject 1.x: the fluent binding syntax returned by StandardModule.Bind<T>().
namespace Ninject.Core.Binding.Syntax
{
    using System;
    using Ninject.Core.Activation;
    using Ninject.Core.Behavior;

    public interface IBindingTargetSyntax<T>
    {
        /// <summary>
        /// The kernel creates TImplementation (transient unless Using says otherwise).
        /// </summary>
        IBindingBehaviorSyntax To<TImplementation>() where TImplementation : T;

        /// <summary>
        /// The callback runs on every request.
        /// </summary>
        IBindingBehaviorSyntax ToMethod(Func<IContext, T> method);

        /// <summary>
        /// The same object is returned on every request.
        /// </summary>
        IBindingBehaviorSyntax ToConstant(T value);
    }

    public interface IBindingBehaviorSyntax
    {
        void Using(IBehavior behavior);

        void Using<TBehavior>() where TBehavior : IBehavior, new();
    }
}
