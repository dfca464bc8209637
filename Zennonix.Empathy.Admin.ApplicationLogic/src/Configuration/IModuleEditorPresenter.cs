/*
 * Presenter for editing modules: a settable CurrentModule from Modules, a filtered reload, create,
 * save and delete operations, and a ModulesChanged event carrying NotificationEventArgs.
 */
using System;
using System.Collections.Generic;

using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IModuleEditorPresenter : Ninject.Framework.WinForms.IPresenter
    {
        event EventHandler<NotificationEventArgs> ModulesChanged;

        IEnumerable<IModule> Modules { get; }
        IModule CurrentModule { get; set; }

        void ReloadModules(string filter);
        IModule CreateModule();
        void DeleteModule();
        void SaveModule();
    }
}
