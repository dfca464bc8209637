/*
 * Popup rule view with a single UpdateAll refresh method.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IPopupRuleView : Ninject.Framework.WinForms.IView
    {
        void UpdateAll();
    }
}
