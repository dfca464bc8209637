using System;
using System.IO;
using Zennonix.PdfDocDescription;

namespace PdfDocWriter
{
    /// <summary>
    /// Renders a document description (the XML DocumentDescription.Save writes) into a PDF:
    /// PdfDocWriter.exe description.xml output.pdf. Relative paths in the description are read
    /// from the description's folder.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: PdfDocWriter.exe <description.xml> <output.pdf>");
                return 2;
            }
            var input = Path.GetFullPath(args[0]);
            var output = Path.GetFullPath(args[1]);
            var description = DocumentDescription.Load(input);
            if (description == null)
            {
                Console.Error.WriteLine("Cannot read the document description '{0}'", input);
                return 1;
            }
            Directory.SetCurrentDirectory(Path.GetDirectoryName(input));
            int errors = 0;
            new DocumentWriter(description).Render(output, (message, exception) =>
            {
                errors++;
                Console.Error.WriteLine("Render error: {0}", message);
            });
            Console.WriteLine("Wrote {0} ({1} render errors)", output, errors);
            return 0;
        }
    }
}
