/*
 * Renders a page to a bitmap by running a WebBrowser control on a dedicated STA background thread
 * and polling until the document is complete. Render starts that thread and waits for it. The
 * bitmap or exception comes back through captured locals, and a worker exception is thrown again
 * on the caller's thread. A 30-second limit applies twice: once inside the worker while the page
 * loads, and once to the caller's Join.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Reporting
{
    /// <summary>
    /// Renders a web page to a bitmap with an off-screen browser control on its own STA thread.
    /// Mono's browser control has no engine and never loads a page, so there the converter throws
    /// NotSupportedException at once.
    /// </summary>
    public class HtmlToBitmapConverter
    {
        private static readonly TimeSpan timeout = TimeSpan.FromSeconds(30);

        public Bitmap Render(Uri uri, Size size)
        {
            if (Type.GetType("Mono.Runtime") != null)
            {
                throw new NotSupportedException("No web browser engine is available under Mono to render " + uri);
            }

            Bitmap bitmap = null;
            Exception error = null;

            var thread = new Thread(() =>
            {
                try
                {
                    bitmap = RenderOnThread(uri, size);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            // WebBrowser wraps an ActiveX control, which has to be created on a single-threaded
            // apartment thread.
            thread.SetApartmentState(ApartmentState.STA);
            // Marked as background, so a worker still running after Join gives up does not keep
            // the process alive.
            thread.IsBackground = true;
            thread.Start();
            if (!thread.Join(timeout))
            {
                throw new TimeoutException("Rendering " + uri + " timed out");
            }
            if (error != null)
            {
                // This throws the same exception object the worker caught, so its stack trace is
                // reset to this point.
                throw error;
            }
            return bitmap;
        }

        private static Bitmap RenderOnThread(Uri uri, Size size)
        {
            using (var browser = new WebBrowser())
            {
                browser.ScrollBarsEnabled = false;
                browser.ScriptErrorsSuppressed = true;
                browser.Size = size;
                browser.Navigate(uri);

                var started = DateTime.UtcNow;
                while (browser.ReadyState != WebBrowserReadyState.Complete)
                {
                    if (DateTime.UtcNow - started > timeout)
                    {
                        throw new TimeoutException("Loading " + uri + " timed out");
                    }
                    // DoEvents pumps this thread's message queue. The browser only advances
                    // ReadyState while messages are processed, and the short sleep keeps the loop
                    // from spinning at full CPU.
                    Application.DoEvents();
                    Thread.Sleep(10);
                }

                // The bitmap matches the size the browser was given, so DrawToBitmap captures only
                // the viewport. Scroll bars are off, so content beyond that size is clipped.
                var bitmap = new Bitmap(size.Width, size.Height);
                browser.DrawToBitmap(bitmap, new Rectangle(Point.Empty, size));
                return bitmap;
            }
        }
    }
}
