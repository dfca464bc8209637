/*
 * Presenter for filled pre- and post-surveys over a Start to End date range. Survey lists reload
 * by a filter, field lists reload by a guid string, and a current pre and post survey are held
 * alongside.
 */
using System;
using System.Collections.Generic;

using Ninject.Framework.WinForms;

using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ReportingClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Reporting
{
    public interface ISurveyEditorPresenter : IPresenter
    {
        IReportingService ReportingService { get; }

        DateTime Start { get; set; }
        DateTime End { get; set; }

        IEnumerable<FilledPresurvey> Presurvey { get; set; }
        IEnumerable<FilledPresurveyField> PresurveyField { get; set; }
        IEnumerable<FilledPostsurvey> Postsurvey { get; set; }
        IEnumerable<FilledPostsurveyField> PostsurveyField { get; set; }

        FilledPresurvey CurrentPresurvey { get; set; }
        FilledPostsurvey CurrentPostsurvey { get; set; }

        void ReloadSurvey(string filter);
        void ReloadSurveyField(string guid);
    }
}
