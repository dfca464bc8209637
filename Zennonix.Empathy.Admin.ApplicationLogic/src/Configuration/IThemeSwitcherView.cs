/*
 * Theme switcher view with a single UpdateThemes method.
 */
using System.Windows.Forms;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IThemeSwitcherView : Ninject.Framework.WinForms.IView
    {
        void UpdateThemes();
    }
}
