using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Zenleren.BraraRio.Installer.Library.Core;
using Zenleren.BraraRio.Installer.Library.MixPanel;
using Zenleren.BraraRio.Installer.Library.Support;
using Zenleren.BraraRio.Installer.Library.Support.XMLCabHelpers;
using System.IO;

namespace Zenleren.BraraRio.Installer.Library
{
    /// <summary>
    /// API class.
    /// Users of the Installer Library should only interact with the Installer library using this class.
    /// </summary>
    public class InstallerAPI : IInstaller
    {
        /// <summary>
        /// Logger object.
        /// </summary>
        private Logger _logger;

        /// <summary>
        /// InstallerManager object..
        /// </summary>
        private InstallerManager _manager;

        /// <summary>
        /// Event for the StepChanged event.
        /// </summary>
        public event OnStepChangedHandler onStepChangedEvent;

        /// <summary>
        /// Event for the ProgressChanged event.
        /// </summary>
        public event OnProgressChangedHandler onProgressChangedEvent;

        /// <summary>
        /// Event for the Error event.
        /// </summary>
        public event OnErrorHandler onErrorEvent;

        /// <summary>
        /// Event for the DownloadCompleted event.
        /// </summary>
        public event OnDownloadCompletedHandler onDownloadCompletedEvent;

        /// <summary>
        /// Event for the InstallationCompleted event.
        /// </summary>
        public event OnInstallationCompletedHandler onInstallationCompletedEvent;

        /// <summary>
        /// Delegate for the StepChanged event.
        /// </summary>
        /// <param name="step"></param>
        public delegate void OnStepChangedHandler(WorkFlowStep step);

        /// <summary>
        /// Delegate for the ProgressChanged event.
        /// </summary>
        /// <param name="results"></param>
        public delegate void OnProgressChangedHandler(long[] results);

        /// <summary>
        /// Delegate for the Error event.
        /// </summary>
        /// <param name="errorResponse"></param>
        public delegate void OnErrorHandler(ErrorResponse errorResponse);

        /// <summary>
        /// Delegate for the DownloadCompleted event.
        /// </summary>
        public delegate void OnDownloadCompletedHandler();

        /// <summary>
        /// Delegate for the InstallCompleted event.
        /// </summary>
        public delegate void OnInstallationCompletedHandler();

        /// <summary>
        /// Constructor with name-value collection for the properties
        /// </summary>
        /// <param name="installerProperies">Name-value collection with properties.</param>
        /// <param name="configMode">Configuration options to build the CIForIS URL</param>
        public InstallerAPI(NameValueCollection installerProperies, InstallerConfigurationMode configMode, string configFile = null)
        {
            _logger = Logger.GetInstance();
            _logger.Info("---InstallerAPI Constructor---");
            _manager = new InstallerManager(this, installerProperies, configMode, configFile);
        }

        /// <summary>
        /// Constructor parametrized
        /// </summary>
        /// <param name="affId">Affiliation ID</param>
        /// <param name="productCode">Product code</param>
        /// <param name="configOptions">Configuration options to build the CIForIS URL</param>
        public InstallerAPI(string affId, string productCode, InstallerConfigurationMode configOptions, string configFile = null)
        {
            _logger = Logger.GetInstance();
            _logger.Info("---InstallerAPI Constructor---");
            _manager = new InstallerManager(this, new NameValueCollection(), configOptions, configFile);
            // Affiliation ID and product code are set after the manager is built from an empty
            // collection, so the manager's constructor does not see them.
            _manager.Configuration.AffID = affId;
            _manager.Configuration.ProductCode = productCode;
        }

        /// <summary>
        /// Triggers the configuration download and processing.
        /// </summary>
        public void CheckConfiguration()
        {
            _logger.Info("InstallerAPI::CheckConfiguration");
            _manager.CheckConfiguration();
        }

