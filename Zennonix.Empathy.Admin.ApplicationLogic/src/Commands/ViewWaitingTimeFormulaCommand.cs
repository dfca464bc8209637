using System;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Framework;
using Ninject.Core.Infrastructure;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Admin.Data.Configuration;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Commands
{
    /// <summary>
    /// Represents a command to view the waiting time formula editor
    /// in the main document panel.
    /// </summary>
    public class ViewWaitingTimeFormulaCommand : CommandBase
    {
        #region Injectable properties
        
        [Ninject.Core.Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Ninject.Core.Inject]
        public ITenantRepository TenantRepository { get; set; }
        #endregion

        /// <summary>
        /// Occurs when the command is executed
        /// </summary>
        [Subscribe("View.WaitingTimeFormula")]
        public void ViewWaitingTimeFormula(object sender, EventArgs e)
        {
            // The factory lets FocusDocument create the view only when one is not already open.
            this.MainPresenter.FocusDocument<IWaitingTimeFormulaView>(() => Kernel.Get<IWaitingTimeFormulaView>());
        }

        /// <summary>
        /// Occurs when the command availability must be determined
        /// </summary>
        [Subscribe("View.WaitingTimeFormula.Available")]
        public void ViewWaitingTimeFormulaAvailable(object sender, CommandAvailableEventArgs e)
        {
            ITenant selectedTenant = TenantRepository.SelectedTenant;
            // The command is only visible with a selected tenant, and then for super users,
            // read-only super users, or when the tenant holds a WaitingTime licence.
            e.Visible = selectedTenant != null && (CurrentAccess.IsSuperUser || CurrentAccess.IsReadOnlySuperUser || TenantRepository.HasFeatureLicense(LicenseType.WaitingTime));
        }
    }
}
