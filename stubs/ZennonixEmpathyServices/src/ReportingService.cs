// Replaces the Empathy server's reporting service: survey results from the rows stored with InsertData, live
// sessions and usage statistics computed from the stored session records.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zennonix.Empathy.Services.ReportingClient;
using Zennonix.Empathy.Services.StandIn;

namespace Zennonix.Empathy.Services
{
    public class ReportingService : IReportingService
    {
        static readonly string[] dateColumns = { "created", "date", "datetime", "timestamp", "starttime" };

        static ServerStore S { get { return ServerStore.Shared; } }

        static List<Dictionary<string, string>> Rows(string table)
        {
            lock (S)
            {
                List<Dictionary<string, string>> rows;
                return S.CsvTables.TryGetValue(table, out rows) ? rows.ToList() : new List<Dictionary<string, string>>();
            }
        }

        static string Column(Dictionary<string, string> row, params string[] names)
        {
            string value;
            return names.Select(n => row.TryGetValue(n, out value) ? value : null).FirstOrDefault(v => v != null);
        }

        static DateTime? RowDate(Dictionary<string, string> row)
        {
            DateTime date;
            var text = Column(row, dateColumns);
            return text != null && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : (DateTime?)null;
        }

        static IEnumerable<Dictionary<string, string>> Between(string table, DateTime start, DateTime end)
        {
            return Rows(table).Where(r => { var d = RowDate(r); return d != null && d >= start && d < end; });
        }

        public PresurveyResult GetPresurvey(DateTime start, DateTime end)
        {
            return new PresurveyResult
            {
                PresurveyRecords = Between("filledpresurvey", start, end)
                    .Select(r => new FilledPresurvey { SessionId = Column(r, "sessionid"), Guid = Column(r, "guid"), Created = RowDate(r).Value }).ToArray()
            };
        }

        public PostsurveyResult GetPostsurvey(DateTime start, DateTime end)
        {
            return new PostsurveyResult
            {
                PostsurveyRecords = Between("filledpostsurvey", start, end)
                    .Select(r => new FilledPostsurvey { SessionId = Column(r, "sessionid"), Guid = Column(r, "guid"), Created = RowDate(r).Value }).ToArray()
            };
        }

        public PresurveyDataResult GetPreSurveyData(string guid)
        {
            return new PresurveyDataResult
            {
                PresurveyDetails = Rows("filledpresurveyfield").Where(r => Column(r, "guid") == guid)
                    .Select(r => new FilledPresurveyField { Guid = guid, Name = Column(r, "name", "fieldname"), Value = Column(r, "value") }).ToArray()
            };
        }

        public PostsurveyDataResult GetPostSurveyData(string guid)
        {
            return new PostsurveyDataResult
            {
                PostsurveyDetails = Rows("filledpostsurveyfield").Where(r => Column(r, "guid") == guid)
                    .Select(r => new FilledPostsurveyField { Guid = guid, Name = Column(r, "name", "fieldname"), Value = Column(r, "value") }).ToArray()
            };
        }

        // Sessions of the period (and client type, if given) counted by host, group, status and client type.
        public IEnumerable<SystemStatistics> GetSystemStatistics(StatisticsQuery query)
        {
            var sessions = S.Query<ReportSession>(s => s.StatusTime >= query.StartDate && s.StatusTime < query.EndDate
                && (string.IsNullOrEmpty(query.ClientType) || string.Equals(s.ClientType.ToString(), query.ClientType, StringComparison.OrdinalIgnoreCase)));
            var groupings = new Dictionary<string, Func<ReportSession, string>>
            {
                { "Host", s => s.Host },
                { "Group", s => s.Group },
                { "Status", s => s.Status },
                { "ClientType", s => s.ClientType.ToString() },
            };
            return groupings.Select(g => new SystemStatistics
            {
                GroupBy = g.Key,
                Statistics = sessions.GroupBy(s => string.IsNullOrEmpty(g.Value(s)) ? "Unknown" : g.Value(s))
                    .Select(x => new StatisticsEntry { Key = x.Key, Count = x.Count() }).OrderByDescending(e => e.Count).ToArray()
            }).ToList();
        }

        public ReportSessionsResult GetSessions(int tenantId, DateTime lastAccess)
        {
            tenantId = S.TenantOrSelected(tenantId);
            var now = DateTime.UtcNow;
            return new ReportSessionsResult
            {
                LastAccess = now,
                Sessions = S.Query<ReportSession>(s => s.TenantId == tenantId && s.StatusTime > lastAccess && s.StatusTime <= now).ToArray()
            };
        }
    }
}
