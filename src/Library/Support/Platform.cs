namespace Zenleren.BraraRio.Installer.Library.Support
{
    public enum Platform
    {
        x86,
        x64
    }

    public enum WindowsVersion
    {
        Windows7,
        Windows8,
        Windows10
    }

    /// <summary>
    /// Install model; its lower-cased name suffixes the product inf name (x.inf -> x_mmi.inf).
    /// </summary>
    public enum InstallModel
    {
        MMI
    }
}
