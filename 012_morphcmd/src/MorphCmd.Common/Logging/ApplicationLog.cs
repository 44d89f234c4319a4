using System;

namespace Morph.CSContracts.Logging
{
    /// <summary>
    /// Written in morph-cmd (012) with the members its start calls; the contracts part (004) holds
    /// no class of this name yet.
    /// </summary>
    public static class ApplicationLog
    {
        private static bool installed;

        /// <summary>
        /// Logs an exception that nothing caught as fatal to the application log, and flushes it,
        /// before the process ends.
        /// </summary>
        public static void InstallUnhandledExceptionHandler()
        {
            if (installed)
            {
                return;
            }
            installed = true;

            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                Loggers.App.Fatal(e.ExceptionObject as Exception, "Unhandled exception (terminating: {isTerminating})", e.IsTerminating);
                Loggers.CloseAndFlush();
            };
        }
    }
}
