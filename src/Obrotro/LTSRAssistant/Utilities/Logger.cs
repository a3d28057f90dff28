/*
 * Each Trace method formats one line with the time, level and source, then Write sends it under
 * sLock to Trace and/or the file, as the current configuration says. Start and Stop swap the
 * configuration and file under the same lock, so a line never sees a half-changed pair. After
 * Stop, the new LoggingConfiguration's flags are false, so nothing more is written.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Obrotro.LTSRAssistant.Utilities
{
    /// <summary>
    /// Writes timestamped lines to the log file and to System.Diagnostics.Trace, which stands in
    /// for the platform's CDF tracing. Nothing is written until the service starts the log.
    /// </summary>
    public static class Logger
    {
        private static readonly object sLock = new object();
        private static LoggingConfiguration sConfiguration = new LoggingConfiguration();
        private static string sLogFile;

        /// <summary>
        /// Called by the service's Initialize; lines go to logFile while configuration.LogToFile.
        /// </summary>
        internal static void Start(LoggingConfiguration configuration, string logFile)
        {
            lock (sLock)
            {
                sConfiguration = configuration;
                sLogFile = logFile;
            }
        }

        internal static void Stop()
        {
            lock (sLock)
            {
                sConfiguration = new LoggingConfiguration();
                sLogFile = null;
            }
        }

        public static void TraceException(string source, Exception exception, bool includeStackTrace, bool includeInnerExceptions = false)
        {
            // Without includeInnerExceptions the step sets current to null, so only the outer
            // exception is written. With it, each InnerException gets its own line, outermost
            // first; a wrapper around a WebException gives two lines.
            for (var current = exception; current != null; current = includeInnerExceptions ? current.InnerException : null)
            {
                Write("EXCEPTION", source, current.GetType().FullName + ": " + current.Message
                    + (includeStackTrace ? Environment.NewLine + current.StackTrace : string.Empty));
            }
        }

        /// <summary>
        /// The source is the declaring type's full name, a dot and the method name.
        /// </summary>
        public static void TraceErr(MethodBase method, string format, params object[] args) =>
            Write("ERROR", method.DeclaringType?.FullName + "." + method.Name, string.Format(format, args));

        public static void TraceWarning(string source, string format, params object[] args) =>
            Write("WARNING", source, string.Format(format, args));

        internal static void TraceInfo(string source, string format, params object[] args) =>
            Write("INFO", source, string.Format(format, args));

        private static void Write(string level, string source, string text)
        {
            // The time is taken outside the lock, so under contention the lines in the file can be
            // slightly out of time order.
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}", DateTime.Now, level, source, text);
            lock (sLock)
            {
                if (sConfiguration.LogToCDF)
                {
                    Trace.WriteLine(line);
                }
                if (sConfiguration.LogToFile && sLogFile != null)
                {
                    // The file is opened and closed for each line, and an exception from
                    // AppendAllText reaches the caller.
                    File.AppendAllText(sLogFile, line + Environment.NewLine);
                }
            }
        }
    }
}
