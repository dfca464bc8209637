/*
 * Opens the survey editor view on the "View.Survey" topic and, when asked on
 * "View.Survey.Available", makes the command visible only if the current access includes the
 * surveys target.
 */
using System;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Admin.ApplicationLogic.Reporting;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.SecurityClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Commands
{
    public class ViewSurveyCommand : CommandBase
    {
        [Inject]
        public ICurrentAccess CurrentAccess
        {
            get;
            set;
        }

        [Subscribe("View.Survey")]
        public void ViewSurvey(object sender, EventArgs e)
        {
            MainPresenter.FocusDocument(() => Kernel.Get<ISurveyEditorView>());
        }

        [Subscribe("View.Survey.Available")]
        public void ViewSurveyAvailable(object sender, CommandAvailableEventArgs e)
        {
            // Only Visible is set here; nothing else on the event arguments is changed.
            e.Visible = CurrentAccess.HasTarget(SystemTarget.Surveys);
        }
    }
}
