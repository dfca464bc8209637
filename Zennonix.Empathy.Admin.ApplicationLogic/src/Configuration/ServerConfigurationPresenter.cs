/*
 * Backs the server configuration view. It loads every server type from the configuration service
 * into a list wrapped as EmpathyServer objects. It builds new servers with protocol, port and
 * application defaults chosen from a type dialog. It saves or deletes whichever server the view
 * has set as CurrentServer. Tenant lists are queried fresh on each property read: all tenants by
 * name, or those assigned to the current server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ninject.Core;
using Ninject.Framework.WinForms;
using System.Windows.Forms;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public class ServerConfigurationPresenter : PresenterBase<IServerConfigurationView>, IServerConfigurationPresenter
    {
        /// <summary>
        /// Replaced, not updated, by each ReloadServers call; stays null until Initialize has run.
        /// </summary>
        private List<IServer> servers;

        public event EventHandler<NotificationEventArgs> ServersChanged;

        [Inject]
        public IKernel Kernel { get; set; }

        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        [Inject]
        public ILocalizationService LocalizationService { get; set; }

        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        public IEnumerable<IServer> Servers
        {
            get 
            {
                return servers;
            }
        }

        /// <summary>
        /// Each read queries the repository again and returns a new list sorted by name.
        /// </summary>
        public IEnumerable<ITenant> AllTenants
        {
            get
            {
                List<ITenant> result = new List<ITenant>();
                result.AddRange(TenantRepository.Find("").OrderBy(t => t.Name));
                return result;
            }
        }

        public IEnumerable<ITenant> AssignedTenants
        {
            get
            {
                // Id 0 marks a server not yet stored, so no assigned tenants are looked up for it.
                if (CurrentServer.Id == 0)
                {
                    return new ITenant[0];
                }

                TenantQuery query = new TenantQuery {ServerId = CurrentServer.Id};
                IEnumerable<Tenant> tenants = ConfigurationService.GetTenants(query);
                return tenants.Select(c => (ITenant)new EmpathyTenant(c));
            }
        }

        [Inject]
        public void Initialize()
        {
            // Loaded during injection so Servers is filled before the view reads it.
            ReloadServers(""); 
        }

        public IServer CurrentServer { get; set; }

        public StreamServerStatistics CurrentStatistics { get; set; }

        public void ReloadServers(string filter)
        {
            // ServerType.All loads every kind of server.
            ServerQuery query = new ServerQuery {ServerType = ServerType.All};
            List<IServer> result = new List<IServer>();
            foreach (Server s in ConfigurationService.GetServers(query))
            {
                result.Add(new EmpathyServer(s));
            }
            servers = result;
        }

        /// <summary>
        /// Returns null when the type dialog is not confirmed; the new server is only built in
        /// memory and is not saved here.
        /// </summary>
        public IServer CreateServer()
        {
            IServer result = null;
            ISelectServerTypeView view = Kernel.Get<ISelectServerTypeView>();

            if (view.ShowDialog() == DialogResult.OK)
            {
                // The name comes from a localization key built from the type, e.g.
                // "ServerTypeStreamingNew" for the streaming type.
                string defaultName = LocalizationService.GetText("ServerType"+ view.SelectedType + "New");
                // State New and an empty Host are set; the host is left for the user to fill in.
                Server s = new Server {Name = defaultName, Type = view.SelectedType, State = ObjectState.New, Host = ""};
                result = new EmpathyServer(s);

                if (view.SelectedType == ServerType.Streaming)
                {
                    result.Protocol = "rtmp";
                    result.Port = 1935;
                    result.Application = "live";
                    result.Recording = false;
                    result.SshUsername = "";
                    result.SshPassword = "";
                }
                else if (view.SelectedType == ServerType.LicenseServer)
                {
                    result.Protocol = "https";
                    result.Port = 443;
                    result.Application = "Empathy2";
                }
                else if (view.SelectedType == ServerType.EmailServer)
                {
                    result.Protocol = "smtp";
                    result.Port = 25;
                    result.Application = "Email";
                }
                else if (view.SelectedType == ServerType.RecordingServer) 
                {
                    result.Protocol = "https";
                    result.Port = 443;
                    result.Application = "Empathy2";
                }
                else if (view.SelectedType == ServerType.TurnServer)
                {
                    result.Protocol = "turn";
                    result.Port = 443;
                    result.Application = "TURN";
                    result.TurnServerUsername = "";
                    result.TurnServerPassword = "";
                }
                else if (view.SelectedType == ServerType.AppViewServer)
                {
                    result.Protocol = "https";
                    result.Port = 443;
                    result.Application = "appview/api/v1.0";
                }
                else
                {
                    // A type chosen in the dialog that has no branch here ends creation with an
                    // exception instead of returning a server without defaults.
                    throw new InvalidOperationException("Unknown server type: " + view.SelectedType);
                }

            }
            return result;
        }

        /// <summary>
        /// Deletion is two-step: the first call marks the server Deleted and passes it to
        /// SaveServer, and a call on a server already marked Deleted removes it through the
        /// service.
        /// </summary>
        public void DeleteServer()
        {
            if (CurrentServer != null)
            {
                if (CurrentServer.State == ObjectState.Deleted)
                {
                    EmpathyServer server = (EmpathyServer)CurrentServer;
                    ConfigurationService.DeleteServer(server.Server);
                    // Cleared so a later SaveServer does not send the deleted server again.
                    server.IsModified = false;
                } 
                else 
                {
                    CurrentServer.State = ObjectState.Deleted;
                    SaveServer();
                }
            }
        }

        public void SaveServer()
        {
            EmpathyServer server = (EmpathyServer)CurrentServer;
            // A null current server or one without changes is skipped, so repeated saves cost no
            // service call.
            if (server != null && server.IsModified)
            {
                ConfigurationService.SaveServer(server.Server);
                server.IsModified = false;
            }
        }

        public void GetStreamServerStatistics()
        {
            if (CurrentServer != null)
            {
                // With no current server the previous statistics are left in place.
                CurrentStatistics = ConfigurationService.GetStreamServerStatistics(CurrentServer.Id);
            }
        }
    }
}
