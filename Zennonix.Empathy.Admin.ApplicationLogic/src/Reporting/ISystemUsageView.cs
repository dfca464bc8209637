namespace Zennonix.Empathy.Admin.ApplicationLogic.Reporting
{
    using Ninject.Framework.WinForms;

    /// <summary>
    /// Interface definition for the sessions view.
    /// </summary>
    public interface ISystemUsageView : IView
    {
        /// <summary>
        /// Contract for the system usage view; redraws its content.
        /// </summary>
        void UpdateContent();
    }
}
