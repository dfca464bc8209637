// Replaces Ninject 1.x: a binding of a service type to its target and lifetime.
namespace Ninject.Core.Binding
{
    using System;
    using Ninject.Core.Activation;
    using Ninject.Core.Behavior;
    using Ninject.Core.Binding.Syntax;

    internal enum BindingTarget
    {
        None,
        Type,
        Method,
        Constant
    }

    internal class BindingEntry
    {
        public BindingEntry(Type service)
        {
            this.Service = service;
        }

        public Type Service { get; private set; }

        public BindingTarget Target { get; set; }

        public Type Implementation { get; set; }

        public Func<IContext, object> Method { get; set; }

        public object Constant { get; set; }

        public bool IsSingleton { get; set; }

        /// <summary>
        /// The singleton instance once created; guarded by the kernel's lock.
        /// </summary>
        public object Instance { get; set; }
    }

    internal class BindingBuilder<T> : IBindingTargetSyntax<T>, IBindingBehaviorSyntax
    {
        private readonly BindingEntry binding;

        public BindingBuilder(BindingEntry binding)
        {
            this.binding = binding;
        }

        public IBindingBehaviorSyntax To<TImplementation>() where TImplementation : T
        {
            this.binding.Implementation = typeof(TImplementation);
            this.binding.Target = BindingTarget.Type;
            return this;
        }

        public IBindingBehaviorSyntax ToMethod(Func<IContext, T> method)
        {
            this.binding.Method = context => method(context);
            this.binding.Target = BindingTarget.Method;
            return this;
        }

        public IBindingBehaviorSyntax ToConstant(T value)
        {
            this.binding.Constant = value;
            this.binding.Target = BindingTarget.Constant;
            return this;
        }

        public void Using(IBehavior behavior)
        {
            // Any behavior other than SingletonBehavior leaves the binding transient in this stub,
            // unlike Ninject, where the behavior object itself decides how instances are shared.
            this.binding.IsSingleton = behavior is SingletonBehavior;
        }

        public void Using<TBehavior>() where TBehavior : IBehavior, new()
        {
            this.Using(new TBehavior());
        }
    }
}
