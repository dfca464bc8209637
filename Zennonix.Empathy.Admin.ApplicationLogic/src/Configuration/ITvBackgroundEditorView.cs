namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    using Ninject.Framework.WinForms;

    /// <summary>
    /// Interface definition for the tv background editor view.
    /// </summary>
    public interface ITvBackgroundEditorView : IView
    {
        /// <summary>
        /// Called on the view when the selected tenant changes.
        /// </summary>
        void TenantChanged();
    }
}