        /// <summary>
        /// Triggers the process of download the dependencies
        /// </summary>
        public void DownloadAndInstallDependencies(bool automaticInstallation = false)
        {
            _logger.Info("InstallerAPI::Download");
            _manager.DownloadDependencies(automaticInstallation);
        }

        /// <summary>
        /// Starts the download dependencies. Expects the list of cabs to download as parameter
        /// </summary>
        /// <param name="cabList">List of XMLCabHelper.Cabs to download</param>
        public void DownloadDependencies(IList<CabComponent> cabList, bool automaticInstallation = false)
        {
            _logger.Info("InstallerAPI::Download");
            // Unlike the parameterless overload, this passes the caller's cab list on to the
            // manager.
            _manager.DownloadDependencies(cabList, automaticInstallation);
        }

        /// <summary>
        /// Starts the instalation process. Expects the list of cabs to install as parameter
        /// </summary>
        /// <param name="cabList">List of XMLCabHelper.Cabs to install</param>
        public void StartInstallation(IList<CabComponent> cabList)
        {
            _logger.Info("InstallerAPI::Install");
            _manager.StartInstallation(cabList);
        }

        /// <summary>
        /// Starts the instalation process. It uses the content from _cabList for install process
        /// </summary>
        public void StartInstallation()
        {
            _logger.Info("InstallerAPI::Install");
            _manager.StartInstallation();
        }

        /// <summary>
        /// Cancels the operation
        /// </summary>
        public void Cancel()
        {
            _logger.Info("InstallerAPI::CancelOperation");
            _manager.CancelOperation();
        }

        /// <summary>
        /// Finalizes the process.
        /// </summary>
        public void Finish()
        {
            _logger.Info("InstallerAPI::Finish");
            // Finishing only posts the launch event to MixPanel; it does not start the app or
            // clean up.
            _manager.Configuration.MixPanel.PostBraraRiolaunched();
        }

        /// <summary>
        /// Gets the current step
        /// </summary>
        /// <returns></returns>
        public WorkFlowStep GetCurrentStep()
        {
            _logger.Info("InstallerAPI::GetCurrentStep");
            return _manager.CurrentStep;
        }

        /// <summary>
        /// Sets the working directory
        /// </summary>
        /// <param name="directoryPath">Directory path string</param>
        public void SetWorkingDirectory(string directoryPath)
        {
            _logger.Info("InstallerAPI::SetWorkingDirectory");
            // The directory is created when missing before it is stored, so later work can assume
            // it exists.
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            _manager.Configuration.WorkingDirectory = directoryPath;
        }

        /// <summary>
        /// Gets the curret working directory for the operation
        /// </summary>
        /// <returns></returns>
        public string GetWorkingDirectory()
        {
            _logger.Info("InstallerAPI::GetWorkingDirectory");
            return _manager.Configuration.WorkingDirectory;
        }

        /// <summary>
        /// Sets the lang id that the installer should use
        /// </summary>
        /// <param name="langId"></param>
        public void SetLangID(string langId)
        {
            _logger.Info("InstallerAPI::SetLangID");
            _manager.Configuration.UIlocale = langId;
        }

        /// <summary>
        /// Gets the LangID that the installer is using
        /// </summary>
        /// <returns></returns>
        public string GetLangID()
        {
            _logger.Info("InstallerAPI::GetLangID");
            return _manager.Configuration.UIlocale;
        }

        /// <summary>
        /// Sets the platform for the installation
        /// </summary>
        /// <param name="platform">BraraRio.Installer.Library.Support.Platform enum struct</param>
        public void SetPlatformType(Platform platform)
        {
            _logger.Info("InstallerAPI::SetPlatformType");
            _manager.Configuration.OSPlatform = platform;
        }

        /// <summary>
        /// Gets the platform that the installer is using
        /// </summary>
        /// <returns>BraraRio.Installer.Library.Support.Platform enum struct</returns>
        public Platform GetPlatformType()
        {
            _logger.Info("InstallerAPI::GetPlatformType");
            return _manager.Configuration.OSPlatform;
        }

