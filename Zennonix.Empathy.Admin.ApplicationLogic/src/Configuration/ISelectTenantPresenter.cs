/*
 * Tenant selection presenter whose one operation takes a filter string.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface ISelectTenantPresenter : Ninject.Framework.WinForms.IPresenter
    {
        void UpdateFilter(string filter);
    }
}
