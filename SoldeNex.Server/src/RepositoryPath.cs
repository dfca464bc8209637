/*
 * Splits a repository path that lies under a base path into an object type and an object name. For
 * base "/a" and path "/a/Server/x/y", the part after "/a/" is cut at its first separator, giving
 * type "Server" and name "x/y". A path not under the base, or with no separator after the type,
 * leaves both properties null.
 */
using System;


namespace SoldeNex.Server
{
  public class RepositoryPath
  {
    #region Constants

    private const char PathSeparator = '/';

    #endregion


    #region Constructor

    public RepositoryPath(String basePath, String path)
    {
      if (basePath == null)
      {
        throw new ArgumentNullException("basePath");
      }
      if (path == null)
      {
        throw new ArgumentNullException("path");
      }

      if (path.StartsWith(basePath) && path.Length > basePath.Length && path[basePath.Length] == PathSeparator)
      {
        path = path.Substring(basePath.Length + 1);
        ExtractTypeAndName(path);
      }
    }

    #endregion


    #region Methods

    private void ExtractTypeAndName(String localPath)
    {
      int index = localPath.IndexOf(PathSeparator);

      if (index > 0)
      {
        ObjectType = localPath.Substring(0, index);
        ObjectName = localPath.Substring(index + 1);
      }
    }

    #endregion


    #region Properties

    public String ObjectType
    {
      get; private set;
    }
    public String ObjectName
    {
      get; private set;
    }

    #endregion

  }
}
