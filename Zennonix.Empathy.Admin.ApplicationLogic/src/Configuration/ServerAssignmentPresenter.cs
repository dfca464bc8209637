/*
 * Shows and edits which servers are assigned to a tenant, covering every server type passed to
 * Initialize. Initialize must run, and View must be assigned, before TenantId is set, because the
 * TenantId setter immediately queries the configuration service once per type and pushes the
 * combined list to View. Add and Remove change a mapping through the service and then reload the
 * list through Update. AddOrRemoveFromServerConfiguration changes a mapping for any tenant and
 * does not reload.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Ninject.Core.Infrastructure;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
	public class ServerAssignmentPresenter : IServerAssignmentPresenter
	{
		private IKernel kernel;
		private List<ServerType> serverTypes;
		private int tenantId;
		/// <summary>
		/// Servers shown for the current tenant. It is null when TenantId is 0 or no server types
		/// were given, and Add reads it to exclude servers that are already assigned.
		/// </summary>
		private IEnumerable<IServer> servers;

		private IConfigurationService Service
		{
			// Resolved from the kernel on every access rather than cached.
			get { return kernel.Get<IConfigurationService>(); }
		}

		public int TenantId
		{
			get { return tenantId; }
			set
			{
				tenantId = value;
				Update();
			}
		}


		public IServerAssignmentView View { get; set; }

		public void Initialize(IKernel ninjectKernel, List<ServerType> serverType)
		{
			kernel = ninjectKernel;
			serverTypes = serverType;
		}

		private void Update()
		{
			servers = null;
			// A tenant id of 0 means no tenant, so the view is shown null instead of a list.
			if (TenantId != 0)
			{
				foreach (ServerType serverType in serverTypes)
				{
					var query = new ServerQuery
					{
						TenantId = TenantId,
						ServerType = serverType
					};

					// ToArray fixes each type's results, so the Concat chain holds arrays rather
					// than repeating the projection every time it is enumerated.
					var result = Service.GetServers(query).Select(s => (IServer) new EmpathyServer(s)).ToArray();
					if (servers == null)
					{
						servers = result;
					}
					else
					{
						servers = servers.Concat(result);
					}
				}
			}
			View.Show(servers);
		}

		public void Add()
		{
			IEnumerable<IServer> availableServers = null;
			foreach (ServerType serverType in serverTypes)
			{
				var query = new ServerQuery
				{
					ServerType = serverType
				};
				// Candidates are servers of any tenant, since this query sets no TenantId, that
				// are in Normal state and not already in the shown list.
				var result =
					Service.GetServers(query).Where(s => s.State == ObjectState.Normal && !servers.Any(s2 => s.Id == s2.Id)).
						Select(s => (IServer)new EmpathyServer(s)).ToArray();
				if (availableServers == null)
				{
					availableServers = result;
				}
				else
				{
					availableServers = availableServers.Concat(result);
				}
			}

			var selectServer = kernel.Get<ISelectServerView>();

			selectServer.SetAvailableServers(availableServers);
			if (selectServer.ShowDialog() == DialogResult.OK)
			{
				Service.AddServerMapping(TenantId, selectServer.SelectedServer.Id);
				Update();
			}

			// The dialog is released back to the kernel whether or not it was confirmed.
			kernel.Release(selectServer);

		}

		public void AddOrRemoveFromServerConfiguration(bool add, int tenantId, int serverId)
		{
			if (add)
			{
				Service.AddServerMapping(tenantId, serverId);
			}
			else
			{
				Service.RemoveServerMapping(tenantId, serverId);
			}
		}

		public void Remove(IServer server)
		{
			if (server != null)
			{
				Service.RemoveServerMapping(TenantId, server.Id);
				Update();
			}
		}
	}
}
