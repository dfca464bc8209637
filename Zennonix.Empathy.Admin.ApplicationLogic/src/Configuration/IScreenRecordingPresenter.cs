/*
 * Presenter that gets and sets screen recording parameters as name and value strings.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IScreenRecordingPresenter : Ninject.Framework.WinForms.IPresenter
    {
        string GetRecordingParameter(string name);

        void SetRecordingParameter(string name, string value);
    }
}
