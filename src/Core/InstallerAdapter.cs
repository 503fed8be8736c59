using System;
using System.Windows;
using System.Windows.Controls;
using Zenleren.BraraRio.Installer.Library;
using Zenleren.BraraRio.Installer.Library.Core;
using Zenleren.BraraRio.Installer.Library.Support;
using System.Collections.Specialized;
using Zenleren.BraraRio.Installer.Views;
using System.IO;

namespace Zenleren.BraraRio.Installer.Core
{
    /// <summary>
    /// Adapter class between the installer and the UI
    /// </summary>
    public static class InstallerAdapter
    {
        private static InstallerAPI installerApi;
        private static Logger logger;
        private static WebBrowserHelper webBrowserHelper;

        public static WorkFlowStep CurrentUIStep;

        /// <summary>
        /// Static constructor
        /// </summary>
        static InstallerAdapter()
        {
            // The adapter builds its own InstallerAPI with an empty property collection and
            // embedded configuration, so no external config file or affiliation values reach it
            // from this path.
            installerApi = new InstallerAPI(new NameValueCollection(), InstallerConfigurationMode.EMBEDDED_CONFIGURATION);
            logger = Logger.GetInstance();
            webBrowserHelper = WebBrowserHelper.GetInstance();
            CurrentUIStep = WorkFlowStep.Start;

            // Handlers are attached once in the static constructor; the adapter never detaches
            // them, so they stay wired for the life of the process.
            installerApi.onStepChangedEvent += OnStepChanged;
            installerApi.onProgressChangedEvent += OnProgressChanged;
            installerApi.onErrorEvent += OnError;
            installerApi.onDownloadCompletedEvent += OnDownloadCompleted;
            installerApi.onInstallationCompletedEvent += OnInstallationCompleted;
        }

        /// <summary>
        /// Checks the configuration
        /// </summary>
        public static void CheckConfiguration()
        {
            logger.Info("InstallerAdapter::GetInstallerUrl");
            installerApi.CheckConfiguration();
        }

        /// <summary>
        /// Calls installerAPI to download dependencies
        /// </summary>
        public static void DownloadAndInstallDependencies(bool automaticInstallation = false)
        {
            logger.Info("InstallerAdapter::DownloadDependencies");
            installerApi.DownloadAndInstallDependencies(automaticInstallation);
            // CurrentUIStep is set after the call returns, so a completion event raised
            // synchronously inside the call would be overwritten by Download.
            CurrentUIStep = WorkFlowStep.Download;
        }

        /// <summary>
        /// Calls installerAPI to start the installation
        /// Stop Service if needed
        /// </summary>
        public static void StartInstallation()
        {
            logger.Info("InstallerAdapter::Install");
            // Services are stopped before installation starts so their files are not in use when
            // the install replaces them.
            StopServices();
            installerApi.StartInstallation();
            // Like the download step, Install is recorded only after StartInstallation returns and
            // can overwrite a completion step set during the call.
            CurrentUIStep = WorkFlowStep.Install;
        }

        /// <summary>
        /// Stop services.
        /// </summary>
        private static void StopServices()
        {
            logger.Info("InstallerAdapter::StopServices - Start");
            InstallerUtils.StopWindowsService("BraraRio");
            InstallerUtils.StopWindowsService("IntelBCAsvc");
            logger.Debug("InstallerAdapter::StopServices - Finish");
        }

        /// <summary>
        /// Cancels a download request
        /// </summary>
        public static void Cancel()
        {
            logger.Info("InstallerAdapter::CancelOperation");
            installerApi.Cancel();
            // Cancelled is recorded regardless of whether the API had anything running to cancel.
            CurrentUIStep = WorkFlowStep.Cancelled;
        }

        /// <summary>
        /// Finalizes installation
        /// </summary>
        public static void Finish()
        {
            logger.Info("InstallerAdapter::Finish");
            // Finish is only reported to the API when the dashboard actually started; a failed
            // launch skips it.
            if (InstallerUtils.RunDashboard())
            {
                installerApi.Finish();
            }
        }

        /// <summary>
        /// Reboots the system.
        /// </summary>
        public static void Reboot()
        {
            logger.Info("InstallerAdapter::Reboot");
            InstallerUtils.Reboot();

        }

        /// <summary>
        /// Returns the working directory
        /// </summary>
        /// <returns></returns>
        public static string GetWorkingDirectory()
        {
            logger.Info("InstallerAPI::GetWorkingDirectory");
            return installerApi.GetWorkingDirectory();
        }

        /// <summary>
        /// Handler for the StepChanged event.
        /// </summary>
        /// <param name="step"></param>
        private static void OnStepChanged(WorkFlowStep step)
        {
            logger.Info("InstallerAdapter::OnStepChanged - Step: " + step.ToString());
            // Only DownloadRetry produces a page update; every other step is logged and otherwise
            // ignored.
            switch (step)
            {
                case WorkFlowStep.DownloadRetry:
                    webBrowserHelper.DownloadRetry();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handler for the ProgressChanged event.
        /// </summary>
        /// <param name="results"></param>
        private static void OnProgressChanged(long[] results)
        {
            // The progress array must have at least one element, since only the first value is
            // logged and an empty array throws here.
            logger.Info("InstallerAdapter::OnProgressChanged - Progress: " + results[0]);
            webBrowserHelper.ShowDownloadProgress(results);
        }

        /// <summary>
        /// Handler for the OnError event.
        /// </summary>
        /// <param name="errorResponse"></param>
        private static void OnError(ErrorResponse errorResponse)
        {
            logger.Info("InstallerAdapter::OnError - Error: " + errorResponse.Error.ToString() + ", Step:" + errorResponse.Step.ToString());
            // The page receives the error as its integer enum value, so the page's handling
            // depends on those numeric values staying stable.
            webBrowserHelper.ProcessError((int)errorResponse.Error);
        }

        /// <summary>
        /// Handler for the DownloadCompleted event.
        /// </summary>
        private static void OnDownloadCompleted()
        {
            logger.Info("InstallerAdapter::OnDownloadCompleted");
            CurrentUIStep = WorkFlowStep.DownloadCompleted;
            webBrowserHelper.DownloadCompleted();
        }

        /// <summary>
        /// Handler for the InstallCompleted event.
        /// </summary>
        private static void OnInstallationCompleted()
        {
            logger.Info("InstallerAdapter::OnInstallationCompleted");
            // The step is marked completed and the page notified before the app is launched, so
            // the page update does not wait on the process start.
            CurrentUIStep = WorkFlowStep.InstallationCompleted;
            logger.Info("InstallerAdapter::CompleteInstallation");
            webBrowserHelper.InstallationCompleted();
            // The app path is built from the registry installation path plus
            // Application\brarario.exe; launching is skipped when that file is absent.
            string keeperPath = Path.Combine(RegistryHelper.GetInstance().GetPBInstallationPath(), "Application\\brarario.exe");
            if (File.Exists(keeperPath))
            {
                // The app is started as the user rather than with the installer's own rights,
                // passing the settings option.
                Win32Utility.StartProcessAsUser(keeperPath, "--msie-settings-configure");
            }

        }
    }
}
