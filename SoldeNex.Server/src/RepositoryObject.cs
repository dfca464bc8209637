/*
 * Wraps a config object and turns its string properties into typed values and back. Get<T> reads
 * the raw string, then parses enums ignoring case and converts other types through Convert with
 * the invariant culture. Set<T> writes values back in the same culture, so stored text
 * round-trips.
 */
using System;
using System.Globalization;
using SoldeNex.Net.SRS;


namespace SoldeNex.Server
{
  ///-------------------------------------------------------------------------
  /// <summary>
  ///   Typed access to the properties of a repository configuration object.
  /// </summary>
  public abstract class RepositoryObject : IRepositoryObject
  {

    #region Constructor

    protected RepositoryObject(ConfigObject configObject)
    {
      if (configObject == null)
      {
        throw new ArgumentNullException("configObject");
      }

      ConfigObject = configObject;
    }

    #endregion


    #region Methods

    public String Get(String key)
    {
      return ConfigObject[key];
    }

    /// <summary>
    /// Values are read with the invariant culture; enums by name or number. A missing or
    /// unparsable value gives defaultValue.
    /// </summary>
    public T Get<T>(String key, T defaultValue)
    {
      String text = Get(key);
      if (text == null)
      {
        return defaultValue;
      }

      // Each kind of parse failure that Enum.Parse or Convert.ChangeType raises falls back to the
      // default; for example, "abc" read as int gives defaultValue.
      try
      {
        Type type = typeof(T);
        if (type.IsEnum)
        {
          // The true flag ignores case, so "debug" and "Debug" both match.
          return (T)Enum.Parse(type, text, true);
        }
        return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
      }
      catch (FormatException)
      {
        return defaultValue;
      }
      catch (ArgumentException)
      {
        return defaultValue;
      }
      catch (InvalidCastException)
      {
        return defaultValue;
      }
      catch (OverflowException)
      {
        return defaultValue;
      }
    }

    public void Set<T>(String key, T value)
    {
      ConfigObject[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    #endregion


    #region Properties

    public ConfigObject ConfigObject { get; set; }

    public String ObjectName
    {
      get { return ConfigObject.Name; }
    }

    #endregion

  }
}
