/*
 * Holds one error report built from either an exception, which also sets the level to Error, or a
 * message, together with tags, a fingerprint and free-form extra data. Both public constructors
 * chain to the private one, so Tags and Fingerprint start as empty collections, and their setters
 * replace null with a new empty one.
 */
using System;
using System.Collections.Generic;

namespace Zenleren.BraraRio.Installer.Library.Sentry
{
    public class SentryEvent
    {
        private readonly Exception exception;
        private IList<string> fingerprint;
        private SentryMessage message;
        private IDictionary<string, string> tags;

        public SentryEvent(Exception exception)
            : this()
        {
            this.exception = exception;
            Level = ErrorLevel.Error;
        }

        /// <summary>
        /// Level is not set here, so it keeps the default value of ErrorLevel.
        /// </summary>
        public SentryEvent(SentryMessage message)
            : this()
        {
            Message = message;
        }

        private SentryEvent()
        {
            Tags = new Dictionary<string, string>();
            Fingerprint = new List<string>();
        }

        public Exception Exception
        {
            get { return exception; }
        }

        public object Extra { get; set; }

        public IList<string> Fingerprint
        {
            get { return fingerprint; }
            // Only code in this assembly can replace the list, though any caller can add items to
            // it.
            internal set { fingerprint = value ?? new List<string>(); }
        }

        public ErrorLevel Level { get; set; }

        public SentryMessage Message
        {
            get
            {
                // If the message isn't set, return the Exception message
                return message ?? (SentryMessage)(Exception != null ? Exception.Message : null);
            }
            set { message = value; }
        }

        public IDictionary<string, string> Tags
        {
            get { return tags; }
            set { tags = value ?? new Dictionary<string, string>(); }
        }
    }
}
