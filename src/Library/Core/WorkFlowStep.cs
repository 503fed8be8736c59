namespace Zenleren.BraraRio.Installer.Library.Core
{
    public enum WorkFlowStep
    {
        Start,
        Download,
        DownloadRetry,
        DownloadCompleted,
        Install,
        CollectivesInstallation,
        DependenciesInstallation,
        ProductInstallation,
        CreateSnapshot,
        PostInstall,
        InstallationCompleted,
        Cancelled
    }

    /// <summary>
    /// The page receives these as ints.
    /// </summary>
    public enum InstallerError
    {
        ErrorOnConfiguration = 1,
        ErrorOnDownload = 2,
        ErrorOnInstallation = 3
    }

    public enum InstallerConfigurationMode
    {
        /// <summary>Params come from the given collection and the settings.</summary>
        EMBEDDED_CONFIGURATION,
        /// <summary>Params come from the INI file given as configFile.</summary>
        CONFIGURATION_FILE
    }

    public class ErrorResponse
    {
        public ErrorResponse(InstallerError error, WorkFlowStep step)
        {
            Error = error;
            Step = step;
        }

        public InstallerError Error { get; private set; }

        public WorkFlowStep Step { get; private set; }
    }
}
