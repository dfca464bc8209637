/*
 * Logging settings: separate levels for the remote and file logs, plus file naming, size limits,
 * file count and archiving.
 */
namespace SoldeNex.Server {
    using SoldeNex.Net.Core.Log;
    public interface ILoggingConfiguration {
        LogLevel RemoteLogLevel { get; }

        LogLevel FileLogLevel { get; }

        string FileNameFormat { get; }

        string SizeLimitPerFile { get; }

        string MaxDiskSpaceUsed { get; }

        int MaxNumberLogFiles { get; }

        bool ArchiveLogs { get; }

    }
}
