namespace Zenleren.BraraRio.Installer.Library.Core
{
    /// <summary>
    /// The installer's workflow, as the program drives it.
    /// </summary>
    public interface IInstaller
    {
        void CheckConfiguration();
        void DownloadAndInstallDependencies(bool automaticInstallation = false);
        void StartInstallation();
        void Cancel();
        void Finish();
        string GetWorkingDirectory();
    }
}
