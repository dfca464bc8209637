/*
 * Tests the exception handler and the crash manager from a test kernel. A sync and an async
 * failure both reach Catch, and the async chain also runs Finally. RecordingLoggerFactory.Errors
 * is a static list shared by all tests, so only entries holding this test's fresh GUID are
 * counted. The crash test scripts the next dialog to send a report and close the program, then
 * checks the fake context.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;

namespace Enterprise.Tests.Framework
{
    public class ExceptionTests
    {
        [Fact]
        public void ExceptionHandler_SyncAndAsyncFailuresAreLoggedAndCaught()
        {
            var kernel = TestKernel.Create();
            var handler = kernel.Get<IExceptionHandler>();
            // The handler is a singleton: two resolutions return the same instance.
            Assert.Same(handler, kernel.Get<IExceptionHandler>());
            var id = Guid.NewGuid().ToString();

            Exception caught = null;
            handler.TrySync(() => { throw new Exception(id + "sync"); }).Catch(e => caught = e);
            Assert.Equal(id + "sync", caught.Message);
            // A DoNotDeliverException still reaches Catch, but the log check below expects no
            // entry for it.
            handler.TrySync(() => { throw new DoNotDeliverException(id + "quiet"); }).Catch(e => caught = e);
            Assert.Equal(id + "quiet", caught.Message);

            // The count of 2 is reached only after both Catch and Finally of the async chain have
            // run, and the wait is capped at 5 seconds.
            var both = new CountdownEvent(2);
            Exception asyncCaught = null;
            var chain = handler.TryAsync(() => { throw new Exception(id + "async"); });
            chain.Catch(e => { asyncCaught = e; both.Signal(); });
            chain.Finally(() => both.Signal());
            Assert.True(both.Wait(5000));
            Assert.Equal(id + "async", asyncCaught.Message);

            lock (RecordingLoggerFactory.Errors)
            {
                var logged = RecordingLoggerFactory.Errors.Where(e => e.Contains(id)).ToList();
                // Two entries are expected, from the sync and async failures, and none from the
                // quiet exception.
                Assert.Equal(2, logged.Count);
                Assert.DoesNotContain(logged, e => e.Contains("quiet"));
            }
        }

        [Fact]
        public void CrashManager_ReportsToClipboardAndCloses()
        {
            var kernel = TestKernel.Create();
            var context = (FakeApplicationContext)kernel.Get<IApplicationContext>();
            var crash = kernel.Get<CrashManager>();
            crash.Context = context;

            // The callback runs when the crash dialog opens and clicks send first, then close, so
            // the report exists before shutdown.
            TestKernel.OnNextDialog(f =>
            {
                var buttons = TestKernel.All(f).OfType<Button>().ToList();
                buttons.Single(b => b.Text == "Send error report").PerformClick();
                buttons.Single(b => b.Text == "Close the program").PerformClick();
            });
            crash.OnThreadException(this, new ThreadExceptionEventArgs(new InvalidOperationException("boom")));

            Assert.True(context.ShutdownCalled);
            Assert.Contains("=== Information ===", context.Clipboard);
            Assert.Contains("Start:\t\tLocal", context.Clipboard);
            Assert.Contains("boom", context.Clipboard);
            // Sending the report starts a mailto: link through the context instead of a real mail
            // program.
            Assert.StartsWith("mailto:", context.Started);
        }
    }
}
