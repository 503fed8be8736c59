using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using Microsoft.Win32;
using Zenleren.BraraRio.Installer.Library.Properties;

namespace Zenleren.BraraRio.Installer.Library.Support
{
    /// <summary>
    /// State of the engine's logging key before EnableMcInstLogs, so it can be put back.
    /// </summary>
    public enum McInstLogsRegistryStatus
    {
        DEFAULT,
        KEY_CREATED
    }

    public static class InstallerUtils
    {
        private const string McInstSettingsKey = "SOFTWARE\\ZenleRen\\McInst";
        private const string McInstLogsKeyName = "Logs";

        private static readonly Logger logger = Logger.GetInstance();

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern uint GetShortPathName(string lpszLongPath, StringBuilder lpszShortPath, uint cchBuffer);

        /// <summary>
        /// Returns the Windows short (8.3) form of the path, or the path itself when none can be had.
        /// </summary>
        public static string GetShortPath(string path)
        {
            try
            {
                StringBuilder shortPath = new StringBuilder(260);
                if (GetShortPathName(path, shortPath, (uint)shortPath.Capacity) > 0)
                {
                    return shortPath.ToString();
                }
            }
            catch (Exception ex)
            {
                logger.Debug("InstallerUtils::GetShortPath - " + ex.Message);
            }
            return path;
        }

        /// <summary>
        /// Negative when the packaged version is newer than the installed one. Throws on text that
        /// is no version.
        /// </summary>
        public static int CompareAssemblyVersions(string installedVersion, string packagedVersion)
        {
            return new Version(installedVersion).CompareTo(new Version(packagedVersion));
        }

        /// <summary>
        /// Returns the file's lines joined, or an empty string when the file is absent.
        /// </summary>
        public static string ReadLinesFromFile(string path)
        {
            return File.Exists(path) ? string.Join(Environment.NewLine, File.ReadAllLines(path)) : string.Empty;
        }

        /// <summary>
        /// Turns the engine's logging on, creating its key when absent.
        /// </summary>
        public static void EnableMcInstLogs(ref McInstLogsRegistryStatus status)
        {
            RegistryHelper registry = RegistryHelper.GetInstance();
            string logsKey = McInstSettingsKey + "\\" + McInstLogsKeyName;
            if (registry.GetRegValue(logsKey, "Enabled") == null && registry.CreateRegKey(logsKey))
            {
                status = McInstLogsRegistryStatus.KEY_CREATED;
                registry.SetRegValue(logsKey, "Enabled", 1, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Puts back the state that EnableMcInstLogs found.
        /// </summary>
        public static void RemoveMcInstLogsRegKey(McInstLogsRegistryStatus status)
        {
            if (status == McInstLogsRegistryStatus.KEY_CREATED)
            {
                RegistryHelper.GetInstance().DeleteRegValue(McInstSettingsKey, McInstLogsKeyName);
            }
        }

        public static void StopWindowsService(string serviceName)
        {
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                {
                    if (service.Status != ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Info("InstallerUtils::StopWindowsService - " + serviceName + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Starts the installed app; true when it started.
        /// </summary>
        public static bool RunDashboard()
        {
            string dashboardPath = Path.Combine(RegistryHelper.GetInstance().GetInstallationPath(), Settings.Default.DashboardExe);
            try
            {
                return File.Exists(dashboardPath) && Process.Start(dashboardPath) != null;
            }
            catch (Exception ex)
            {
                logger.Error("InstallerUtils::RunDashboard - " + dashboardPath + ": " + ex.Message);
                return false;
            }
        }

        public static void Reboot()
        {
            Process.Start(new ProcessStartInfo("shutdown.exe", "/r /t 0") { CreateNoWindow = true, UseShellExecute = false });
        }
    }
}
