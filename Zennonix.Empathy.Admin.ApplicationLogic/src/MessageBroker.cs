/*
 * Publishes messages by channel name. Each call looks up the message broker component of the
 * injected Ninject kernel and broadcasts on the named channel. The two-argument overload sends
 * EventArgs.Empty.
 */
using Ninject.Core;
using Ninject.Extensions.MessageBroker.Infrastructure;

namespace Zennonix.Empathy.Admin.ApplicationLogic
{
    public class MessageBroker : IMessageBroker
    {
        [Inject]
        public IKernel Kernel { get; set; }

        public void Broadcast(string channelName, object sender)
        {
            Broadcast(channelName, sender, System.EventArgs.Empty);
        }

        public void Broadcast(string channelName, object sender, System.EventArgs eventArgs)
        {
            GetChannel(channelName).Broadcast(sender, eventArgs);
        }

        IMessageChannel GetChannel(string channelName)
        {
            // The broker is resolved on every call rather than cached, so Kernel must be set
            // before the first broadcast.
            var broker = Kernel.Components.Get<Ninject.Extensions.MessageBroker.Infrastructure.IMessageBroker>();
            return broker.GetChannel(channelName);
        }
    }
}
