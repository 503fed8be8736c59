/*
 * Wraps the installer Logger so it can be used wherever an ISecurityLogger is expected.
 */
using Zenleren.BraraRio.Installer.Library.Support;

namespace Zenleren.BraraRio.Installer.Support
{
    internal static class LoggerExtensions
    {
        public static ZenleRen.YAP.Security.ISecurityLogger ToSecurityLogger(this Logger logger)
        {
            return new SecurityLogger(logger);
        }
    }
}
