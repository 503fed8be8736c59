/*
 * Drives InstallerAPI end to end against the local server and a seeded machine. It covers download
 * and extraction, the full installation steps and the record the host programs write, an explicit
 * dependency list, reverting after a failed verification, an engine failure reported to the error
 * store, retried downloads, and cancel. Each test waits on RaisedEvents for the event that ends
 * its step before it asserts anything.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using Zenleren.BraraRio.Installer.Library.Core;
using Zenleren.BraraRio.Installer.Library.Support.XMLCabHelpers;

namespace Zenleren.BraraRio.Installer.Library.Tests
{
    [Collection("StandIns")]
    public class WorkflowTests
    {
        /// <summary>
        /// Shared setup: checks the catalog, then downloads and extracts with affiliate_id 555, and
        /// fails unless an ending event arrives within the default minute.
        /// </summary>
        private static InstallerAPI Download(out RaisedEvents raised)
        {
            StandIns.UseServer();
            InstallerAPI installerApi = StandIns.NewInstaller(new NameValueCollection { { "affiliate_id", "555" } });
            raised = new RaisedEvents(installerApi);
            installerApi.CheckConfiguration();
            installerApi.DownloadAndInstallDependencies();
            Assert.True(raised.Wait());
            return installerApi;
        }

        [Fact]
        public void DownloadFetchesTheCabsAndExtractsAllButThePartnerCabs()
        {
            RaisedEvents raised;
            InstallerAPI installerApi = Download(out raised);

            // The download ends with its own completion event, after progress has reached 100.
            Assert.Equal("download completed", raised.Seen.Last());
            Assert.Contains("progress 100", raised.Seen);
            string work = installerApi.GetWorkingDirectory();
            // Shared and core cabs are expanded with their folders kept, and the product inf
            // carries the _mmi suffix; the partner cab stays packed in the working folder.
            Assert.True(File.Exists(Path.Combine(work, "collectives", "updmgr", "install.ini")));
            Assert.True(File.Exists(Path.Combine(work, "apps", "BRR", "mtkli_mmi.inf")));
            Assert.True(File.Exists(Path.Combine(work, "vs2013redist.cab")));
            Assert.False(File.Exists(Path.Combine(work, "apps", "BRR", "vs2013redist.inf")));
        }

        [Fact]
        public void InstallationRunsEveryStepThroughTheEngineAndFinishPostsItsEvent()
        {
            // Seeding empties the record file, so only this test's installs appear in it.
            StandIns.SeedMachine();
            RaisedEvents raised;
            InstallerAPI installerApi = Download(out raised);

            installerApi.StartInstallation();
            Assert.True(raised.Wait());
            installerApi.Finish();

            // SkipWhile drops the download phase, leaving the installation steps in order,
            // followed by the completion event.
            Assert.Equal(new[] { "step CollectivesInstallation", "step DependenciesInstallation", "step ProductInstallation", "step CreateSnapshot", "step PostInstall", "installation completed" },
                raised.Seen.SkipWhile(seen => seen != "step CollectivesInstallation"));
            string[] record = File.ReadAllLines(StandIns.Record);
            // Install order: first the shared cab's inf, then the partner dependency, then the
            // product inf.
            Assert.Equal(new[] { "installed updmgr.inf", "installed vs2013redist.inf", "installed mtkli_mmi.inf" }, record.Where(line => line.StartsWith("installed")));
            Assert.True(File.Exists(Path.Combine(installerApi.GetWorkingDirectory(), "installsnapshot.cpy")));
            Assert.Equal("555", RegistryHelper.GetInstance().GetRegValue(@"SOFTWARE\ZenleRen\BraraRio\Params", "AffId"));
            // After Finish, the Enabled value under McInst Logs is absent.
            Assert.Null(RegistryHelper.GetInstance().GetRegValue(@"SOFTWARE\ZenleRen\McInst\Logs", "Enabled"));
            string log = File.ReadAllText(Path.Combine(Path.GetTempPath(), "BraraRioInstaller.log"));
            // app_version comes from the InstalledVersion value seeded in the registry.
            Assert.Contains("\"app_version\":\"3.1.0.0\"", log.Split('\n').Last(line => line.Contains("\"event\": \"Installer launched BraraRio application\"")));
        }

        [Fact]
        public void StartInstallationWithAListInstallsThatListAsTheDependencies()
        {
            StandIns.SeedMachine();
            RaisedEvents raised;
            InstallerAPI installerApi = Download(out raised);

            // The empty list takes the place of the downloaded partner cab, so no dependency is
            // installed.
            installerApi.StartInstallation(new List<CabComponent>());
            Assert.True(raised.Wait());

            Assert.Equal("installation completed", raised.Seen.Last());
            Assert.Equal(new[] { "installed updmgr.inf", "installed mtkli_mmi.inf" }, File.ReadAllLines(StandIns.Record).Where(line => line.StartsWith("installed")));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AFailedVerificationRevertsTheInstallation(bool verifierCannotStart)
        {
            // With false, no verifyinstall.exe is installed at all; with true, it is installed and
            // then replaced below.
            string machine = StandIns.SeedMachine(withVerifier: verifierCannotStart);
            if (verifierCannotStart)
            {
                // A verifier file without the right to run it.
                File.Delete(Path.Combine(machine, "BraraRio", "verifyinstall.exe"));
                File.WriteAllText(Path.Combine(machine, "BraraRio", "verifyinstall.exe"), "");
            }
            RaisedEvents raised;
            InstallerAPI installerApi = Download(out raised);

            installerApi.StartInstallation();
            Assert.True(raised.Wait());

            Assert.Equal("error " + InstallerError.ErrorOnInstallation, raised.Seen.Last());
            // Reverting uninstalls the dependency that was already installed, and the snapshot
            // step is never reached.
            Assert.Contains("uninstalled vs2013redist.inf", File.ReadAllLines(StandIns.Record));
            Assert.DoesNotContain("step CreateSnapshot", raised.Seen);
        }

        [Fact]
        public void AnEngineFailureRaisesTheInstallationErrorAndReportsToSentry()
        {
            StandIns.SeedMachine();
            RaisedEvents raised;
            InstallerAPI installerApi = Download(out raised);
            // Removing the product inf after the download makes the engine's product install fail.
            File.Delete(Path.Combine(installerApi.GetWorkingDirectory(), "apps", "BRR", "mtkli_mmi.inf"));
            // Taken before the failure, because reports are numbered by count.
            string reportPath = StandIns.NextReportPath();

            installerApi.StartInstallation();
            Assert.True(raised.Wait());

            Assert.Equal("error " + InstallerError.ErrorOnInstallation, raised.Seen.Last());
            Assert.Contains("failed mtkli_mmi.inf", File.ReadAllLines(StandIns.Record));
            string report = File.ReadAllText(reportPath);
            Assert.Contains("\"message\":\"McInst Installer Error\"", report);
            Assert.Contains("\"culprit\":\"McInst Installer Returned Failure\"", report);
        }

        [Fact]
        public void AFailingCabIsRetriedThenRaisesTheDownloadError()
        {
            StandIns.UseServer();
            InstallerAPI installerApi = StandIns.NewInstaller();
            RaisedEvents raised = new RaisedEvents(installerApi);

            // The URL is built on the same server by replacing catalog in the configured catalog
            // URL with cabs/BRR/core/missing.cab.
            installerApi.DownloadDependencies(new List<CabComponent> { new CabComponent { name = "missing", url = Properties.Settings.Default.ConfigurationServiceUrl.Replace("catalog", "cabs/BRR/core/missing.cab") } });
            Assert.True(raised.Wait());

            // Exactly three retry steps come before the download error, and nothing else is
            // raised.
            Assert.Equal(new[] { "step DownloadRetry", "step DownloadRetry", "step DownloadRetry", "error " + InstallerError.ErrorOnDownload }, raised.Seen);
        }

        [Fact]
        public void CancelStopsTheDownload()
        {
            // Uses a separate server started with --chunk-delay 1; the test relies on the download
            // still running when Cancel comes after the half-second sleep.
            StandIns.UseServer("--chunk-delay 1");
            InstallerAPI installerApi = StandIns.NewInstaller();
            RaisedEvents raised = new RaisedEvents(installerApi);
            installerApi.CheckConfiguration();
            installerApi.DownloadAndInstallDependencies();
            Thread.Sleep(500);

            installerApi.Cancel();

            // No ending event arrives within four seconds: after Cancel nothing at all is raised,
            // neither error, progress nor completion, and the step is left as Cancelled.
            Assert.False(raised.Wait(4000));
            Assert.Equal(WorkFlowStep.Cancelled, installerApi.GetCurrentStep());
            Assert.Empty(raised.Seen);
        }
    }
}
