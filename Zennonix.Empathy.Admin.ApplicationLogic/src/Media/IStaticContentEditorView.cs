/*
 * A view whose one member refreshes its list of static media items.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Media
{
    using Ninject.Framework.WinForms;

    public interface IStaticContentEditorView : IView
    {
        void UpdateMediaItems();
    }
}
