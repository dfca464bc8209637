// Replaces Ninject 1.x: the message broker extension's attributes (Ninject.Extensions.MessageBroker).
namespace Ninject.Extensions.MessageBroker
{
    using System;

    /// <summary>
    /// The thread a subscriber is called on.
    /// </summary>
    public enum DeliveryThread
    {
        /// <summary>Synchronously on the broadcasting thread.</summary>
        Current = 0,

        /// <summary>On a thread-pool thread; the broadcast does not wait.</summary>
        Background = 1,

        /// <summary>Through the synchronization context of the thread that subscribed.</summary>
        UserInterface = 2,

        GuiThread = UserInterface,

        UI = UserInterface
    }

    /// <summary>
    /// Subscribes a method (object sender, TArgs e) to a channel when the kernel activates its object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public sealed class SubscribeAttribute : Attribute
    {
        public SubscribeAttribute(string channel)
        {
            this.Channel = channel;
        }

        public string Channel { get; private set; }

        public DeliveryThread Thread { get; set; }
    }

    /// <summary>
    /// Broadcasts every raise of the event on the channel.
    /// </summary>
    [AttributeUsage(AttributeTargets.Event, AllowMultiple = false, Inherited = true)]
    public sealed class PublishAttribute : Attribute
    {
        public PublishAttribute(string channel)
        {
            this.Channel = channel;
        }

        public string Channel { get; private set; }
    }
}
