/*
 * Builds an event packet as a dictionary of plain values, serializes it to JSON with
 * JavaScriptSerializer and posts it synchronously to the configured error-report URL.
 * LogInfoToSentry wraps a message and its properties as an info-level event and sends it through
 * Capture.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Script.Serialization;
using Zenleren.BraraRio.Installer.Library.Properties;

namespace Zenleren.BraraRio.Installer.Library.Sentry
{
    /// <summary>
    /// Posts events as JSON to the error-report URL.
    /// </summary>
    public class SentryLogger
    {
        public void LogInfoToSentry(Dictionary<string, object> props, string message, string data, string culprit)
        {
            // The explicit conversion turns a null message into a null SentryMessage, which
            // Capture sends as a null message field.
            SentryEvent sentryEvent = new SentryEvent((SentryMessage)message);
            sentryEvent.Level = ErrorLevel.Info;
            sentryEvent.Extra = new Dictionary<string, object> { { "properties", props }, { "data", data } };
            Capture(sentryEvent, culprit);
        }

        public void Capture(SentryEvent sentryEvent, string culprit = null)
        {
            // event_id is 32 hex digits without hyphens; timestamp is UTC in sortable form with no
            // zone suffix; level is the enum name lowercased, such as info.
            Dictionary<string, object> packet = new Dictionary<string, object>
            {
                { "event_id", Guid.NewGuid().ToString("N") },
                { "timestamp", DateTime.UtcNow.ToString("s") },
                { "level", sentryEvent.Level.ToString().ToLowerInvariant() },
                { "message", sentryEvent.Message == null ? null : sentryEvent.Message.ToString() },
                { "culprit", culprit },
                { "tags", sentryEvent.Tags },
                { "fingerprint", sentryEvent.Fingerprint },
                { "extra", sentryEvent.Extra }
            };
            if (sentryEvent.Exception != null)
            {
                packet["exception"] = new Dictionary<string, object>
                {
                    { "type", sentryEvent.Exception.GetType().FullName },
                    { "value", sentryEvent.Exception.Message },
                    { "stacktrace", new SentryStacktrace(sentryEvent.Exception) }
                };
            }
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // UploadString sends a POST and blocks; network errors propagate to the caller.
                client.UploadString(Settings.Default.ErrorReportUrl, new JavaScriptSerializer().Serialize(packet));
            }
        }
    }
}
