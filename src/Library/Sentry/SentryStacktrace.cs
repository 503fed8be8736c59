/*
 * Turns an exception's stack into ExceptionFrame objects, with file and line details where symbols
 * allow, and prints them one per line like a .NET stack trace.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Zenleren.BraraRio.Installer.Library.Sentry
{
    public class SentryStacktrace
    {
        /// <summary>
        /// A null exception or a trace with no frames leaves frames null, and ToString then returns
        /// an empty string.
        /// </summary>
        public SentryStacktrace(Exception exception)
        {
            if (exception == null)
            {
                return;
            }

            // Passing true asks for file names and line numbers, which are filled in only when
            // symbols are available.
            var stackTrace = new StackTrace(exception, true);
            var frames = stackTrace.GetFrames();
            if (frames == null)
            {
                return;
            }

            var count = frames.Length;
            this.frames = new ExceptionFrame[count];

            for (var i = 0; i < count; i++)
            {
                // GetFrame(i) indexes the same trace that GetFrames returned, so frames keeps the
                // trace's order.
                var frame = stackTrace.GetFrame(i);
                this.frames[i] = new ExceptionFrame(frame);
            }
        }

        public ExceptionFrame[] frames { get; set; }

        public override string ToString()
        {
            if (frames == null || !frames.Any())
            {
                return string.Empty;
            }

            var stringBuilder = new StringBuilder();
            foreach (var frame in frames)
            {
                // Each frame becomes "   at " plus ExceptionFrame.ToString and a line break.
                stringBuilder.Append("   at ");
                stringBuilder.Append(frame);
                stringBuilder.AppendLine();
            }

            return stringBuilder.ToString();
        }
    }
}
