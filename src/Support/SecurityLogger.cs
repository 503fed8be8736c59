/*
 * Adapts the installer Logger to the ISecurityLogger interface: each method passes its message
 * unchanged to Logger.WriteToLog, with the LogLevel that matches the method's name.
 */
using Zenleren.BraraRio.Installer.Library.Support;
using ZenleRen.YAP.Security;

namespace Zenleren.BraraRio.Installer.Support
{
    internal class SecurityLogger : ISecurityLogger
    {
        private readonly Logger _logger;

        /// <summary>
        /// Stores the logger without a null check, so a null logger makes each later logging call
        /// throw.
        /// </summary>
        public SecurityLogger(Logger logger)
        {
            _logger = logger;
        }

        public void Trace(string message)
        {
            _logger.WriteToLog(LogLevel.Trace, message);
        }

        public void Debug(string message)
        {
            _logger.WriteToLog(LogLevel.Debug, message);
        }

        public void Info(string message)
        {
            _logger.WriteToLog(LogLevel.Info, message);
        }

        public void Error(string message)
        {
            _logger.WriteToLog(LogLevel.Error, message);
        }
    }
}
