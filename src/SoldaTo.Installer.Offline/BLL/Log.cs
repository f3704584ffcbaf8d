/*
 * Writes error text through Trace.TraceError and flushes at once, so each entry reaches the trace
 * listeners, such as the file listener added at startup, as soon as it is logged. The exception
 * overload logs the message, source and stack trace of the exception and of at most two levels of
 * inner exceptions; deeper ones are left out.
 */
using System;
using System.Diagnostics;

namespace SoldaTo.Installer.Offline.BLL
{
    public class Log
    {
        public static void LogException(string error)
        {
            Trace.TraceError(error);
            Trace.Flush();
        }

        public static void LogException(Exception ex)
        {
            LogException(string.Format("Error - Message: {0}, Source: {1}, StackTrace: {2}", ex.Message, ex.Source, ex.StackTrace));
            if (ex.InnerException != null)
            {
                LogException(string.Format("Error - Message: {0}, Source: {1}, StackTrace: {2}", ex.InnerException.Message, ex.InnerException.Source, ex.InnerException.StackTrace));
                if (ex.InnerException.InnerException != null)
                {
                    LogException(string.Format("Error - Message: {0}, Source: {1}, StackTrace: {2}", ex.InnerException.InnerException.Message, ex.InnerException.InnerException.Source, ex.InnerException.InnerException.StackTrace));
                }
            }
        }
    }
}
