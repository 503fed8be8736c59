/*
 * Owns one installer run's configuration, cab lists and current step. The constructor builds the
 * configuration from properties, settings and the registry; CheckConfiguration fetches the catalog
 * that fills the shared, core and partner lists; DownloadDependencies and StartInstallation each
 * start a command through Run. The command's events come back on its task through
 * OnCommandStepChanged and OnCommandError, which update CurrentStep, post analytics, relay to
 * InstallerAPI and can chain the installation after the download.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Zenleren.BraraRio.Installer.Library.Commands;
using Zenleren.BraraRio.Installer.Library.MixPanel;
using Zenleren.BraraRio.Installer.Library.Properties;
using Zenleren.BraraRio.Installer.Library.Support;
using Zenleren.BraraRio.Installer.Library.Support.XMLCabHelpers;

namespace Zenleren.BraraRio.Installer.Library.Core
{
    /// <summary>
    /// Runs the workflow's commands and relays their events to InstallerAPI.
    /// </summary>
    internal class InstallerManager
    {
        private readonly InstallerAPI installerApi;
        private readonly Logger logger = Logger.GetInstance();
        /// <summary>
        /// Empty until CheckConfiguration replaces them, so a download before it covers no cabs.
        /// </summary>
        private IList<CabComponent> sharedCabs = new List<CabComponent>();
        private IList<CabComponent> coreCabs = new List<CabComponent>();
        private IList<CabComponent> partnerCabs = new List<CabComponent>();
        /// <summary>
        /// The last command started; CancelOperation goes to it.
        /// </summary>
        private AbstractCommand currentCommand;
        /// <summary>
        /// Set by DownloadDependencies and read when the download completes, to chain
        /// StartInstallation.
        /// </summary>
        private bool automaticInstallation;

        public InstallerManager(InstallerAPI installerApi, NameValueCollection installerProperties, InstallerConfigurationMode configMode, string configFile)
        {
            this.installerApi = installerApi;
            if (configMode == InstallerConfigurationMode.CONFIGURATION_FILE)
            {
                // In file mode the passed collection is ignored and replaced by what
                // ConfigFileParamsReader reads from configFile.
                installerProperties = ConfigFileParamsReader.Read(configFile);
            }
            // A missing affiliate_id falls back to the registry value.
            Configuration = new InstallerConfiguration
            {
                AffID = installerProperties["affiliate_id"] ?? RegistryHelper.GetInstance().GetAffIDFromRegistry(),
                ProductCode = Settings.Default.ProductCode,
                WorkingDirectory = Path.Combine(Path.GetTempPath(), Settings.Default.WorkingDirectory),
                UIlocale = CultureInfo.CurrentUICulture.Name,
                OSPlatform = Environment.Is64BitOperatingSystem ? Platform.x64 : Platform.x86,
                WindowsVersion = GetWindowsVersion(),
                ZenlerenInstallationPath = RegistryHelper.GetInstance().GetZenleRenInstallationPath(),
                InstallModel = InstallModel.MMI,
                MixPanel = new MixPanelHelper(installerProperties)
            };
            Configuration.MixPanel.PostStartedExecutable();
        }

        public InstallerConfiguration Configuration { get; private set; }

        public WorkFlowStep CurrentStep { get; private set; }

        /// <summary>
        /// Downloads the catalog for the configured product and keeps its cab lists and release
        /// values. Any failure raises the configuration error.
        /// </summary>
        public void CheckConfiguration()
        {
            // Values are escaped but the enum names are not: an affiliate id "a b" goes out as
            // affid=a%20b, with platform=x64&version=Windows10 as plain text.
            string url = string.Format("{0}?affid={1}&product={2}&platform={3}&version={4}&locale={5}", Settings.Default.ConfigurationServiceUrl,
                Uri.EscapeDataString(Configuration.AffID), Uri.EscapeDataString(Configuration.ProductCode), Configuration.OSPlatform, Configuration.WindowsVersion, Uri.EscapeDataString(Configuration.UIlocale));
            try
            {
                logger.Info("InstallerManager::CheckConfiguration - " + url);
                XMLCabHelper catalog;
                using (WebClient client = new WebClient())
                {
                    catalog = new XMLCabHelper(client.DownloadString(url));
                }
                sharedCabs = catalog.GetCabs("shared");
                coreCabs = catalog.GetCabs("core");
                partnerCabs = catalog.GetCabs("partner");
                Configuration.RelName = catalog.GetReleaseValue("relname");
                Configuration.PackageClass = catalog.GetReleaseValue("package_class");
                Configuration.AppId = catalog.GetReleaseValue("app_id");
            }
            catch (Exception ex)
            {
                logger.Error("InstallerManager::CheckConfiguration - " + ex.Message);
                Configuration.MixPanel.PostInstallationInterrupted("error_configuration");
                // Before any command has run, CurrentStep is still Start, the enum's default.
                installerApi.OnError(new ErrorResponse(InstallerError.ErrorOnConfiguration, CurrentStep));
            }
        }

        public void DownloadDependencies(bool automaticInstallation)
        {
            // Downloads all three lists in shared, core, partner order.
            DownloadDependencies(GetListOfCabsToDownload(), automaticInstallation);
        }

        public void DownloadDependencies(IList<CabComponent> cabList, bool automaticInstallation)
        {
            this.automaticInstallation = automaticInstallation;
            Configuration.MixPanel.PostStartedDownload();
            // partnerCabs goes along so DownloadCommand leaves those cabs unextracted.
            Run(new DownloadCommand(Configuration, cabList, partnerCabs), WorkFlowStep.Download);
        }

        public void StartInstallation()
        {
            // Without a list, InstallCommand gets the partner cabs, the ones the download left
            // unextracted.
            StartInstallation(partnerCabs);
        }

        public void StartInstallation(IList<CabComponent> cabList)
        {
            Configuration.MixPanel.PostStartedInstallation();
            Configuration.MixPanel.WritePreInstallInRegistry();
            Run(new InstallCommand(Configuration, cabList), WorkFlowStep.Install);
        }

        public void CancelOperation()
        {
            if (currentCommand != null)
            {
                currentCommand.Cancel();
            }
            // Posted before the step switches, so the analytics name the step that was
            // interrupted.
            Configuration.MixPanel.PostCancelledInstallation(CurrentStep.ToString());
            CurrentStep = WorkFlowStep.Cancelled;
        }

        public IList<CabComponent> GetListOfCabsToDownload()
        {
            // A new list on each call; this order fixes the cab numbers in progress events.
            return sharedCabs.Concat(coreCabs).Concat(partnerCabs).ToList();
        }

        public IList<CabComponent> GetSharedCabsList()
        {
            // Returns the live list, not a copy.
            return sharedCabs;
        }

        public IList<CabComponent> GetCoreCabsList()
        {
            return coreCabs;
        }

        public IList<CabComponent> GetPartnerCabsList()
        {
            return partnerCabs;
        }

        private void Run(AbstractCommand command, WorkFlowStep step)
        {
            // Step and command are set and the handlers attached before Execute, so no early event
            // is missed or met with a stale step.
            CurrentStep = step;
            currentCommand = command;
            command.StepChanged += OnCommandStepChanged;
            command.Error += OnCommandError;
            command.Execute();
        }

        private void OnCommandStepChanged(object sender, WorkFlowStepEventArgs e)
        {
            // Progress is relayed without touching CurrentStep, so a Cancelled step stays
            // Cancelled during the remaining progress events.
            if (e.Data is long[])
            {
                installerApi.OnProgressChanged((long[])e.Data);
                return;
            }
            CurrentStep = e.Step;
            installerApi.OnStepChanged(e.Step);
            if (e.Step == WorkFlowStep.DownloadCompleted)
            {
                Configuration.MixPanel.PostCompletedDownload();
                installerApi.OnDownloadCompleted();
                if (automaticInstallation)
                {
                    // Runs on the download's task, so the install command starts from that thread.
                    StartInstallation();
                }
            }
            else if (e.Step == WorkFlowStep.PostInstall)
            {
                // PostInstall, not InstallationCompleted, is the step that reports completion
                // here.
                Configuration.MixPanel.WriteParamsInRegistry();
                installerApi.OnInstallationCompleted();
            }
        }

        private void OnCommandError(object sender, InstallerErrorEventArgs e)
        {
            logger.Error("InstallerManager::Error " + e.Error + " at step " + CurrentStep);
            if (e.Error == InstallerError.ErrorOnDownload)
            {
                // Only download errors post the interrupted event here; other errors are just
                // relayed.
                Configuration.MixPanel.PostInstallationInterrupted("error_download");
            }
            installerApi.OnError(new ErrorResponse(e.Error, CurrentStep));
        }

        private static WindowsVersion GetWindowsVersion()
        {
            // 6.1 maps to Windows7, 6.2 and 6.3 to Windows8, and anything else, null included, to
            // Windows10.
            switch (RegistryHelper.GetInstance().GetCurrentWindowsVersion())
            {
                case "6.1":
                    return WindowsVersion.Windows7;
                case "6.2":
                case "6.3":
                    return WindowsVersion.Windows8;
                default:
                    return WindowsVersion.Windows10;
            }
        }
    }
}
