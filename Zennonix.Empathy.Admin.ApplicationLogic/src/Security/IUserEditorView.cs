namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    using Ninject.Framework.WinForms;

    /// <summary>
    /// Interface definition for the user editor view.
    /// </summary>
    public interface IUserEditorView : IView
    {
        /// <summary>
        /// Contract for the user editor view, which redraws the user list.
        /// </summary>
        void UpdateUsers();
        /// <summary>
        /// Returns the outcome of asking to lock the user.
        /// </summary>
        bool LockUser();
    }
}
