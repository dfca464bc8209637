/*
 * Portal editor presenter exposing PortalUri that loads and saves configuration as XML strings.
 */
using Ninject.Framework.WinForms;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IPortalEditorPresenter : IPresenter
    {
        string PortalUri { get; }

        string LoadConfiguration();
        string SaveConfiguration(string xml);
    }
}
