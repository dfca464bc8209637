/*
 * Exposes a server's address, port, start date, status and version as typed properties over
 * string-keyed entries of the base repository object, each under its own "Server/..." key. Reads
 * and writes go through the base class's Get and Set; DefaultPort and ServerStatus.Unknown are
 * passed to Get along with the key and are never written.
 */
using System;
using System.Globalization;
using SoldeNex.Net.Core;
using SoldeNex.Net.SRS;


namespace SoldeNex.Server
{

  public class RepositoryServerObject : RepositoryObject
  {

    #region Constants

    private const String IpKey = "Server/IP";
    private const String PortKey = "Server/Port";
    private const String StartKey = "Server/Start Date";
    private const String StatusKey = "Server/Status";
    private const String VersionKey = "Server/Version";
    private const String RfcDateTimeFormat = "r";

    #endregion


    #region Constructor

    ///-------------------------------------------------------------------------
    /// <summary>
    /// Initializes a new instance of the RepositoryServerObject class.
    /// </summary>
    /// <param name="configObject">
    /// Base configuration object.
    /// </param>
    public RepositoryServerObject(ConfigObject configObject)
      : base(configObject)
    {
    }

    #endregion


    #region Properties

    public int DefaultPort { get; set; }
    public String IP
    {
      get
      {
        return Get(IpKey);
      }
      set
      {
        Set(IpKey, value);
      }
    }
    public int Port
    {
      get
      {
        return Get(PortKey, DefaultPort);
      }
      set
      {
        Set(PortKey, value);
      }
    }
    /// <summary>
    /// The date is kept as text in the "r" pattern with the invariant culture, which holds whole
    /// seconds only and writes the value as given under a GMT label; ParseExact throws if the
    /// stored text is not in that pattern.
    /// </summary>
    public DateTime StartDate
    {
      get
      {
        return DateTime.ParseExact(Get(StartKey), RfcDateTimeFormat, CultureInfo.InvariantCulture);
      }
      set
      {
        Set(StartKey, value.ToString(RfcDateTimeFormat, CultureInfo.InvariantCulture));
      }
    }
    public ServerStatus Status
    {
      get
      {
        return Get(StatusKey, ServerStatus.Unknown);
      }
      set
      {
        Set(StatusKey, value);
      }
    }
    public String Version
    {
      get
      {
        return Get(VersionKey);
      }
      set
      {
        Set(VersionKey, value);
      }
    }


    #endregion
  }
}
