/*
 * A view with separate refreshes for categories and media items.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Media
{
    using Ninject.Framework.WinForms;

    public interface IMediaEditorView : IView
    {
        void UpdateCategories();
        void UpdateMediaItems();
    }
}
