/*
 * Loads filled pre-survey and post-survey records from the reporting service for the Start to End
 * range, and filters them by session id or guid for the survey editor view. ReloadSurvey requests
 * one day at a time, runs each day's calls through ExceptionHandler.TrySync, and replaces
 * Presurvey and Postsurvey with the collected matches. ReloadSurveyField loads the detail fields
 * of a single survey by guid. A tenant change clears the current selections and asks the view to
 * refresh.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Ninject.Core;
using Ninject.Framework.WinForms;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ReportingClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Reporting
{
	public class SurveyEditorPresenter : PresenterBase<ISurveyEditorView>, ISurveyEditorPresenter
	{
	    [Inject]
		public IReportingService ReportingService { get; set; }

		[Inject]
		public Framework.IExceptionHandler ExceptionHandler { get; set; }

	    public DateTime Start { get; set; }

		public DateTime End { get; set; }

		public IEnumerable<FilledPresurvey> Presurvey { get; set; }

		public IEnumerable<FilledPresurveyField> PresurveyField { get; set; }

		public IEnumerable<FilledPostsurvey> Postsurvey { get; set; }

		public IEnumerable<FilledPostsurveyField> PostsurveyField { get; set; }

		public FilledPresurvey CurrentPresurvey { get; set; }

		public FilledPostsurvey CurrentPostsurvey { get; set; }

		[Subscribe("Tenant.Changed", Thread = DeliveryThread.Background)]
		public void OnTenantChanged(object sender, EventArgs e)
		{
			// Selections from the previous tenant are dropped before the view is asked to reload.
			CurrentPresurvey = null;
			CurrentPostsurvey = null;
			View.RefreshSurveys();
		}

		public void ReloadSurvey(string filter)
		{
			// An empty filter keeps every record. Any other value is used as a case-insensitive
			// regular expression, not a literal substring, and a null filter is not treated as
			// empty.
			bool unfiltered = filter == "";
			List<FilledPresurvey> allPresurveys = new List<FilledPresurvey>();
			List<FilledPostsurvey> allPostsurveys = new List<FilledPostsurvey>();
			// Each day is a separate request. With Start at d1 09:00 and End at d3 12:00, the
			// windows are d1 09:00–d2 09:00, d2 09:00–d3 09:00, and d3 09:00–d3 12:00, the last
			// one clamped. If End is not after Start, no request is made.
			for (DateTime i = Start; i < End; i = i.AddDays(1))
			{
				// Locals declared inside the loop give each delegate its own copy of this window's
				// bounds.
				DateTime startTime = i;
				DateTime endTime = i.AddDays(1);
				if (endTime > End)
				{
					endTime = End;
				}
				ExceptionHandler.TrySync(delegate()
				{
					FilledPresurvey[] presurveyList = ReportingService.GetPresurvey(startTime, endTime).PresurveyRecords;
					FilledPostsurvey[] postsurveyList = ReportingService.GetPostsurvey(startTime, endTime).PostsurveyRecords;
					// A null record array for a day is skipped.
					if (presurveyList != null)
					{
						foreach (FilledPresurvey presurvey in presurveyList)
						{
						    // Because && binds tighter than ||, this reads: unfiltered, or a
						    // non-empty SessionId matches, or a non-empty Guid matches.
						    if (unfiltered || (!String.IsNullOrEmpty(presurvey.SessionId) && Regex.Match(presurvey.SessionId, filter, RegexOptions.IgnoreCase).Success ||
							(!String.IsNullOrEmpty(presurvey.Guid) && Regex.Match(presurvey.Guid, filter, RegexOptions.IgnoreCase).Success)))
						    {
						        allPresurveys.Add(presurvey);
						    }
						}
					}
					if (postsurveyList != null)
					{
						foreach (FilledPostsurvey postsurvey in postsurveyList)
						{
					        if (unfiltered ||
					            (!String.IsNullOrEmpty(postsurvey.SessionId) &&
					             Regex.Match(postsurvey.SessionId, filter, RegexOptions.IgnoreCase).Success ||
					             (!String.IsNullOrEmpty(postsurvey.Guid) &&
					              Regex.Match(postsurvey.Guid, filter, RegexOptions.IgnoreCase).Success)))
					        {
					            allPostsurveys.Add(postsurvey);
					        }
					    }
					}
				});
			}
			// Both properties are replaced together after the loop; with no matches they become
			// empty lists, not null.
			Presurvey = allPresurveys;
			Postsurvey = allPostsurveys;
		}

		public void ReloadSurveyField(string guid)
		{
			// Unlike ReloadSurvey, these calls do not go through ExceptionHandler.
			PresurveyField = ReportingService.GetPreSurveyData(guid).PresurveyDetails;
			PostsurveyField = ReportingService.GetPostSurveyData(guid).PostsurveyDetails;
		}
	}
}
