/*
 * Routing view whose one method is RefreshRoutings.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IRoutingView : Ninject.Framework.WinForms.IView
    {
        void RefreshRoutings();
    }
}
