/*
 * Wraps a message string for Sentry events and names the levels that Capture sends in lower case.
 */
namespace Zenleren.BraraRio.Installer.Library.Sentry
{
    public class SentryMessage
    {
        private readonly string message;

        public SentryMessage(string message)
        {
            this.message = message;
        }

        /// <summary>
        /// A null string gives a null message.
        /// </summary>
        public static explicit operator SentryMessage(string message)
        {
            return message == null ? null : new SentryMessage(message);
        }

        public override string ToString()
        {
            // Null when the constructor was given null.
            return message;
        }
    }

    public enum ErrorLevel
    {
        Fatal,
        Error,
        Warning,
        Info,
        Debug
    }
}
