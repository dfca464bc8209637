/*
 * Reads the server's logging settings from a repository object through keys under "Log/", with a
 * default given for each key. Nothing is cached: each property access calls the repository object
 * again, so changes there show up on the next read. RetrieveFileLogConfigurationAsString joins the
 * file-related values, so a caller can compare two snapshots.
 */
using System;
using System.Globalization;
using SoldeNex.Net.Core.Log;


namespace SoldeNex.Server
{
  ///-------------------------------------------------------------------------
  /// <summary>
  ///   Logging settings read from the server's repository object.
  /// </summary>
  public class LoggingConfiguration : ILoggingConfiguration
  {

    #region Constants

    private const String RemoteLevelKey = "Log/Remote Level";
    private const String FileLevelKey = "Log/File Level";
    private const String FileNameKey = "Log/File Name";
    private const String SizeLimitPerFileKey = "Log/Size Limit Per File";
    private const String MaxDiskSpaceKey = "Log/Max Disk Space";
    private const String MaxFilesKey = "Log/Max Files";
    private const String ArchiveKey = "Log/Archive";

    /// <summary>
    /// A format string whose {0} item expects a date-like value, supplied by whoever formats the
    /// name.
    /// </summary>
    private const String DefaultFileNameFormat = "Server_{0:yyyy-MM-dd}.log";

    #endregion


    #region Constructor

    public LoggingConfiguration(RepositoryServerObject serverObject)
    {
      if (serverObject == null)
      {
        throw new ArgumentNullException("serverObject");
      }

      this.serverObject = serverObject;
    }

    #endregion


    #region Methods

    /// <summary>
    /// All file settings in one line, so a change of any of them can be detected.
    /// </summary>
    public String RetrieveFileLogConfigurationAsString()
    {
      // The invariant culture keeps the string the same under any machine culture. RemoteLogLevel
      // is left out, so changing only the remote level does not change this string.
      return String.Format(CultureInfo.InvariantCulture, "{0}|{1}|{2}|{3}|{4}|{5}",
        FileLogLevel, FileNameFormat, SizeLimitPerFile, MaxDiskSpaceUsed, MaxNumberLogFiles, ArchiveLogs);
    }

    #endregion


    #region Properties

    public LogLevel RemoteLogLevel
    {
      get { return serverObject.Get(RemoteLevelKey, LogLevel.Info); }
    }

    public LogLevel FileLogLevel
    {
      get { return serverObject.Get(FileLevelKey, LogLevel.None); }
    }

    public String FileNameFormat
    {
      get { return serverObject.Get(FileNameKey, DefaultFileNameFormat); }
    }

    public String SizeLimitPerFile
    {
      // The size limits stay as text such as "10M"; FileLogFactory turns them into numbers with
      // StringHelper.ToInt64.
      get { return serverObject.Get(SizeLimitPerFileKey, "10M"); }
    }

    public String MaxDiskSpaceUsed
    {
      get { return serverObject.Get(MaxDiskSpaceKey, "100M"); }
    }

    public int MaxNumberLogFiles
    {
      get { return serverObject.Get(MaxFilesKey, 10); }
    }

    public bool ArchiveLogs
    {
      get
      {
        // A missing key means off; any value that is present is judged by StringHelper.ToBoolean.
        String text = serverObject.Get(ArchiveKey);
        return text != null && StringHelper.ToBoolean(text);
      }
    }

    #endregion


    #region Fields

    private readonly RepositoryServerObject serverObject;

    #endregion

  }
}
