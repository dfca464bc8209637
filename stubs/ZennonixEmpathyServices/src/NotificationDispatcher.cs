// Replaces the Empathy client library's notification dispatcher: forwards the server's change notifications to the
// program's message broker channels "Configuration.*".
using Ninject.Core;
using Ninject.Extensions.MessageBroker.Infrastructure;
using Zennonix.Empathy.Services.StandIn;

namespace Zennonix.Empathy.Services
{
    public class NotificationDispatcher
    {
        bool active;

        [Inject]
        public IKernel Kernel { get; set; }

        // From now on every change of a tenant, group, user, role or module is broadcast with the object's Id.
        public void Activate()
        {
            lock (this)
            {
                if (active)
                    return;
                active = true;
            }
            ServerStore.Changed += OnChanged;
        }

        public void Deactivate()
        {
            lock (this)
                active = false;
            ServerStore.Changed -= OnChanged;
        }

        // The server spells the tenant update topic "TenantUpdate"; every other kind ends in "Updated".
        public static string Topic(string kind, string action)
        {
            if (kind == "Tenant" && action == "Updated")
                return "Configuration.TenantUpdate";
            return "Configuration." + kind + action;
        }

        void OnChanged(string kind, string action, int id)
        {
            Kernel.Components.Get<IMessageBroker>().GetChannel(Topic(kind, action)).Broadcast(this, new NotificationEventArgs { Id = id });
        }
    }
}
