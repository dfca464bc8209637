using System.Collections.Generic;
using System.Linq;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    /// <summary>
    /// Represents a <see cref="IModuleEditorPresenter"/> implementation for the Empathy application.
    /// </summary>
    class ModuleEditorPresenter : PresenterBase<IModuleEditorView>, IModuleEditorPresenter
    {

        #region Dependency properties
        /// <summary>
        /// Gets or sets the <see cref="Zennonix.Empathy.Admin.Framework.ILocalizationService"/> bound to the 
        /// <see cref="ModuleEditorPresenter"/>
        /// </summary>
        [Ninject.Core.Inject]
        public ILocalizationService LocalizationService { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="IConfigurationService"/> bound to the <see cref="ModuleEditorPresenter"/>
        /// </summary>
        [Ninject.Core.Inject]
        public IConfigurationService ConfigurationService { get; set; }
        #endregion





        #region IModuleEditorPresenter implementation
        /// <summary>
        /// Occurs when the collection of modules changes
        /// </summary>
        public event System.EventHandler<NotificationEventArgs> ModulesChanged;

        /// <summary>
        /// Initializes the presenter
        /// </summary>
        [Ninject.Core.Inject]
        public void Initialize()
        {
            // An empty filter is passed to load the initial list; the service decides what an
            // empty Name matches. Because this runs as an injection method, ConfigurationService
            // must already be injected.
            ReloadModules(string.Empty);
        }

        /// <summary>
        /// Gets the list of <see cref="Zennonix.Empathy.Admin.Data.Configuration.IModule">SoftSwitch modules</see>
        /// </summary>
        public IEnumerable<IModule> Modules { get { return modules; } }

        /// <summary>
        /// Gets or sets the selected <see cref="Zennonix.Empathy.Admin.Data.Configuration.IModule"/>
        /// </summary>
        public IModule CurrentModule { get; set; }

        /// <summary>
        /// Reloads the module configuration
        /// </summary>
        /// <param name="filter">The module filter</param>
        public void ReloadModules(string filter)
        {
            // The list is replaced with a new one rather than cleared, so an enumeration of
            // Modules taken earlier keeps the old list. ModulesChanged is not raised here.
            modules = new List<IModule>(
                from m in ConfigurationService.GetModules(new ModuleQuery { Name = filter })
                select new EmpathyModule(m));
        }

        /// <summary>
        /// Creates a new <see cref="IModule"/>
        /// </summary>
        public IModule CreateModule()
        {
            // Returns an unsaved wrapper; it is not added to Modules or made CurrentModule, and it
            // reaches the service only through SaveModule.
            return new EmpathyModule(new Module());
        }

        /// <summary>
        /// Deletes the selected <see cref="IModule"/>
        /// </summary>
        public void DeleteModule()
        {
            // Unlike SaveModule this has no null guard, so CurrentModule must be set first. The
            // local list is not updated; call ReloadModules to remove the deleted entry.
            ConfigurationService.DeleteModule(CurrentModule.Module);
        }

        /// <summary>
        /// Saves the selected <see cref="IModule"/>
        /// </summary>
        public void SaveModule()
        {
            // A missing selection or an unmodified module is silently skipped, so no service call
            // is made for either.
            if ((CurrentModule == null) || (CurrentModule.IsModified == false)) return;
            ConfigurationService.SaveModule(CurrentModule.Module);

        }
        #endregion

        #region Member variables
        /// <summary>
        /// The list of configured <see cref="IModule"/>s
        /// </summary>
        private List<IModule> modules;
        #endregion
    }
}
