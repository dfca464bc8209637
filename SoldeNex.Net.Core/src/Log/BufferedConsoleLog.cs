/*
 * Moves console logging off the calling thread: each log call checks the level, formats its text
 * at once and puts a color and a line into two queues, and a background thread started by each
 * constructor writes them out in order. Writer and callers share the queues under a lock on the
 * instance. Dispose stops the writer loop, waits for the thread to end and writes whatever is
 * still queued on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace SoldeNex.Net.Core.Log
{
    public class BufferedConsoleLog : ConsoleLog, IDisposable
    {
        /// <summary>
        /// Both queues are filled and emptied together under the same lock, so the nth color always
        /// belongs to the nth message and their counts stay equal.
        /// </summary>
        private readonly Queue<ConsoleColor> colorQueue = new Queue<ConsoleColor>(256);
        private readonly Queue<String> messageQueue = new Queue<String>(256);
        private Thread thread;
        private bool disposed;
        /// <summary>
        /// Read by the writer loop on each pass; clearing it lets the loop end after its current
        /// sleep.
        /// </summary>
        private bool active = true;

        public BufferedConsoleLog() : base()
        {
            this.StartBackgroundThread();
        }

        public BufferedConsoleLog(System.IO.TextWriter console) : base(console)
        {
            this.StartBackgroundThread(); 
        }

        /// <summary>
        /// With disposing false the worker is neither joined nor drained, so queued lines may never
        /// be written.
        /// </summary>
        ~BufferedConsoleLog()
        {
            this.Dispose(false);
        }

        protected bool Disposed
        {
            get { return this.disposed; }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the first call clears the flag that ends the writer loop and writes what is
            // still queued; later calls change nothing.
            if (!this.disposed)
            {
                this.active = false;
                // Taking the thread into a local and clearing the field means only this call can
                // join it.
                var worker = this.thread;
                this.thread  = null;
                if (disposing && worker != null)
                {
                    // Joining first means the worker has finished writing before this thread
                    // drains the rest, so lines keep their order and never interleave from two
                    // threads.
                    worker.Join();
                    while (this.Dequeue()) ;
                }
            }
            this.disposed = true;
        }

        private void Enqueue(ConsoleColor color, String type, String message)
        {
            // Formatting here, before queuing, captures the caller's details at the moment of the
            // call rather than when the line is written.
            var txt = LogFormatter.Format(type, message, this.LogShortMethodName);
            lock (this)
            {
                this.colorQueue.Enqueue(color);
                this.messageQueue.Enqueue(txt);
            }
        }

        private Boolean Dequeue()
        {
            ConsoleColor color;
            String message;

            lock (this)
            {
                // Checking one queue is enough because the two counts always match.
                if (this.colorQueue.Count == 0) return false;
                color = this.colorQueue.Dequeue();
                message = this.messageQueue.Dequeue();
            }
            // Writing outside the lock lets callers keep queuing while the console is slow.
            this.WriteLine(color, message);
            return true;
        }

        private void StartBackgroundThread()
        {
            this.thread = new Thread(this.Run);
            this.thread.Name = "BufferedConsoleLog";
            // A background thread doesn't keep the process alive, so undisposed logs can lose
            // queued lines at exit.
            this.thread.IsBackground = true;
            this.thread.Start();
        }

        private void Run()
        {
            while (active)
            {
                // Any exception from writing pauses the loop for one second instead of ending the
                // thread.
                try
                {
                    while (Dequeue()) ;
                    Thread.Sleep(100);
                }
                catch
                {
                    Thread.Sleep(1000);
                }
            }
        }

        public override void Debug(String message)
        {
            // Debug lines are queued only when Level is exactly Debug.
            if (this.Level == LogLevel.Debug)
            {
                Enqueue(ColorDebug, "DEBUG", message);
            }
        }

        public override void Debug(String format, params Object[] args)
        {
            if (this.Level == LogLevel.Debug)
            {
                Enqueue(ColorDebug, "DEBUG", String.Format(format, args));
            }
        }

        public override void Info(String message)
        {
            // A message is queued only when Level lies between Debug and the message's own level
            // in the enum's order; for example, a Level of Warn skips Info but passes Warn, Error
            // and Fatal.
            if (this.Level >= LogLevel.Debug && this.Level <= LogLevel.Info)
            {
                Enqueue(ColorInfo, "INFO", message);
            }
        }

        public override void Info(String format, params Object[] args)
        {
            if (this.Level >= LogLevel.Debug && this.Level <= LogLevel.Info)
            {
                Enqueue(ColorInfo, "INFO", String.Format(format, args));
            }
        }

        public override void Warn(String message)
        {
            if (this.Level >= LogLevel.Debug && this.Level <= LogLevel.Warn)
            {
                Enqueue(ColorWarn, "WARN", message);
            }
        }

        public override void Warn(String format, params Object[] args)
        {
            if (this.Level >= LogLevel.Debug && this.Level <= LogLevel.Warn)
            {
                Enqueue(ColorWarn, "WARN", String.Format(format, args));
            }
        }

        public override void Error(String message)
        {
            if (this.Level >= LogLevel.Debug && this.Level <= LogLevel.Error)
            {
                Enqueue(ColorError, "ERROR", message);
            }
        }

        public override void Error(String format, params Object[] args)
        {
            if (this.Level >= LogLevel.Debug && this.Level <= LogLevel.Error)
            {
                Enqueue(ColorError, "ERROR", String.Format(format, args));
            }
        }

        public override void Fatal(String message)
        {
            if (this.Level >= LogLevel.Debug && this.Level <= LogLevel.Fatal)
            {
                Enqueue(ColorFatal, "FATAL", message);
            }
        }

        public override void Fatal(String format, params Object[] args)
        {
            if (this.Level >= LogLevel.Debug && this.Level <= LogLevel.Fatal)
            {
                Enqueue(ColorFatal, "FATAL", String.Format(format, args));
            }
        }
    }
}
