namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    using Ninject.Framework.WinForms;

    /// <summary>
    /// Interface definition for the WhatsApp configuration view.
    /// </summary>
    public interface IWhatsAppConfigurationView : IView
    {
        /// <summary>
        /// Contract for the messenger configuration view; it redraws everything at once.
        /// </summary>
        void UpdateAll();
    }
}
