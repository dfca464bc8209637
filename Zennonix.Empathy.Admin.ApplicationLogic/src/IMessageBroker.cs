using System;

namespace Zennonix.Empathy.Admin.ApplicationLogic
{
    /// <summary>
    /// The application's facade over the message broker channels.
    /// </summary>
    public interface IMessageBroker
    {
        void Broadcast(string channelName, object sender);
        void Broadcast(string channelName, object sender, EventArgs eventArgs);
    }
}
