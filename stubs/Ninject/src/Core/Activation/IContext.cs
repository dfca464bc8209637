// Replaces Ninject 1.x: the activation context (Ninject.Core.Activation.IContext).
namespace Ninject.Core.Activation
{
    using System;
    using System.Collections.Generic;

    public interface IContext
    {
        /// <summary>
        /// The context of the object being injected into; null for a request made on the kernel.
        /// </summary>
        IContext ParentContext { get; }

        /// <summary>
        /// The object activated in this context, set right after construction.
        /// </summary>
        object Instance { get; }
    }

    internal class Context : IContext
    {
        public Context(Type service, Context parent, List<object> created)
        {
            this.Service = service;
            this.Parent = parent;
            this.Created = created;
            this.Depth = parent == null ? 0 : parent.Depth + 1;
        }

        public Type Service { get; private set; }

        public Type Implementation { get; set; }

        public Context Parent { get; private set; }

        /// <summary>
        /// Receives every transient created during this request (scopes), or null.
        /// </summary>
        public List<object> Created { get; private set; }

        public int Depth { get; private set; }

        public IContext ParentContext
        {
            get { return this.Parent; }
        }

        public object Instance { get; set; }
    }
}
