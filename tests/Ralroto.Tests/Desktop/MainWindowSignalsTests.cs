/*
 * Checks the single-instance handshake. The first MainWindowSignals owns the named events, and a
 * second one reports the running instance and signals its request through those events.
 */
using System.Threading;
using ralroto.Forms.Main;
using Xunit;

namespace Ralroto.Tests.Desktop
{
    public sealed class MainWindowSignalsTests
    {
        [Fact]
        public void ASecondStartHandsItsRequestToTheRunningInstance()
        {
            using (MainWindowSignals running = MainWindowSignals.Create())
            using (EventWaitHandle screenshot = EventWaitHandle.OpenExisting(MainWindowSignals.ScreenshotShareSignalName))
            using (EventWaitHandle activeAssembly = EventWaitHandle.OpenExisting(MainWindowSignals.ActiveAssemblySignalName))
            {
                // The first instance finds no other instance running.
                Assert.False(running.IsAnotherInstanceRunning);
                using (MainWindowSignals second = MainWindowSignals.Create())
                {
                    Assert.True(second.IsAnotherInstanceRunning);
                    second.SetActivationRequest(new[] { "--share-screenshot" });
                }

                // WaitOne(0) polls without blocking. Only the screenshot event was set for
                // --share-screenshot.
                Assert.True(screenshot.WaitOne(0));
                Assert.False(activeAssembly.WaitOne(0));
            }
        }
    }
}
