// Replaces the Empathy server's system service: client activation, licences (always refused), locks, agent messages.
using System;
using System.Collections.Generic;
using System.Linq;
using Zennonix.Empathy.Services.StandIn;

namespace Zennonix.Empathy.Services
{
    public class SystemService : ISystemService
    {
        // A lock whose holder stops renewing it (the client renews every 30 s) runs out after this time.
        public static readonly TimeSpan LockLifetime = TimeSpan.FromMinutes(2);

        static ServerStore S { get { return ServerStore.Shared; } }

        // Registers the client for the signed-in user; "HttpStatusCode.Unauthorized" when the credentials match no user.
        public string ActivateClient(string clientId, string version)
        {
            var user = new SecurityService().GetMyUser();
            if (user == null)
                return "HttpStatusCode.Unauthorized";
            var tenant = S.Get<ConfigurationClient.Tenant>(user.TenantId);
            if (user.TenantId != 0 && (tenant == null || tenant.State == ConfigurationClient.ObjectState.Delete))
                return "HttpStatusCode.Forbidden";
            lock (S)
                S.ActiveClients[clientId] = version;
            return string.Format("Connected to {0} (server version {1}) as {2}, client {3} version {4}.",
                ServiceConfiguration.CurrentBaseAddress, S.Data.Version, user.Name, clientId, version);
        }

        // The stand-in holds no licence and issues none: every licence request is refused.
        public void VerifyLicense(string clientId, string licenseName)
        {
            throw new System.Security.SecurityException(string.Format("No '{0}' licence is available for client {1}.", licenseName, clientId));
        }

        public void ReleaseLicenses(string clientId)
        {
            lock (S)
                S.ActiveClients.Remove(clientId);
        }

        public bool IsMinServerVersion(string version)
        {
            return new Version(S.Data.Version) >= new Version(version);
        }

        public string GetAgentMessage(int tenantId)
        {
            string message;
            lock (S)
                return S.AgentMessages.TryGetValue(S.TenantOrSelected(tenantId), out message) ? message : null;
        }

        public void SetAgentMessage(string message, int tenantId)
        {
            lock (S)
                S.AgentMessages[S.TenantOrSelected(tenantId)] = message;
        }

        public void SetAgentMessageAllTenants(string message)
        {
            foreach (var tenant in S.Query<ConfigurationClient.Tenant>())
                SetAgentMessage(message, tenant.Id);
        }

        public string CurrentLicenseStatus(int tenantId)
        {
            return string.Format("Tenant {0}: no licence installed.", S.TenantOrSelected(tenantId));
        }

        public string Lock(string clientId, string key)
        {
            lock (S)
            {
                KeyValuePair<string, DateTime> holder;
                if (S.Locks.TryGetValue(key, out holder) && holder.Key != clientId && holder.Value + LockLifetime > DateTime.UtcNow)
                    return holder.Key;
                S.Locks[key] = new KeyValuePair<string, DateTime>(clientId, DateTime.UtcNow);
                return null;
            }
        }

        public bool Unlock(string clientId, string key)
        {
            lock (S)
            {
                KeyValuePair<string, DateTime> holder;
                return S.Locks.TryGetValue(key, out holder) && holder.Key == clientId && S.Locks.Remove(key);
            }
        }
    }
}
