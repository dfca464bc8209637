/*
 * Presenter for reported abuse entries: a filtered reload, a sort column index with an ascending
 * flag, a settable current Abuse and a parameterless delete.
 */
using System.Collections.Generic;

using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IReportedAbusePresenter : Ninject.Framework.WinForms.IPresenter
    {
        IEnumerable<Abuse> Abuses { get; }
        int CurrentSortColum { get; set; }
        bool IsASC { get; set; }
        Abuse CurrentAbuse { get; set; }

        void ReloadReportedAbuses(string filter);
        void DeleteReportedAbuse();
    }
}
