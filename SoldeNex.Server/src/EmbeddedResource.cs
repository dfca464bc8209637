using System;
using System.IO;
using System.Reflection;

namespace SoldeNex.Server
{
  /// <summary>
  /// Reads manifest resources of the server's executable.
  /// </summary>
  public static class EmbeddedResource
  {
    /// <summary>
    /// Throws IOException when the entry assembly holds no resource of that name.
    /// </summary>
    public static byte[] Load(string resourceName)
    {
      if (resourceName == null)
      {
        throw new ArgumentNullException("resourceName");
      }

      Assembly assembly = Assembly.GetEntryAssembly();
      Stream stream = assembly != null ? assembly.GetManifestResourceStream(resourceName) : null;
      if (stream == null)
      {
        throw new IOException(String.Format("Embedded resource '{0}' not found", resourceName));
      }

      using (stream)
      {
        byte[] data = new byte[stream.Length];
        int offset = 0;
        int read;
        while (offset < data.Length && (read = stream.Read(data, offset, data.Length - offset)) > 0)
        {
          offset += read;
        }
        return data;
      }
    }
  }
}
