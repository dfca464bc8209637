/*
 * Drives the start page by selecting the tenant that matches the current access's tenant id, then
 * showing the selected tenant and refreshing the tiles when a "Tenant.Changed" message arrives or
 * the view connects. Menu items and tiles get their state by broadcasting "<Tag>.Available" and
 * reading back what subscribers set on the args object. The tenant repository's selected tenant is
 * the state both paths read.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin.ApplicationLogic
{
    /// <summary>Presenter for startpage view </summary>
    public class StartPagePresenter : PresenterBase<IStartPageView>, IStartPagePresenter, INotifyPropertyChanged
    {
        [Inject]
        public IMessageBroker MessageBroker { get; set; }

        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        [Inject]
        public void Initialize()
        {
            var tenants = TenantRepository.AllTenants;
            // If no tenant has the current access's id, nothing is selected here.
            var currentTenant = tenants.FirstOrDefault(t => t.Id == CurrentAccess.TenantId);
            if (currentTenant != null)
            {
                TenantRepository.SelectTenant(currentTenant, CurrentAccess.IsSuperUser);
            }
        }

        /// <summary>Handler for tenant changed event</summary>
        [Subscribe("Tenant.Changed", Thread = DeliveryThread.UserInterface)]
        public void OnTenantChanged(object sender, EventArgs e)
        {
            // Delivered on the UI thread by the subscription, so the view is updated directly.
            View.ShowTenant(TenantRepository.SelectedTenant, CurrentAccess.IsSuperUser);
            View.RefreshTiles();
        }

        protected override void OnViewConnected(IStartPageView view)
        {
            base.OnViewConnected(view);
            // With a tenant already selected, the tiles are refreshed twice: once here and once
            // below.
            if (TenantRepository.SelectedTenant != null)
            {
                OnTenantChanged(this, EventArgs.Empty);
            }

            // Refresh the tiles for any updates to the main page
            View.RefreshTiles();
        }

        public void RefreshMenu(ToolStrip menu)
        {
            foreach (ToolStripItem item in menu.Items)
            {
                // Items without a Tag keep their current Enabled and Visible state.
                if (item.Tag != null)
                {
                    var args = new CommandAvailableEventArgs();
                    Broadcast(item.Tag + ".Available", args);
                    item.Enabled = args.Enabled;
                    item.Visible = args.Visible;
                }
            }
        }

        public void RefreshTile(Control control)
        {
            if (control.Tag != null)
            {
                var args = new CommandAvailableEventArgs();
                Broadcast(control.Tag + ".Available", args);
                // A tile shows only when both flags are set, so Enabled true with Visible false
                // hides it.
                control.Visible = args.Enabled && args.Visible;
            }
            else
            {
                control.Visible = false;
            }
        }

        public void Broadcast(string channel, EventArgs eventArgs)
        {
            // The presenter is always the sender.
            MessageBroker.Broadcast(channel, this, eventArgs);
        }
    }
}