        /// <summary>
        /// Sets the windows version for the installer
        /// </summary>
        /// <param name="version">BraraRio.Installer.Library.Support.WindowsVersion enum struct</param>
        public void SetPlatformVersion(WindowsVersion version)
        {
            _logger.Info("InstallerAPI::SetPlatformVersion");
            _manager.Configuration.WindowsVersion = version;
        }

        /// <summary>
        /// Gets the windows that the installer is using
        /// </summary>
        /// <returns>BraraRio.Installer.Library.Support.WindowsVersion enum struct</returns>
        public WindowsVersion GetPlatformVersion()
        {
            _logger.Info("InstallerAPI::GetPlatformVersion");
            return _manager.Configuration.WindowsVersion;
        }

        /// <summary>
        /// Gets the per platform configuration,
        /// containing MixPanel configuration options
        /// </summary>
        /// <returns></returns>
        public MixPanelHelper GetMixPanelConfiguration()
        {
            _logger.Info("InstallerAPI::GetMixPanelConfiguration");
            return _manager.Configuration.MixPanel;
        }

        /// <summary>
        /// Gets the list of Cabs that need to be downloaded.
        /// </summary>
        /// <returns>List with the URLs for the Cabs</returns>
        public IList<CabComponent> GetListOfCabsToDownload()
        {
            _logger.Info("InstallerAPI::GetListOfCabsToDownload");
            return _manager.GetListOfCabsToDownload();
        }

        /// <summary>
        /// Gets the shared CAB list.
        /// </summary>
        /// <returns>List with the URLs for the Shared Cabs</returns>
        public IList<CabComponent> GetSharedCabsList()
        {
            _logger.Info("InstallerAPI::GetSharedCabsList");
            return _manager.GetSharedCabsList();
        }

        /// <summary>
        /// Gets the Core cab list
        /// </summary>
        /// <returns>List with the URLs for the Core Cabs</returns>
        public IList<CabComponent> GetCoreCabsList()
        {
            _logger.Info("InstallerAPI::GetCoreCabsList");
            return _manager.GetCoreCabsList();
        }

        /// <summary>
        /// Gets the Partner cab list
        /// </summary>
        /// <returns>List with the URLs for the Partner Cabs</returns>
        public IList<CabComponent> GetPartnerCabsList()
        {
            _logger.Info("InstallerAPI::GetCoreCabsList");
            return _manager.GetPartnerCabsList();
        }

        /// <summary>
        /// Invokes the OnStepChanged event
        /// </summary>
        /// <param name="step"></param>
        internal void OnStepChanged(WorkFlowStep step)
        {
            // Each raise checks for subscribers first, since raising an event with no handlers
            // attached would throw a null reference.
            if (onStepChangedEvent != null)
                onStepChangedEvent(step);
        }

        /// <summary>
        /// Invokes the OnProgressChanged event
        /// </summary>
        /// <param name="results"></param>
        internal void OnProgressChanged(long[] results)
        {
            // The array is passed to handlers as is; its length and meaning are set by the manager
            // that raises it.
            if (onProgressChangedEvent != null)
                onProgressChangedEvent(results);
        }

        /// <summary>
        /// Invokes the Error event
        /// </summary>
        /// <param name="errorResponse">ErrorResponse with information about the current step and error found</param>
        internal void OnError(ErrorResponse errorResponse)
        {
            if (onErrorEvent != null)
                onErrorEvent(errorResponse);
        }

        /// <summary>
        /// Invokes the DownloadCompleted event
        /// </summary>
        internal void OnDownloadCompleted()
        {
            if (onDownloadCompletedEvent != null)
                onDownloadCompletedEvent();
        }

        /// <summary>
        /// Invokes the InstallationCompleted event
        /// </summary>
        internal void OnInstallationCompleted()
        {
            if (onInstallationCompletedEvent != null)
                onInstallationCompletedEvent();
        }
    }
}
