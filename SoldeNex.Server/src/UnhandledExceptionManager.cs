/*
 * Writes each unhandled exception reported by the registered assembly context to its own
 * timestamped text file in the application directory. Calling Register again replaces the stored
 * context and subscribes the handler to the new context as well.
 */
using System;
using System.IO;
using System.Globalization;
using SoldeNex.Net.Core.Log;
using SoldeNex.Net.Core;

namespace SoldeNex.Server
{
  public static class UnhandledExceptionManager
  {
    #region public methods

    public static void Register(IAssemblyContext assemblyContext)
    {
      if (assemblyContext == null)
      {
        throw new ArgumentNullException("assemblyContext");
      }

      context = assemblyContext;
      context.UnhandledException += OnUnhandledException;
    }

    #endregion


    #region private methods

    static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      DateTime now = DateTime.Now;
      context.ChangeDirectoryToApplicationPath();

      // File names use local time to the second, with hyphens instead of colons; a second
      // exception in the same second overwrites the first file, because CreateText replaces an
      // existing file.
      using (StreamWriter writer = File.CreateText(String.Format(CultureInfo.InvariantCulture, "exception-{0:yyyy-MM-dd HH-mm-ss}.log", now)))
      {
        writer.WriteLine("CurrentDomain.UnhandledException");
        writer.WriteLine("Timestamp: {0:yyyy-MM-dd HH-mm-ss}", now);
        writer.WriteLine("IsTerminating: {0}", e.IsTerminating);
        writer.WriteLine("Details:");
        writer.WriteLine("{0}", e.ExceptionObject);
      }
    }

    #endregion


    #region private fields
    static IAssemblyContext context;
    #endregion
  }
}
