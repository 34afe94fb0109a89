// Written for the callers in 014 (no file held it): where an unexpected exception that was caught
// and survived is reported; here it goes to the log.
using System;
using NLog;

namespace Foundation.Common.Diagnostics
{
    public static class ExceptionPolicy
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public static void ReportException(Exception exception)
        {
            Logger.Error(exception, "Reported exception");
        }
    }
}
