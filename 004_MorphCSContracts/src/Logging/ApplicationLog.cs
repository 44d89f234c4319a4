using System;

namespace Morph.CSContracts.Logging
{
    /// <summary>
    /// The process-wide application log.
    /// </summary>
    public static class ApplicationLog
    {
        private static int installed;

        /// <summary>
        /// Logs an exception that nothing caught as fatal to the application log, and flushes it,
        /// before the process ends. Installed once per process.
        /// </summary>
        public static void InstallUnhandledExceptionHandler()
        {
            if (System.Threading.Interlocked.Exchange(ref installed, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                Loggers.App.Fatal(e.ExceptionObject as Exception, "Unhandled exception (terminating: {isTerminating})", e.IsTerminating);
                Loggers.CloseAndFlush();
            };
        }
    }
}
