/*
 * Server configuration presenter. It holds a settable current server from Servers, lists assigned
 * and all tenants, offers filtered reload, create, save and delete, and exposes a ServersChanged
 * event.
 */
using System;
using System.Collections.Generic;

using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IServerConfigurationPresenter : Ninject.Framework.WinForms.IPresenter
    {
        event EventHandler<NotificationEventArgs> ServersChanged;

        IEnumerable<IServer> Servers { get; }
        IEnumerable<ITenant> AssignedTenants { get; }
        IEnumerable<ITenant> AllTenants { get; }

        IServer CurrentServer { get; set; }
        /// <summary>
        /// GetStreamServerStatistics is declared void, and the StreamServerStatistics type appears
        /// only in this settable property.
        /// </summary>
        StreamServerStatistics CurrentStatistics { get; set; }

        void ReloadServers(string filter);
        IServer CreateServer();
        void DeleteServer();
        void SaveServer();

        void GetStreamServerStatistics();
    }
}
