/*
 * Keeps a list of HtmlFile objects whose names are unique without regard to case, guarded by one
 * private lock. Adding replaces any file already stored under the same name, and the indexer
 * returns null when no name matches.
 */
using System;
using System.Collections.Generic;

namespace SoldeNex.Net.Core.Http
{
    public class HtmlFiles
    {
        private readonly object syncRoot = new object();
        private readonly List<HtmlFile> files = new List<HtmlFile>();

        public HtmlFile this[string fileName]
        {
            get
            {
                lock (syncRoot)
                {
                    foreach (HtmlFile file in files)
                    {
                        // Invariant-culture, case-insensitive comparison makes "Logo.PNG" and
                        // "logo.png" find the same entry.
                        if (String.Equals(file.Name, fileName, StringComparison.InvariantCultureIgnoreCase))
                            return file;
                    }
                    return null;
                }
            }
        }

        public void Clear()
        {
            lock (syncRoot)
            {
                files.Clear();
            }
        }

        public void Add(HtmlFile htmlFile)
        {
            lock (syncRoot)
            {
                // Removing first keeps names unique; calling Remove while holding syncRoot works
                // because the lock is re-entrant on the same thread, and the new file ends up
                // last.
                Remove(htmlFile.Name);
                files.Add(htmlFile);
            }
        }

        public void Add(string fileName, string mimeType, string text)
        {
            // These overloads build an HtmlFile, whose constructor rejects null arguments, then
            // take the same replace-and-append path.
            Add(new HtmlFile(fileName, mimeType, text));
        }

        public void Add(string fileName, string mimeType, byte[] data)
        {
            Add(new HtmlFile(fileName, mimeType, data));
        }

        public void Add(string fileName, string mimeType, System.IO.Stream stream)
        {
            Add(new HtmlFile(fileName, mimeType, stream));
        }

        public void Remove(string fileName)
        {
            lock (syncRoot)
            {
                foreach (HtmlFile file in files)
                {
                    if (String.Equals(file.Name, fileName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        files.Remove(file);
                        // Returning right after the removal stops the loop before the changed list
                        // is enumerated again, so at most one entry goes per call.
                        return;
                    }
                }
            }
        }
    }
}
