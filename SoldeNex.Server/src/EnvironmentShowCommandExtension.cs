/*
 * Writes one labelled line each for the host, OS, runtime, current directory and memory figures
 * into the shared show output; the arguments are ignored.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SoldeNex.Server
{
  /// <summary>
  /// Adds the machine, operating system, runtime, working directory and memory use to "show".
  /// </summary>
  public class EnvironmentShowCommandExtension : IShowCommandExtension
  {

    #region IShowCommandExtension Implementation

    public void ShowInformation(TextWriter writer, string[] args)
    {
      writer.WriteLine("Machine Name     : {0}", Environment.MachineName);
      writer.WriteLine("OS Version       : {0}", Environment.OSVersion);
      writer.WriteLine("CLR Version      : {0}", Environment.Version);
      writer.WriteLine("Working Directory: {0}", Environment.CurrentDirectory);
      // The Process object is disposed right after it is read. Both memory figures are whole
      // kilobytes, so 52,428,800 bytes prints as 51,200 KB; passing false reads managed memory
      // without forcing a collection.
      using (Process process = Process.GetCurrentProcess())
      {
        writer.WriteLine("Working Set      : {0:N0} KB", process.WorkingSet64 / 1024);
      }
      writer.WriteLine("Managed Memory   : {0:N0} KB", GC.GetTotalMemory(false) / 1024);
    }

    #endregion

  }
}
