using System.IO;
using System.Linq;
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
                throw new MTKInstallationError("product inf missing");
            }
            catch (MTKInstallationError ex)
            {
                sentryEvent = new SentryEvent(ex);
            }
            int reports = Directory.Exists(StandIns.Reports) ? Directory.GetFiles(StandIns.Reports).Length : 0;

            new SentryLogger().Capture(sentryEvent);

            string report = File.ReadAllText(Path.Combine(StandIns.Reports, reports + ".json"));
            Assert.Contains("\"level\":\"error\"", report);
            Assert.Contains("\"message\":\"product inf missing\"", report);
            Assert.Contains("\"type\":\"Zenleren.BraraRio.Installer.Library.Sentry.MTKInstallationError\"", report);
            Assert.Contains("\"function\":\"AnExceptionEventIsPostedWithItsStackTrace\"", report);
        }
    }
}
