/*
 * Appends timestamped trace lines to the file named in the configuration. The three public methods
 * differ only in the level they hand to Write. A line is written only when a file is set and its
 * level is at or below Trace.Level; a Warning is dropped when the level is Error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace SAP.Connector
{
    /// <summary>
    /// Writes trace lines to Config.Instance.Trace.File when Trace.Level allows them.
    /// </summary>
    public sealed class NCoTrace
    {
        private NCoTrace() { }

        public static void WriteError(string format, params object[] args)
        {
            Write(TraceLevel.Error, format, args);
        }

        public static void WriteWarning(string format, params object[] args)
        {
            Write(TraceLevel.Warning, format, args);
        }

        public static void WriteInfo(string format, params object[] args)
        {
            Write(TraceLevel.Info, format, args);
        }

        private static void Write(TraceLevel level, string format, object[] args)
        {
            // Instance is null while the configuration is being read.
            Config config = Config.Instance;
            if (config == null || config.Trace.File == null || config.Trace.File.Length == 0
                || level > config.Trace.Level)
                return;

            // With no arguments the format is written as it is, so braces in a plain message are
            // never parsed as placeholders.
            string text = (args == null || args.Length == 0) ? format : string.Format(format, args);
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] [{2}] {3}",
                DateTime.Now, level, Thread.CurrentThread.ManagedThreadId, text);
            // Calls from different threads take turns appending, so their lines do not interleave
            // in the file.
            lock (typeof(NCoTrace))
            {
                File.AppendAllText(config.Trace.File, line + Environment.NewLine);
            }
        }
    }
}
