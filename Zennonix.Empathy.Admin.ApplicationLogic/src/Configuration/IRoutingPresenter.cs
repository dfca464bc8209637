/*
 * Routing presenter with a settable CurrentRouting, an AllRoutings sequence, a LoadRoutings call
 * that returns routings, and parameterless save, delete and new operations.
 */
using System.Collections.Generic;

using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IRoutingPresenter : Ninject.Framework.WinForms.IPresenter
    {
        Routing CurrentRouting { get; set; }
        IEnumerable<Routing> AllRoutings { get; }

        IEnumerable<Routing> LoadRoutings();
        void SaveRouting();
        void DeleteRouting();
        void NewRouting();
    }
}
