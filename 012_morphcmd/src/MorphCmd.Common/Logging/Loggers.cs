using Serilog;

namespace Morph.CSContracts.Logging
{
    /// <summary>
    /// The application's loggers, one per scope (LogScope), over the logger LogConfiguration set up.
    /// Written in morph-cmd (012) with the members morph-cmd calls, internal to it: the contracts part (004),
    /// whose namespace this is, holds no class of this name yet; its own one replaces this.
    /// </summary>
    internal static class Loggers
    {
        public static ILogger App => Log.Logger.ForContext(LogProperty.Ctx, LogScope.App);

        public static ILogger Engine => Log.Logger.ForContext(LogProperty.Ctx, LogScope.Engine);

        /// <summary>
        /// A logger of its own for one project run, writing to the given file; the caller disposes it.
        /// </summary>
        public static ILogger CreateForProject(string logFilePath)
            => new LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo.File(logFilePath, shared: true)
                .CreateLogger();

        public static void CloseAndFlush() => Log.CloseAndFlush();
    }
}
