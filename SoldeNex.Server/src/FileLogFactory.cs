using SoldeNex.Net.Core.Log;


namespace SoldeNex.Server
{
  /// <summary>
  /// Builds the server's file log from its logging settings.
  /// </summary>
  public static class FileLogFactory
  {
    /// <summary>
    /// Returns null when file logging is off (level None).
    /// </summary>
    public static FileLog Create(LoggingConfiguration configuration)
    {
      if (configuration.FileLogLevel == LogLevel.None)
      {
        return null;
      }

      FileLog fileLog = new FileLog(configuration.FileNameFormat)
      {
        Level = configuration.FileLogLevel,
        LimitSizePerFile = StringHelper.ToInt64(configuration.SizeLimitPerFile),
        LimitSizeOverall = StringHelper.ToInt64(configuration.MaxDiskSpaceUsed),
        LimitNumberOfFiles = configuration.MaxNumberLogFiles
      };

      if (configuration.ArchiveLogs)
      {
        new FileLogGzipArchive(fileLog);
      }

      return fileLog;
    }
  }
}
