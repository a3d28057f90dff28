/*
 * Adds one handler to the current AppDomain's UnhandledException event; the handler logs the
 * exception and its inner exceptions through Logger. sIsEnabled stops the handler from being added
 * twice, so a repeated call only updates sIncludeStackTrace.
 */
using System;

namespace Obrotro.LTSRAssistant.Utilities.GalretiaEH
{
    /// <summary>
    /// Logs the exceptions nothing else handles, through the AppDomain's unhandled-exception event.
    /// </summary>
    public static class GalretiaEH
    {
        private static bool sIncludeStackTrace;
        private static bool sIsEnabled;

        public static void InitializeAndEnableExceptionHandler(bool includeStackTrace)
        {
            sIncludeStackTrace = includeStackTrace;
            if (!sIsEnabled)
            {
                AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
                sIsEnabled = true;
            }
        }

        /// <summary>
        /// Does nothing when the handler was never enabled.
        /// </summary>
        public static void DisableExceptionHandler()
        {
            if (sIsEnabled)
            {
                AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;
                sIsEnabled = false;
            }
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object, so a thrown value that is not an Exception is
            // not logged.
            if (e.ExceptionObject is Exception exception)
            {
                Logger.TraceException(typeof(GalretiaEH).FullName, exception, sIncludeStackTrace, true);
            }
        }
    }
}
