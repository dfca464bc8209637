/*
 * A view that is handed one id card item to show and opens as a dialog over an owner window.
 */
using System.Windows.Forms;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IVideoIdentDataView : IView
    {
        void SetIdCardItem(IdCardItem idCardItem);
        DialogResult ShowDialog(IWin32Window owner);
    }
}
