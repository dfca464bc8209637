/*
 * Loads the selected tenant's reported abuse entries from the configuration service, sorts them by
 * date or agent, and can filter them by a regular expression on the agent. The sort state is held
 * in CurrentSortColum and IsASC, which Initialize sets to date descending after injection. Each
 * reload fetches fresh data and applies the current sort. Abuses exposes the list built by the
 * most recent reload and stays null until a reload has run.
 */
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Ninject.Core;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public class ReportedAbusePresenter: PresenterBase<IReportedAbuseView>, IReportedAbusePresenter
    {
        #region Injectable Properties

        /// <summary>
        /// Configuration Service
        /// </summary>
        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        public Abuse CurrentAbuse { get; set; }

        /// <summary>
        /// Replaced by a new list on every load rather than cleared.
        /// </summary>
        private List<Abuse> abuses;

        public IEnumerable<Abuse> Abuses
        {
            get { return abuses; }
        }

        /// <summary>
        /// Current sort column.
        /// </summary>
        public int CurrentSortColum { get; set; }

        /// <summary>
        /// Is Ascending order
        /// </summary>
        public bool IsASC { get; set; }

        #endregion

        #region Public Methods

        #region Initialize
        /// <summary>
        /// Runs after injection, so the default order is newest first.
        /// </summary>
        [Inject]
        public void Initialize()
        {
            this.CurrentSortColum = dateTimeColumn;
            this.IsASC = false;
        }
        #endregion

        public void ReloadReportedAbuses(string filter)
        {
            this.LoadReportedAbuses(filter);
        }

        private void LoadReportedAbuses(string filter)
        {
            abuses = new List<Abuse>();
            // Only the empty string means no filter. A null filter takes the regex branch.
            if (filter == "")
            {
                var abusesList = this.OrderAbuses();

                if (abusesList != null)
                {
                    abuses.AddRange(abusesList);
                }
            }
            else
            {
                var abusesList = this.OrderAbuses();
                foreach (var abuse in abusesList)
                {
                    // The filter is a case-insensitive regular expression matched anywhere in
                    // Agent. For example, "^a" keeps the agents whose names start with "a" or "A".
                    var match = Regex.Match(abuse.Agent, filter, RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        abuses.Add(abuse);
                    }
                }
            }
        }

        public void DeleteReportedAbuse()
        {
            this.ConfigurationService.DeleteReportedAbuse(this.CurrentAbuse);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Order the abuses based on the column number and if it is ascending.
        /// </summary>
        /// <remarks>
        /// If the column number doesn't exist, this method won't take any action.
        /// </remarks>
        private IEnumerable<Abuse> OrderAbuses()
        {
            var result = this.ConfigurationService.GetReportedAbuse(TenantRepository.SelectedTenantId);
            // A negative or unrecognized column leaves the entries in the order the service
            // returned them.
            if (result != null && this.CurrentSortColum >= 0)
            {
                switch (this.CurrentSortColum)
                {
                    // Date is the primary key and agent breaks ties. Descending order reverses
                    // both keys.
                    case dateTimeColumn:
                        result = this.IsASC ? result.OrderBy(x => x.DateTime).ThenBy(x => x.Agent):
                                              result.OrderByDescending(x => x.DateTime).ThenByDescending(x => x.Agent);
                        break;
                    case agentColumn:
                        result = this.IsASC ? result.OrderBy(x => x.Agent).ThenBy(x => x.DateTime):
                                              result.OrderByDescending(x => x.Agent).ThenByDescending(x => x.DateTime);
                        break;

                }
            }

            return result;
        }
        #endregion

        #region Constantes

        /// <summary>
        /// Values of CurrentSortColum that select the sort keys in OrderAbuses.
        /// </summary>
        const int dateTimeColumn = 0;
        const int agentColumn = 1;
        #endregion
    }
}
