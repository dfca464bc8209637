// Replaces Ninject 1.x: the message broker component and its channels (Ninject.Extensions.MessageBroker.Infrastructure).
namespace Ninject.Extensions.MessageBroker.Infrastructure
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using Ninject.Core;
    using Ninject.Core.Logging;

    public interface IMessageBroker
    {
        /// <summary>
        /// The channel of that name, created on first use.
        /// </summary>
        IMessageChannel GetChannel(string name);
    }

    public interface IMessageChannel
    {
        /// <summary>
        /// Calls every subscriber with (sender, args) on its delivery thread.
        /// </summary>
        void Broadcast(object sender, object args);
    }

    internal class MessageBrokerComponent : IMessageBroker
    {
        private const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private readonly IKernel kernel;
        private readonly Dictionary<string, MessageChannel> channels = new Dictionary<string, MessageChannel>();
        // Objects with subscriptions or publications, held until released.
        private readonly Dictionary<object, List<Action>> hooks = new Dictionary<object, List<Action>>(ReferenceComparer.Instance);

        public MessageBrokerComponent(IKernel kernel)
        {
            this.kernel = kernel;
        }

        public IMessageChannel GetChannel(string name)
        {
            return this.GetMessageChannel(name);
        }

        /// <summary>
        /// Subscribes the [Subscribe] methods (public and non-public) and hooks the [Publish] events.
        /// </summary>
        public void Attach(object instance)
        {
            var undo = new List<Action>();
            var seen = new HashSet<KeyValuePair<MethodInfo, string>>();
            for (var type = instance.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var method in type.GetMethods(InstanceMembers))
                {
                    foreach (SubscribeAttribute attribute in method.GetCustomAttributes(typeof(SubscribeAttribute), false))
                    {
                        if (!seen.Add(new KeyValuePair<MethodInfo, string>(method.GetBaseDefinition(), attribute.Channel)))
                        {
                            continue;
                        }
                        var channel = this.GetMessageChannel(attribute.Channel);
                        var subscription = new Subscription(this, instance, method, attribute.Thread, SynchronizationContext.Current);
                        channel.Add(subscription);
                        undo.Add(() => channel.Remove(subscription));
                    }
                }
                foreach (var eventInfo in type.GetEvents(InstanceMembers))
                {
                    var attribute = (PublishAttribute)Attribute.GetCustomAttribute(eventInfo, typeof(PublishAttribute), false);
                    if (attribute == null)
                    {
                        continue;
                    }
                    var publisher = new Publisher(this.GetMessageChannel(attribute.Channel));
                    var handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, publisher, Publisher.HandleMethod);
                    var add = eventInfo.GetAddMethod(true);
                    var remove = eventInfo.GetRemoveMethod(true);
                    StandardKernel.Invoke(() => add.Invoke(instance, new object[] { handler }));
                    undo.Add(() => StandardKernel.Invoke(() => remove.Invoke(instance, new object[] { handler })));
                }
            }
            if (undo.Count > 0)
            {
                lock (this.hooks)
                {
                    this.hooks[instance] = undo;
                }
            }
        }

        /// <summary>
        /// Removes the object's subscriptions and publications.
        /// </summary>
        public void Detach(object instance)
        {
            List<Action> undo;
            lock (this.hooks)
            {
                if (!this.hooks.TryGetValue(instance, out undo))
                {
                    return;
                }
                this.hooks.Remove(instance);
            }
            undo.ForEach(a => a());
        }

        internal void LogFailure(Exception exception, Subscription subscription)
        {
            var factory = this.TryGetLoggerFactory();
            var logger = factory != null ? factory.GetLogger(subscription.Target.GetType()) : null;
            if (logger != null)
            {
                logger.Error(exception, "Delivery to {0}.{1} failed", subscription.Target.GetType().FullName, subscription.Method.Name);
            }
        }

        private ILoggerFactory TryGetLoggerFactory()
        {
            try
            {
                return this.kernel.Components.Get<ILoggerFactory>();
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        private MessageChannel GetMessageChannel(string name)
        {
            lock (this.channels)
            {
                MessageChannel channel;
                if (!this.channels.TryGetValue(name, out channel))
                {
                    channel = new MessageChannel();
                    this.channels.Add(name, channel);
                }
                return channel;
            }
        }

        private class Publisher
        {
            public static readonly MethodInfo HandleMethod = typeof(Publisher).GetMethod("Handle");

            private readonly MessageChannel channel;

            public Publisher(MessageChannel channel)
            {
                this.channel = channel;
            }

            public void Handle(object sender, object args)
            {
                this.channel.Broadcast(sender, args);
            }
        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }

    internal class MessageChannel : IMessageChannel
    {
        private readonly List<Subscription> subscriptions = new List<Subscription>();

        public void Add(Subscription subscription)
        {
            lock (this.subscriptions)
            {
                this.subscriptions.Add(subscription);
            }
        }

        public void Remove(Subscription subscription)
        {
            lock (this.subscriptions)
            {
                this.subscriptions.Remove(subscription);
            }
        }

        public void Broadcast(object sender, object args)
        {
            Subscription[] current;
            lock (this.subscriptions)
            {
                current = this.subscriptions.ToArray();
            }
            foreach (var subscription in current)
            {
                subscription.Deliver(sender, args);
            }
        }
    }

    internal class Subscription
    {
        private readonly MessageBrokerComponent broker;
        private readonly DeliveryThread thread;
        private readonly SynchronizationContext context;

        public Subscription(MessageBrokerComponent broker, object target, MethodInfo method, DeliveryThread thread, SynchronizationContext context)
        {
            this.broker = broker;
            this.Target = target;
            this.Method = method;
            this.thread = thread;
            this.context = context;
        }

        public object Target { get; private set; }

        public MethodInfo Method { get; private set; }

        public void Deliver(object sender, object args)
        {
            switch (this.thread)
            {
                case DeliveryThread.Background:
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try
                        {
                            this.Invoke(sender, args);
                        }
                        catch (Exception exception)
                        {
                            this.broker.LogFailure(exception, this);
                        }
                    });
                    break;
                case DeliveryThread.UserInterface:
                    if (this.context != null)
                    {
                        Exception failure = null;
                        this.context.Send(_ =>
                        {
                            try
                            {
                                this.Invoke(sender, args);
                            }
                            catch (Exception exception)
                            {
                                failure = exception;
                            }
                        }, null);
                        if (failure != null)
                        {
                            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
                        }
                    }
                    else
                    {
                        this.Invoke(sender, args);
                    }
                    break;
                default:
                    this.Invoke(sender, args);
                    break;
            }
        }

        private void Invoke(object sender, object args)
        {
            var parameterCount = this.Method.GetParameters().Length;
            var values = parameterCount == 0 ? new object[0] : parameterCount == 1 ? new[] { args } : new[] { sender, args };
            StandardKernel.Invoke(() => this.Method.Invoke(this.Target, values));
        }
    }
}
