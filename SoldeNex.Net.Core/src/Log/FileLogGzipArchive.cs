using System;
using System.IO;
using System.IO.Compression;

namespace SoldeNex.Net.Core.Log
{
	/// <summary>
	/// 	Dieses Helper-Klasse registriert sich am FileDeleting-Event einer FileLog-Instanz
	/// 	und komprimiert/archiviert die Log-Datei in eine GZip-Datei.
	/// </summary>
    public sealed class FileLogGzipArchive
    {
        private FileLog fileLog;

        /// <summary>
        /// Gets the <see cref="FileLog"/> that is archived.
        /// </summary>
        public FileLog FileLog
        {
            get { return this.fileLog; }
        }
        
        /// <summary>
        /// Constructor.
        /// </summary>
        public FileLogGzipArchive(FileLog fileLog)
        {
            if (fileLog == null)
            {
                throw new ArgumentNullException("fileLog");
            }
            
            this.fileLog = fileLog;

            // The handler subscription keeps this instance reachable from the FileLog for as long
            // as the log itself lives.
            fileLog.FileDeleting += new DeleteFileEventHandler(this.FileDeleting);
        }
        
        /// <summary>
        /// Destructor.
        /// </summary>
        ~FileLogGzipArchive()
        {
            fileLog.FileDeleting -= new DeleteFileEventHandler(this.FileDeleting);
        }

        private void FileDeleting(object sender, DeleteFileEventArgs e)
        {
            // Example: app.log becomes app.log.gz; if that exists, app.log-2014-01-31-14-05-09.gz,
            // and a second clash in the same second overwrites it.
            string zipFile = string.Format("{0}.gz", e.FileName);

            // Check wether the file is already zipped
            if (File.Exists(zipFile))
            {
                zipFile = string.Format("{0}-{1:yyyy-MM-dd-HH-mm-ss}.gz", e.FileName, DateTime.Now);
            }

            byte[] buffer = new byte[16 * 1024];
            int readLen;
            
            // Runs synchronously inside FileDeleting, so the archive is complete before the
            // deletion goes ahead.
            using (FileStream rawFileStream = new FileStream(e.FileName,FileMode.Open, FileAccess.Read))
            {
                using(FileStream zipFileStream = new FileStream(zipFile, FileMode.Create))
                {
                    // The nesting order matters: the GZipStream is disposed first, writing the
                    // gzip trailer before the file stream closes.
                    using(GZipStream outputZipStream = 
                        new GZipStream(zipFileStream, CompressionMode.Compress))
                    {
                        while((readLen = rawFileStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            outputZipStream.Write(buffer,0, readLen);
                        }
                    }
                }
            }
        }
    }
}
