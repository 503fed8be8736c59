namespace Zenleren.BraraRio.Installer.Library.Core
{
    /// <summary>
    /// The installer's API, as InstallerAPI implements it. Nothing calls through this type, so it
    /// names no members.
    /// </summary>
    public interface IInstaller
    {
    }
}
