/*
 * Manages which modules are assigned to one tenant for one client type. Initialize must run first:
 * it stores the kernel and client type, takes the main form and loads the full module catalog.
 * Setting TenantId then rebuilds the assigned list and pushes it to the view. Add, Remove and Save
 * write through the configuration service, and the first two refresh the list. Broker
 * notifications about module changes reload only the catalog.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ninject.Core;
    using Ninject.Core.Infrastructure;
    using Ninject.Extensions.MessageBroker;
    using Ninject.Framework.WinForms;
    using Zennonix.Empathy.Admin.ApplicationLogic;
    using Zennonix.Empathy.Admin.Data.Configuration;
    using Zennonix.Empathy.Admin.Framework;
    using Zennonix.Empathy.Services;
    using Zennonix.Empathy.Services.ConfigurationClient;
    using System.Windows.Forms;
    public class ModuleAssigmentPresenter : IModuleAssignmentPresenter
    {
        private IKernel kernel;
        private Form mainForm;
        private ClientType clientType;
        /// <summary>
        /// The full module catalog, used to name assigned modules and to work out which modules can
        /// still be added.
        /// </summary>
        private IEnumerable<Module> allModules;
        /// <summary>
        /// The assigned modules of the current tenant; this is null when no tenant is set.
        /// </summary>
        private IEnumerable<ITenantModule> modules;
        private int tenantId;

        private IConfigurationService Service
        {
            get { return kernel.Get<IConfigurationService>(); }
        }

        private ILocalizationService LocalizationService
        {
            get { return kernel.Get<ILocalizationService>(); }
        }

        private IUserInteraction UserInteraction
        {
            get { return kernel.Get<IUserInteraction>(); }
        }

        public EmpathyTenantModule CurrentModule { get; set; }

        public IModuleAssignmentView View { get; set; }

        public int TenantId
        {
            get
            {
                return this.tenantId;
            }
            set
            {
                this.tenantId = value;
                // Every assignment, even of the same id, reloads from the service and redraws the
                // view, so Initialize has to have run before this.
                Update();
            }
        }

        [Subscribe("Configuration.ModuleAdded")]
        [Subscribe("Configuration.ModuleUpdated")]
        [Subscribe("Configuration.ModuleRemoved")]
        public void ModulesChanged(object sender, NotificationEventArgs args)
        {           
            // Only the catalog is refreshed; the view is not redrawn until the next Update.
            this.LoadModules();            
        }

        public void Initialize(IKernel ninjectKernel, ClientType moduleClientType)
        {
            this.kernel = ninjectKernel;
            this.clientType = moduleClientType;
            IMainPresenter presenter = this.kernel.Get<IMainPresenter>();
            this.mainForm = presenter.MainForm;
            // The presenter is needed only to read the main form, which is kept as the owner of
            // later dialogs.
            this.kernel.Release(presenter);
            LoadModules();
        }

        private void LoadModules()
        {
            allModules = Service.GetModules(new ModuleQuery());
        }

        private void Update()
        {
            modules = null;
            if (TenantId != 0)
            {
                ModuleQuery modulesQuery = new ModuleQuery
                {
                    ClientType = clientType,
                    TenantId = this.tenantId
                };

                // The Select is deferred: each time the view enumerates modules, fresh
                // EmpathyTenantModule wrappers are built and their names are looked up in whatever
                // allModules holds at that moment.
                this.modules = Service.GetTenantModules(modulesQuery).Select(m =>
                {
                    // A tenant module with no matching catalog entry is shown with an empty name.
                    string name = "";
                    foreach (Module module in allModules)
                    {
                        if (module.Id == m.ModuleId)
                        {
                            name = module.Name;
                            break;
                        }
                    }
                    return new EmpathyTenantModule(m) { Name = name };
                });                
            }
            // The view is told to show even for tenant 0, in which case it receives null.
            this.View.Show(modules, this.LocalizationService);
        }

        public void Add()
        {
            // Offers catalog modules not yet assigned, sorted by name; for example, with a catalog
            // of ids 1 "A", 2 "B", 3 "C" and module 2 assigned, the dialog lists A and C.
            IEnumerable<IModule> availableModules = allModules.Where(m => !modules.Any(m2 => m.Id == m2.TenantModule.ModuleId))
                                                              .Select(s => new EmpathyModule(s) as IModule)
                                                              .OrderBy(m => m.Name);

            ISelectModuleView view = this.kernel.Get<ISelectModuleView>();
            view.SetAvailableModules(availableModules);
            if(view.ShowDialog(mainForm) == DialogResult.OK)
            {
                string errorText;
                IModule module = view.SelectedModule;
                if (CanAssign(module, out errorText))
                {
                    TenantModule tenantModule = new TenantModule
                    {
                        ClientType = clientType,
                        TenantId = this.TenantId,
                        ModuleId = module.Id,
                        Name = module.Name,
                        LogLevel = 5,
                        Load = true
                    };

                    // String.Equals here is ordinal and case-sensitive, so only these exact module
                    // names get a preset Parameters value.
                    if (String.Equals(module.Name, "CustomerVideo"))
                    {
                        tenantModule.Parameters = "BgColorD9D9D9";
                    }
                    else if (String.Equals(module.Name, "VideoModuleSwitcher"))
                    {
                        tenantModule.Parameters = "PreferWebRTC";
                    }

                    Service.SaveTenantModule(tenantModule);
                    // Update reloads the tenant's modules so that the new assignment appears in
                    // the view.
                    Update();
                }
                else
                {
                    UserInteraction.Notify("CannotAssignModule", errorText);
                }                
            }
            this.kernel.Release(view);            
        }

        public void Remove()
        {
            // With nothing selected, Remove does nothing.
            if (CurrentModule != null)
            {
                Service.DeleteTenantModule(CurrentModule.TenantModule);
                Update();
            }
        }

        public void Save()
        {
            // Only a selected module that reports changes is written back, and the list is not
            // reloaded afterwards.
            if (this.CurrentModule != null && this.CurrentModule.IsModified)
            {
                Service.SaveTenantModule(this.CurrentModule.TenantModule);
            }
        }

        /// <summary>
        /// CoBrowse, Embedded CoBrowse, ChannelMe and Surfly form one group, and a tenant may hold
        /// only one of them; for example, with Surfly assigned, choosing ChannelMe returns false
        /// with the localized message, while a module outside the group passes. The check compares
        /// against the names stored on the existing assignments.
        /// </summary>
        private bool CanAssign(IModule module, out string errorText)
        {
            errorText = string.Empty;

            //only one CoBrowse module can be assigned at a time
            if ((module.Name == "CoBrowse" || module.Name == "Embedded CoBrowse" || module.Name == "ChannelMe" || module.Name == "Surfly"))
            {
                bool coBrowseModuleAssigned = this.modules.Any(m => m.TenantModule.Name == "CoBrowse"
                                                                 || m.TenantModule.Name == "Embedded CoBrowse"
                                                                 || m.TenantModule.Name == "ChannelMe"
                                                                 || m.TenantModule.Name == "Surfly");                                                                     
                
                if (coBrowseModuleAssigned)
                {
                    errorText = LocalizationService.GetText("CoBrowseModuleAlreadyAssigned");
                    return false;
                }
            }            
            return true;
        }              
    }
}
