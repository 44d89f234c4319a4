using Serilog;
using Serilog.Core;

namespace Morph.CSContracts.Logging
{
    /// <summary>
    /// The application's loggers, one per scope (LogScope), over the current process-wide logger
    /// (Serilog's Log.Logger). A scope that LogConfiguration.SetupLogScopes left out gets a logger that
    /// writes nothing.
    /// </summary>
    public static class Loggers
    {
        public static ILogger App => For(LogScope.App);

        public static ILogger Ui => For(LogScope.Ui);

        public static ILogger WebConsole => For(LogScope.WebConsoleService);

        public static ILogger Engine => For(LogScope.Engine);

        public static ILogger Drivers => For(LogScope.Drivers);

        public static ILogger Connectors => For(LogScope.Connectors);

        public static ILogger MutableState => For(LogScope.MutableState);

        public static ILogger Catalog => For(LogScope.Catalog);

        public static ILogger FileManager => For(LogScope.FileManager);

        public static ILogger Computations => For(LogScope.Computations);

        public static ILogger Network => For(LogScope.Network);

        public static ILogger Persistence => For(LogScope.Persistence);

        public static ILogger Wcf => For(LogScope.Wcf);

        public static ILogger Agent => For(LogScope.Agent);

        /// <summary>
        /// A logger of its own for one project run, writing to the given file; the caller disposes it.
        /// </summary>
        public static ILogger CreateForProject(string logFilePath)
            => new LoggerConfiguration()
                .MinimumLevel.ControlledBy(LogConfiguration.LogLevel)
                .WriteTo.File(logFilePath, shared: true)
                .CreateLogger();

        /// <summary>
        /// Writes out what the process-wide logger still holds and closes it.
        /// </summary>
        public static void CloseAndFlush() => Log.CloseAndFlush();

        private static ILogger For(string scope)
            => LogConfiguration.IsScopeEnabled(scope)
                ? Log.Logger.ForContext(LogProperty.Ctx, scope)
                : Logger.None;
    }
}
