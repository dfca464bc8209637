namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    using Ninject.Framework.WinForms;

    /// <summary>
    /// Interface definition for the security view.
    /// </summary>
    public interface ISecurityView : IView
    {
        /// <summary>
        /// Contract for the security view; redraws its settings.
        /// </summary>
        void UpdateSettings();   
    }
}
