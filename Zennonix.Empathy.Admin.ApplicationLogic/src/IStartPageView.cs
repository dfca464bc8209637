/*
 * View contract for the start page: shows a tenant with a super-user flag, and refreshes its
 * tiles.
 */
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.Data.Configuration;

namespace Zennonix.Empathy.Admin.ApplicationLogic
{
    public interface IStartPageView : IView
    {
        void ShowTenant(ITenant tenant, bool isSuperUser);
        void RefreshTiles();
    }
}
