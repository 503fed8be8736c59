/*
 * Checks that SentryLogger posts an exception event to the local server's report store, with its
 * level, message, type and stack frame.
 */
using System.IO;
using Xunit;
using Zenleren.BraraRio.Installer.Library.Sentry;

namespace Zenleren.BraraRio.Installer.Library.Tests
{
    [Collection("StandIns")]
    public class SentryTests
    {
        [Fact]
        public void AnExceptionEventIsPostedWithItsStackTrace()
        {
            StandIns.UseServer();
            SentryEvent sentryEvent;
            try
            {
                // The exception is thrown and caught so that it carries a stack trace naming this
                // test method.
                throw new MTKInstallationError("product inf missing");
            }
            catch (MTKInstallationError ex)
            {
                sentryEvent = new SentryEvent(ex);
            }
            // Taken before Capture, because the name of the next report depends on how many
            // reports already exist.
            string reportPath = StandIns.NextReportPath();

            new SentryLogger().Capture(sentryEvent);

            string report = File.ReadAllText(reportPath);
            Assert.Contains("\"level\":\"error\"", report);
            Assert.Contains("\"message\":\"product inf missing\"", report);
            Assert.Contains("\"type\":\"Zenleren.BraraRio.Installer.Library.Sentry.MTKInstallationError\"", report);
            Assert.Contains("\"function\":\"AnExceptionEventIsPostedWithItsStackTrace\"", report);
        }
    }
}
