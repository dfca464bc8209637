// Replaces Ninject 1.x: the kernel's component container (Ninject.Core.Infrastructure).
namespace Ninject.Core.Infrastructure
{
    using System;
    using System.Collections.Generic;

    public interface IComponentContainer
    {
        /// <summary>
        /// Connects the component under T, replacing any earlier one.
        /// </summary>
        void Connect<T>(T component);

        T Get<T>();
    }

    internal class ComponentContainer : IComponentContainer
    {
        private readonly Dictionary<Type, object> components = new Dictionary<Type, object>();

        public void Connect<T>(T component)
        {
            lock (this.components)
            {
                this.components[typeof(T)] = component;
            }
        }

        public T Get<T>()
        {
            var component = this.TryGet(typeof(T));
            if (component == null)
            {
                throw new InvalidOperationException("No component " + typeof(T).FullName + " is connected to the kernel.");
            }
            return (T)component;
        }

        public object TryGet(Type type)
        {
            lock (this.components)
            {
                object component;
                return this.components.TryGetValue(type, out component) ? component : null;
            }
        }
    }
}
