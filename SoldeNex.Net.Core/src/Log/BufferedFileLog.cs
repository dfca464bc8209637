using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace SoldeNex.Net.Core.Log
{
	/// <summary>
	/// 	Ein <see cref="FileLog"/>, das seine zu schreibenden Daten zwischenpuffert.<para/>
	/// 	Die Messagen werden in einer Queue gespeichert und in einem zweiten Thread
	/// 	geschrieben, so dass das Logging sehr performant erfolgt.
	/// </summary>
	public class BufferedFileLog : FileLog
    {
        #region Fields

        /// <summary>
        /// Assigned once in StartBackgroundThread and cleared in Dispose; the thread keeps running
        /// from its own reference, so nulling it does not stop it.
        /// </summary>
        private Thread thread;
        /// <summary>
        /// Read by the worker loop on every pass; Dispose sets it to false so Run exits after its
        /// current sleep.
        /// </summary>
        private bool active = true;

        // Message Queue
        private readonly Queue<string> messageQueue = new Queue<string>(256);
        #endregion

        #region Constructor
        /// <summary>
        /// The worker starts here, so messages logged right after construction are queued and
        /// written without any further setup call.
        /// </summary>
        public BufferedFileLog(string fileNameFormat) : base(fileNameFormat)
        {
            StartBackgroundThread();
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Stops the background thread and releases resources.
        /// </summary>
        /// <para>
        /// <see href="http://msdn.microsoft.com/en-us/library/fs2xkftw(VS.71).aspx">
        /// Implementing finalize and dispose to clean up unmanged resources.</see>.
        /// </para>
        protected override void Dispose(bool disposing)
        {
            // Ends the worker loop, waits for it, then writes the messages still in the queue.
            active = false;
            Thread worker = this.thread;
            this.thread = null;
            if (disposing && worker != null)
            {
                worker.Join();
                while (this.Dequeue())
                {
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Private Helper Methods

        /// <summary>
        /// Enqueues a new message.
        /// </summary>
        /// <param name="type">Message Type</param>
        /// <param name="message">Message-Text</param>
        private void Enqueue(string type, string message)
        {
            // Formatting happens on the calling thread, so the stack trace in LogFormatter sees
            // the real caller rather than the worker thread.
            string text = LogFormatter.Format(type, message) + "\r\n";
            // The queue is locked on this instance; Enqueue and Dequeue must use the same lock
            // object, because Queue<T> is not thread-safe.
            lock (this)
            {
                this.messageQueue.Enqueue(text);
            }
        }

        /// <summary>
        /// Dequeues the next message fromt the Queue.
        /// </summary>
        /// <returns>
        ///     True wenn es noch etwas zu schreiben giebt, <see langword="false"/>
        ///     wenn die Queue leer ist.
        /// </returns>
        private bool Dequeue()
        {
            string text;
            lock (this)
            {
                // An empty queue returns false, which ends the inner drain loop in Run and lets
                // the worker sleep.
                if (this.messageQueue.Count == 0)
                {
                    return false;
                }
                // The message is taken out under the lock, but WriteLine runs outside it, so
                // callers never wait on file I/O.
                text = this.messageQueue.Dequeue();
            }

            // Eigentlicher LOG
            this.WriteLine(text);
            return true;
        }

        /// <summary>
        /// Starts the background thread.
        /// </summary>
        private void StartBackgroundThread()
        {
            // Marked as a background thread, so it does not keep the process alive on exit and
            // queued messages can be lost then.
            this.thread = new Thread(new ThreadStart(this.Run));
            this.thread.Name = "BufferedFileLog";
            this.thread.IsBackground = true;
            this.thread.Start();
        }

        
        /// <summary>
        /// Die Methode, die im Background-Thread ausgeführt wird und die Message-Queue
        /// sequentiell verarbeitet.
        /// </summary>
        private void Run()
        {
            // Drains the queue, then sleeps 100 ms; after any exception it waits 1 s and retries,
            // so a failing write never ends the worker.
            while (this.active)
            {
                try
                {
                    // Spin for a while and try to write a message
                    while (this.Dequeue())
                    {
                    }

                    // Sleep, wait for new items
                    Thread.Sleep(100);
                }
                catch
                {
                    // Swallow exceptions, for example for closed FileStreams
                    Thread.Sleep(1000);
                }
            }
        }
        #endregion
        #region Log-Methods

        /// <summary>Enqueus a debug message.</summary>
        public override void Debug(string message)
        {
            // Check the level at first in the log-method to avoid a dequeue, if
            // no message has been enqueued.
            if (this.Level == LogLevel.Debug)
            {
                // Only Debug level passes; the level check comes before Enqueue so filtered
                // messages cost neither formatting nor locking.
                this.Enqueue("DEBUG", message);
            }
        }

        /// <summary>Enqueus a debug message.</summary>
        public override void Debug(string format, params object[] args)
        {
            if (this.Level == LogLevel.Debug)
            {
                this.Enqueue("DEBUG", string.Format(format, args));
            }
        }

        /// <summary>Enqueus an info message.</summary>
        public override void Info(string message)
        {
            // None is excluded first because it may compare lower than Info; the same pattern is
            // used for Warn, Error and Fatal.
            if (this.Level != LogLevel.None && this.Level <= LogLevel.Info)
            {
                this.Enqueue("INFO", message);
            }
        }

        /// <summary>Enqueus an info message.</summary>
        public override void Info(string format, params object[] args)
        {
            if (this.Level != LogLevel.None && this.Level <= LogLevel.Info)
            {
                this.Enqueue("INFO", string.Format(format, args));
            }
        }

        /// <summary>Enqueus a warning message.</summary>
        public override void Warn(string message)
        {
            if (this.Level != LogLevel.None && this.Level <= LogLevel.Warn)
            {
                this.Enqueue("WARN", message);
            }
        }

        /// <summary>Enqueus a warning message.</summary>
        public override void Warn(string format, params object[] args)
        {
            if (this.Level != LogLevel.None && this.Level <= LogLevel.Warn)
            {
                this.Enqueue("WARN", string.Format(format, args));
            }
        }

        /// <summary>Enqueus an error message.</summary>
        public override void Error(string message)
        {
            if (this.Level != LogLevel.None && this.Level <= LogLevel.Error)
            {
                this.Enqueue("ERROR", message);
            }
        }

        /// <summary>Enqueus an error message.</summary>
        public override void Error(string format, params object[] args)
        {
            if (this.Level != LogLevel.None && this.Level <= LogLevel.Error)
            {
                this.Enqueue("ERROR", string.Format(format, args));
            }
        }

        /// <summary>Enqueus a fatal message.</summary>
        public override void Fatal(string message)
        {
            if (this.Level != LogLevel.None && this.Level <= LogLevel.Fatal)
            {
                this.Enqueue("FATAL", message);
            }
        }

        /// <summary>Enqueus a fatal message.</summary>
        public override void Fatal(string format, params object[] args)
        {
            if (this.Level != LogLevel.None && this.Level <= LogLevel.Fatal)
            {
                this.Enqueue("FATAL", string.Format(format, args));
            }
        }
		#endregion
	}
}
