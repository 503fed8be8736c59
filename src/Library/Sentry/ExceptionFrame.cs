/*
 * Captures one StackFrame as a record of declaring type, method name, method signature, file and
 * position, and renders it like a .NET stack trace line. SentryStacktrace builds one for each
 * frame of an exception.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace Zenleren.BraraRio.Installer.Library.Sentry
{
    public class ExceptionFrame
    {
        public ExceptionFrame(StackFrame frame)
        {
            if (frame == null)
            {
                return;
            }

            var lineno = frame.GetFileLineNumber();
            // Without symbols the file line is 0, so the IL offset is used instead: IL offset 0x1A
            // gives lineno 26. An unknown offset is -1, and ToString then omits the line part.
            if (lineno == 0)
            {
                lineno = frame.GetILOffset();
            }

            var method = frame.GetMethod();
            if (method != null)
            {
                // context_line holds the signature text from MethodBase.ToString, e.g. "Void
                // Run(System.String)"; module is null for a method with no declaring type.
                module = method.DeclaringType != null ? method.DeclaringType.FullName : null;
                function = method.Name;
                context_line = method.ToString();
            }
            else
            {
                module = "(unknown)";
                function = "(unknown)";
                context_line = "(unknown)";
            }

            filename = frame.GetFileName();
            this.lineno = lineno;
            colno = frame.GetFileColumnNumber();
        }

        /// <summary>
        /// abs_path, in_app, pre_context, post_context and vars are not set by this class and keep
        /// their defaults unless a caller assigns them.
        /// </summary>
        public string abs_path { get; set; } //nullable
        public int colno { get; set; }

        public string filename { get; set; } //nullable

        public string function { get; set; } //nullable

        public bool in_app { get; set; }

        public int lineno { get; set; }

        public string module { get; set; } //nullable

        public List<string> post_context { get; set; } //nullable

        public List<string> pre_context { get; set; } //nullable

        public string context_line { get; set; }

        public Dictionary<string, string> vars { get; set; } //nullable

        #region Serialization

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            if (module != null)
            {
                stringBuilder.Append(module);
                stringBuilder.Append('.');
            }

            if (function != null)
            {
                stringBuilder.Append(function);
                stringBuilder.Append("()");
            }

            if (filename != null)
            {
                stringBuilder.Append(" in ");
                stringBuilder.Append(filename);
            }

            if (lineno > -1)
            {
                stringBuilder.Append(":line ");
                stringBuilder.Append(lineno);
            }

            return stringBuilder.ToString();
        }

        #endregion
    }
}
