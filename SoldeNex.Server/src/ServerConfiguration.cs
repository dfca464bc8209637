/*
 * Reads and writes the server's settings as appSettings entries of an application configuration
 * file, with one string property per key. Load opens the configuration that belongs to the given
 * executable path, the properties edit it in memory, and Save writes the changed entries back.
 * SystemRepositoryServers assembles the server list that the repository connection code consumes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;


namespace SoldeNex.Server
{
  ///-------------------------------------------------------------------------
  /// <summary>
  ///   Configuration object for the server.
  /// </summary>
  public class ServerConfiguration : IServerConfiguration
  {

    #region Constants

    private const String WindowsServiceNameKey = "WindowsServiceName";
    private const String PrimarySrsServerKey = "PrimarySrsServer";
    private const String BackupSrsServerKey = "BackupSrsServer";
    private const String SrsUserNameKey = "SrsUserName";
    private const String SrsPasswordKey = "SrsPassword";
    private const String SrsServerObjectKey = "SrsServerObject";

    #endregion


    #region Constructor

    public ServerConfiguration(Configuration configuration)
    {
      this.configuration = configuration;
    }

    #endregion


    #region Methods

    /// <summary>
    /// OpenExeConfiguration opens the .config file that belongs to the executable at this path, so
    /// callers pass the program path rather than the .config name.
    /// </summary>
    public static ServerConfiguration Load(String fileName)
    {
      return new ServerConfiguration(ConfigurationManager.OpenExeConfiguration(fileName));
    }

    public void Save()
    {
      // Modified mode writes only the settings that were changed after loading.
      configuration.Save(ConfigurationSaveMode.Modified);
    }

    #endregion


    #region Properties

    public String WindowsServiceName
    {
      get
      {
        return this[WindowsServiceNameKey];
      }
      set
      {
        this[WindowsServiceNameKey] = value;
      }
    }
    public String PrimarySrsServer
    {
      get
      {
        return this[PrimarySrsServerKey];
      }
      set
      {
        this[PrimarySrsServerKey] = value;
      }
    }
    public String BackupSrsServer
    {
      get
      {
        return this[BackupSrsServerKey];
      }
      set
      {
        this[BackupSrsServerKey] = value;
      }
    }
    public String SrsUserName
    {
      get
      {
        return this[SrsUserNameKey];
      }
      set
      {
        this[SrsUserNameKey] = value;
      }
    }
    public String SrsPassword
    {
      get
      {
        return this[SrsPasswordKey];
      }
      set
      {
        this[SrsPasswordKey] = value;
      }
    }
    public String SrsServerObject
    {
      get
      {
        return this[SrsServerObjectKey];
      }
      set
      {
        this[SrsServerObjectKey] = value;
      }
    }
    /// <summary>
    /// The primary entry is always added, even when it is null or empty, so element 0 is the
    /// primary; the backup follows only when it is non-empty. A primary of "a" with an empty backup
    /// gives ["a"]; with a backup of "b" it gives ["a", "b"].
    /// </summary>
    public String[] SystemRepositoryServers
    {
      get
      {
        List<String> srsServerList = new List<String>(2);
        string backupSrsServer = BackupSrsServer;

        srsServerList.Add(PrimarySrsServer);

        if (!String.IsNullOrEmpty(backupSrsServer))
        {
          srsServerList.Add(backupSrsServer);
        }
        return srsServerList.ToArray();
      }
    }

    /// <summary>
    /// A missing key reads as null; writing adds the key if it is absent and otherwise replaces its
    /// value.
    /// </summary>
    public string this[string key]
    {
      get
      {
        var setting = configuration.AppSettings.Settings[key];
        if (setting != null)
        {
          return setting.Value;
        }
        return null;
      }
      set
      {
        var setting = configuration.AppSettings.Settings[key];
        if (setting == null)
        {
          configuration.AppSettings.Settings.Add(key, value);
        }
        else
        {
          setting.Value = value;
        }
      }
    }
    #endregion
    #region Fields

    private readonly System.Configuration.Configuration configuration;

    #endregion

  }
}
