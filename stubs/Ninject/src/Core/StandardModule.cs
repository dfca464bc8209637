// Replaces Ninject 1.x: a module of bindings (Ninject.Core.StandardModule).
namespace Ninject.Core
{
    using Ninject.Core.Binding;
    using Ninject.Core.Binding.Syntax;

    public abstract class StandardModule
    {
        /// <summary>
        /// The kernel that loaded the module; set before Load and kept afterwards.
        /// </summary>
        public IKernel Kernel { get; internal set; }

        public abstract void Load();

        /// <summary>
        /// Registers a binding for T at once, so it can be resolved while Load is still running.
        /// </summary>
        protected IBindingTargetSyntax<T> Bind<T>()
        {
            var binding = new BindingEntry(typeof(T));
            ((StandardKernel)this.Kernel).AddBinding(binding);
            return new BindingBuilder<T>(binding);
        }
    }
}
