/*
 * Event data carrying a file name, which has a public setter and can change after construction.
 */
using System;

namespace Zennonix.Empathy.Admin.Data.Media
{
    public class ContentUpdatingEventArgs : EventArgs
    {
        public string FileName { get; set; }

        public ContentUpdatingEventArgs(string fileName)
        {
            FileName = fileName;
        }
    }
}
