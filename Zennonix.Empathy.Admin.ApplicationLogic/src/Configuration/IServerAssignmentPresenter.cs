/*
 * Server assignment presenter that does not extend the WinForms IPresenter. Initialize takes a
 * Ninject kernel and a list of ServerType values, and the presenter holds its own
 * IServerAssignmentView.
 */
using System.Collections.Generic;

using Ninject.Core;

using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IServerAssignmentPresenter
    {
        IServerAssignmentView View { get; set; }
        int TenantId { get; set; }

        void Initialize(IKernel ninjectKernel, List<ServerType> serverType);
        void Add();
        void Remove(IServer server);
        /// <summary>
        /// Takes explicit tenant and server ids plus an add flag, separate from the TenantId
        /// property.
        /// </summary>
        void AddOrRemoveFromServerConfiguration(bool add, int tenantId, int serverId);
    }
}
