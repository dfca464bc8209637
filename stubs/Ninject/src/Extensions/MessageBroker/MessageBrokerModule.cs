// Replaces Ninject 1.x: the module that adds the message broker to a kernel.
namespace Ninject.Extensions.MessageBroker
{
    using Ninject.Core;
    using Ninject.Extensions.MessageBroker.Infrastructure;

    /// <summary>
    /// Connects the broker component; from then on every activated object gets its [Subscribe]
    /// methods and [Publish] events hooked up.
    /// </summary>
    public class MessageBrokerModule : StandardModule
    {
        public override void Load()
        {
            this.Kernel.Components.Connect<IMessageBroker>(new MessageBrokerComponent(this.Kernel));
        }
    }
}
