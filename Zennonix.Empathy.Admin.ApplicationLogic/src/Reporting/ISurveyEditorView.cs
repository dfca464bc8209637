/*
 * A view whose one member refreshes its list of surveys.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Reporting
{
    using Ninject.Framework.WinForms;

    public interface ISurveyEditorView : IView
    {
        void RefreshSurveys();
    }
}
