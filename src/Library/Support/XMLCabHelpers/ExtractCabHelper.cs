/*
 * Turns a downloaded cab into files. The cab is expected at <working directory>/<name>.cab. Its
 * signature is checked first, and only after that is expand.exe run to unpack every file into the
 * working directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using Zenleren.BraraRio.Installer.Library.Security;

namespace Zenleren.BraraRio.Installer.Library.Support.XMLCabHelpers
{
    public static class ExtractCabHelper
    {
        private const string ExpandCommand = "expand.exe";

        public static string GetCabPath(CabComponent cab, string workingDirectory)
        {
            // For a cab named mtk and C:\work this gives C:\work\mtk.cab.
            return Path.Combine(workingDirectory, cab.name + ".cab");
        }

        /// <summary>
        /// Checks the downloaded cab's signature and expands it into the working directory,
        /// keeping the cab's folders. True when both succeed.
        /// </summary>
        public static bool ExtractCab(CabComponent cab, string workingDirectory)
        {
            Logger logger = Logger.GetInstance();
            string cabPath = GetCabPath(cab, workingDirectory);
            try
            {
                if (!new SignatureVerifier().VerifySingnature(cabPath))
                {
                    logger.Error("ExtractCabHelper::ExtractCab - Invalid cab: " + cabPath);
                    return false;
                }
                // -F:* selects every file in the cab, and the quotes keep paths that contain
                // spaces as single arguments.
                ProcessStartInfo pi = new ProcessStartInfo(ExpandCommand, "\"" + cabPath + "\" -F:* \"" + workingDirectory + "\"");
                pi.UseShellExecute = false;
                pi.CreateNoWindow = true;
                // Without the shell, expand.exe is found through the normal process search, which
                // includes PATH.
                using (Process process = Process.Start(pi))
                {
                    process.WaitForExit();
                    logger.Debug("ExtractCabHelper::ExtractCab - " + cabPath + " exit code: " + process.ExitCode);
                    return process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as expand.exe failing to start, is logged and reported as
                // false.
                logger.Error("ExtractCabHelper::ExtractCab - " + cabPath + ": " + ex.Message);
                return false;
            }
        }
    }
}
