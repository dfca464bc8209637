/*
 * Declares no members of its own; it only extends the framework's IView.
 */
using Ninject.Framework.WinForms;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface ILocalizationEditorView : IView
    {
    }
}
