namespace SoldeNex.Net.Core.Log
{
	using System;

    /// <summary>
    /// Informationen zur gelöschten Datei im FileLog.FileDeleted Event.
    /// </summary>
	public class DeleteFileEventArgs : EventArgs
    {
        #region Fields
        /// <summary>
        /// Only honoured for deletions raised before the file is removed; it is ignored when the
        /// reason is Disposing.
        /// </summary>
        bool cancelDelete;

        string fileName;
        DeleteFileReason reason;
        #endregion
        #region Properties

        /// <summary>
        /// Sind bei einem Event, das vor dem löchen (<see cref="FileLog.FileDeleting"/> 
        /// gefeuert wird) auf <see langword="true"/> gesetzt, wird das
        /// Löschen der Log-Datei abgebrochen.
        /// Ist der Grund des Löschen <see cref="DeleteFileReason.Disposing"/> hat
        /// der Wert der Eigenschaft keinen Einfluss.
        /// </summary>
        public bool CancelDelete
        {
            get { return this.cancelDelete; }
            set { this.cancelDelete = value; }
        }

        /// <summary>
        /// Gets the filename of the deleted log.
        /// </summary>
        public string FileName
        {
            get { return this.fileName; }
        }

        /// <summary>
        /// Gets the reason for deleting the log file.
        /// </summary>
        public DeleteFileReason Reason
        {
            get { return this.reason; }
        }
        #endregion

        /// <summary>Constructor.</summary>
        public DeleteFileEventArgs(string fileName, DeleteFileReason reason)
        {
            // The file name and reason are fixed at construction; only CancelDelete can be changed
            // by handlers.
            this.fileName = fileName;
            this.reason = reason;
        }
    }
}
