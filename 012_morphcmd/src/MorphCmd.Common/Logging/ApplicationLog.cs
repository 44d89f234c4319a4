using System;

namespace Morph.CSContracts.Logging
{
    /// <summary>
    /// Written in morph-cmd (012) with the members its start calls, internal to it: the contracts part (004),
    /// whose namespace this is, holds no class of this name yet; its own one replaces this.
    /// </summary>
    internal static class ApplicationLog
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
