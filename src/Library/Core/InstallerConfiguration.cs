/*
 * Holds the settings one installer run shares: InstallerManager fills most of them at construction
 * and the release values in CheckConfiguration, and the commands read them.
 */
using Zenleren.BraraRio.Installer.Library.MixPanel;
using Zenleren.BraraRio.Installer.Library.Support;

namespace Zenleren.BraraRio.Installer.Library.Core
{
    public class InstallerConfiguration
    {
        public string AffID { get; set; }
        public string ProductCode { get; set; }
        /// <summary>
        /// A folder under the temp path, which DownloadCommand creates before downloading.
        /// </summary>
        public string WorkingDirectory { get; set; }
        public string UIlocale { get; set; }
        public Platform OSPlatform { get; set; }
        public WindowsVersion WindowsVersion { get; set; }
        public MixPanelHelper MixPanel { get; set; }
        public string ZenlerenInstallationPath { get; set; }
        public InstallModel InstallModel { get; set; }

        // Release values from the configuration service's catalog.
        public string RelName { get; set; }
        public string PackageClass { get; set; }
        public string AppId { get; set; }
    }
}
