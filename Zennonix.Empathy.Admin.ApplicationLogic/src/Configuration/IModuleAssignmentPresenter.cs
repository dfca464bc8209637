/*
 * Presenter for module assignment that does not extend the WinForms IPresenter. Initialize takes a
 * Ninject kernel and a ClientType. The presenter holds its own IModuleAssignmentView and a
 * TenantId.
 */
using Ninject.Core;

using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IModuleAssignmentPresenter
    {
        EmpathyTenantModule CurrentModule { get; set; }
        IModuleAssignmentView View { get; set; }
        int TenantId { get; set; }

        void Initialize(IKernel ninjectKernel, ClientType clientType);
        void Add();
        void Remove();
        void Save();
    }
}
