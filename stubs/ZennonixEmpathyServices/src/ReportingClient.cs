// Replaces the reporting data types of the Empathy server's client library (namespace ReportingClient).
using System;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Services.ReportingClient
{
    public class FilledPresurvey
    {
        public string SessionId { get; set; }
        public string Guid { get; set; }
        public DateTime Created { get; set; }
    }

    public class FilledPostsurvey
    {
        public string SessionId { get; set; }
        public string Guid { get; set; }
        public DateTime Created { get; set; }
    }

    public class FilledPresurveyField
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class FilledPostsurveyField
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class PresurveyResult
    {
        public FilledPresurvey[] PresurveyRecords { get; set; }
    }

    public class PostsurveyResult
    {
        public FilledPostsurvey[] PostsurveyRecords { get; set; }
    }

    public class PresurveyDataResult
    {
        public FilledPresurveyField[] PresurveyDetails { get; set; }
    }

    public class PostsurveyDataResult
    {
        public FilledPostsurveyField[] PostsurveyDetails { get; set; }
    }

    public class StatisticsQuery
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string ClientType { get; set; }
    }

    public class SystemStatistics
    {
        public string GroupBy { get; set; }
        public StatisticsEntry[] Statistics { get; set; }
    }

    public class StatisticsEntry
    {
        public string Key { get; set; }
        public int Count { get; set; }
    }

    public class ReportSession
    {
        public string Id { get; set; }
        public int TenantId { get; set; }
        public string Group { get; set; }
        public string Login { get; set; }
        public string DisplayName { get; set; }
        public string Status { get; set; }
        public DateTime StatusTime { get; set; }
        public ClientType ClientType { get; set; }
        public bool IsOffline { get; set; }
        public int Options { get; set; }
        public ReportSessionFlags Flags { get; set; }
        public string CurrentStats { get; set; }
        public string Host { get; set; }
    }

    [Flags]
    public enum ReportSessionFlags { None = 0, UserInterface = 1 }

    public class ReportSessionsResult
    {
        public DateTime LastAccess { get; set; }
        public ReportSession[] Sessions { get; set; }
    }
}
