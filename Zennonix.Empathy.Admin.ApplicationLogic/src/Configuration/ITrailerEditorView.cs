namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    using Ninject.Framework.WinForms;

    /// <summary>
    /// Interface definition for the trailer editor view.
    /// </summary>
    public interface ITrailerEditorView : IView
    {
        /// <summary>
        /// Contract for the trailer editor view that its presenter calls back into.
        /// </summary>
        void CreateGroups();
        void CheckLicense();
        void ReloadAll();
    }
}
