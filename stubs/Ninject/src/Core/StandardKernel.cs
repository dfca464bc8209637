// Replaces Ninject 1.x: the standard kernel (Ninject.Core.StandardKernel), reflection-based injection.
namespace Ninject.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using Ninject.Core.Activation;
    using Ninject.Core.Binding;
    using Ninject.Core.Infrastructure;
    using Ninject.Core.Logging;
    using Ninject.Core.Tracking;
    using Ninject.Extensions.MessageBroker.Infrastructure;

    /// <summary>
    /// Resolves bound services and, without a binding, concrete classes (transient). Activation:
    /// constructor, then [Inject] properties, then [Inject] methods, then the message broker hook-up.
    /// </summary>
    public class StandardKernel : IKernel
    {
        private const int MaxDepth = 64;
        private const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private readonly Dictionary<Type, BindingEntry> bindings = new Dictionary<Type, BindingEntry>();
        private readonly ComponentContainer components = new ComponentContainer();
        private readonly ConditionalWeakTable<object, object> transients = new ConditionalWeakTable<object, object>();
        private readonly object singletonLock = new object();

        public StandardKernel(params StandardModule[] modules)
        {
            foreach (var module in modules)
            {
                module.Kernel = this;
                module.Load();
            }
        }

        public IComponentContainer Components
        {
            get { return this.components; }
        }

        public T Get<T>()
        {
            return (T)this.Resolve(typeof(T), null, null);
        }

        public object Get(Type type)
        {
            return this.Resolve(type, null, null);
        }

        public bool Release(object instance)
        {
            if (instance == null)
            {
                return false;
            }
            lock (this.transients)
            {
                object marker;
                if (!this.transients.TryGetValue(instance, out marker))
                {
                    return false;
                }
                this.transients.Remove(instance);
            }

            var broker = this.components.TryGet(typeof(IMessageBroker)) as MessageBrokerComponent;
            if (broker != null)
            {
                broker.Detach(instance);
            }
            var disposable = instance as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            return true;
        }

        public IScope CreateScope()
        {
            return new KernelScope(this);
        }

        internal void AddBinding(BindingEntry binding)
        {
            lock (this.bindings)
            {
                this.bindings[binding.Service] = binding;
            }
        }

        internal object Resolve(Type service, Context parent, List<object> created)
        {
            var context = new Context(service, parent, created);
            if (context.Depth > MaxDepth)
            {
                throw new InvalidOperationException("Cyclic dependency while activating " + service.FullName + ".");
            }
            if (service == typeof(IKernel))
            {
                return this;
            }
            if (service == typeof(ILogger))
            {
                var requester = parent == null ? typeof(object) : parent.Implementation ?? parent.Service;
                var factory = this.components.TryGet(typeof(ILoggerFactory)) as ILoggerFactory;
                return factory != null ? factory.GetLogger(requester) : new NullLogger(requester);
            }

            BindingEntry binding;
            lock (this.bindings)
            {
                this.bindings.TryGetValue(service, out binding);
            }
            if (binding == null)
            {
                if (!IsSelfBindable(service))
                {
                    throw new InvalidOperationException(string.Format(
                        "No binding for {0}{1}.", service.FullName,
                        parent == null ? string.Empty : " (requested by " + (parent.Implementation ?? parent.Service).FullName + ")"));
                }
                return this.CreateTransient(service, context);
            }

            switch (binding.Target)
            {
                case BindingTarget.Constant:
                    return binding.Constant;
                case BindingTarget.Method:
                    context.Instance = binding.Method(context);
                    return context.Instance;
                case BindingTarget.Type:
                    if (!binding.IsSingleton)
                    {
                        return this.CreateTransient(binding.Implementation, context);
                    }
                    lock (this.singletonLock)
                    {
                        if (binding.Instance == null)
                        {
                            // A singleton's transients live as long as it does, so no scope records them.
                            binding.Instance = this.Activate(binding.Implementation, new Context(service, parent, null));
                        }
                        return binding.Instance;
                    }
                default:
                    throw new InvalidOperationException("The binding for " + service.FullName + " has no target.");
            }
        }

        private static bool IsSelfBindable(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters
                && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type);
        }

        private object CreateTransient(Type implementation, Context context)
        {
            var instance = this.Activate(implementation, context);
            lock (this.transients)
            {
                this.transients.Add(instance, null);
            }
            if (context.Created != null)
            {
                lock (context.Created)
                {
                    context.Created.Add(instance);
                }
            }
            return instance;
        }

        private object Activate(Type implementation, Context context)
        {
            context.Implementation = implementation;
            var constructor = SelectConstructor(implementation);
            var arguments = constructor.GetParameters()
                .Select(p => this.Resolve(p.ParameterType, context, context.Created))
                .ToArray();
            var instance = Invoke(() => constructor.Invoke(arguments));
            context.Instance = instance;

            var hierarchy = BaseFirst(implementation);
            var injected = new HashSet<MethodInfo>();
            foreach (var property in hierarchy.SelectMany(t => t.GetProperties(InstanceMembers)))
            {
                var setter = property.GetSetMethod(true);
                if (setter == null || !property.IsDefined(typeof(InjectAttribute), true) || !injected.Add(setter.GetBaseDefinition()))
                {
                    continue;
                }
                var value = this.Resolve(property.PropertyType, context, context.Created);
                Invoke(() => setter.Invoke(instance, new[] { value }));
            }
            foreach (var method in hierarchy.SelectMany(t => t.GetMethods(InstanceMembers)))
            {
                if (method.IsSpecialName || !method.IsDefined(typeof(InjectAttribute), true) || !injected.Add(method.GetBaseDefinition()))
                {
                    continue;
                }
                var values = method.GetParameters()
                    .Select(p => this.Resolve(p.ParameterType, context, context.Created))
                    .ToArray();
                Invoke(() => method.Invoke(instance, values));
            }

            var broker = this.components.TryGet(typeof(IMessageBroker)) as MessageBrokerComponent;
            if (broker != null)
            {
                broker.Attach(instance);
            }
            return instance;
        }

        /// <summary>
        /// The single public constructor, or the parameterless one when there are several.
        /// </summary>
        private static ConstructorInfo SelectConstructor(Type implementation)
        {
            // This stub gives no preference to a constructor marked [Inject], unlike Ninject,
            // which uses such a constructor before it considers the others.
            var constructors = implementation.GetConstructors();
            if (constructors.Length == 1)
            {
                return constructors[0];
            }
            var parameterless = constructors.FirstOrDefault(c => c.GetParameters().Length == 0);
            if (parameterless == null)
            {
                throw new InvalidOperationException("No usable public constructor on " + implementation.FullName + ".");
            }
            return parameterless;
        }

        private static List<Type> BaseFirst(Type type)
        {
            var hierarchy = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                hierarchy.Insert(0, t);
            }
            return hierarchy;
        }

        internal static object Invoke(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
