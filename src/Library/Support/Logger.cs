/*
 * Appends one line per call to a log file in the temp folder: callers get the single shared Logger
 * from GetInstance, and Info, Debug and Error all go through WriteToLog, which writes local time
 * to the millisecond, the level name in brackets and the message.
 */
using System;
using System.IO;
using Zenleren.BraraRio.Installer.Library.Properties;

namespace Zenleren.BraraRio.Installer.Library.Support
{
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Error
    }

    /// <summary>
    /// Appends timestamped lines to the installer log file in the temp folder.
    /// </summary>
    public class Logger
    {
        private static readonly Logger Instance = new Logger();

        private readonly object _lock = new object();

        /// <summary>
        /// Set once, when the shared instance is built, from the LogFileName setting.
        /// </summary>
        private readonly string _logFilePath = Path.Combine(Path.GetTempPath(), Settings.Default.LogFileName);

        public static Logger GetInstance()
        {
            return Instance;
        }

        public void Info(string message)
        {
            WriteToLog(LogLevel.Info, message);
        }

        public void Debug(string message)
        {
            WriteToLog(LogLevel.Debug, message);
        }

        public void Error(string message)
        {
            WriteToLog(LogLevel.Error, message);
        }

        public void WriteToLog(LogLevel level, string message)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + message + Environment.NewLine;
            // Lets only one thread of this process append at a time; each append opens and closes
            // the file, so no handle is held between calls.
            lock (_lock)
            {
                File.AppendAllText(_logFilePath, line);
            }
        }
    }
}
