/*
 * Queue size view with a single RefreshGroups method.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IQueueSizeEditorView : Ninject.Framework.WinForms.IView
    {
        void RefreshGroups();
    }
}
