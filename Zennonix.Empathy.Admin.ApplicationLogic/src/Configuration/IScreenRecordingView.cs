/*
 * Screen recording view with a single UpdateFields method.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IScreenRecordingView : Ninject.Framework.WinForms.IView
    {
        void UpdateFields();
    }
}
