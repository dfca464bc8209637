namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    using Ninject.Framework.WinForms;

    /// <summary>
    /// Interface definition for the role editor view.
    /// </summary>
    public interface IRoleEditorView : IView
    {
        /// <summary>
        /// Contract for the role editor view; redraws the role list.
        /// </summary>
        void UpdateRoles();   
    }
}
