using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace Morph.CSContracts.Logging
{
    /// <summary>
    /// The process-wide log settings: the level switch every logger is controlled by, the scopes that
    /// are written, and the set-up of the application log (Serilog's static Log.Logger) from one Options value.
    /// </summary>
    public static class LogConfiguration
    {
        private const LogEventLevel DefaultLevel = LogEventLevel.Debug;

        // Each entry carries its scope tag (LogScope, under LogProperty.Ctx), as the agent's and the server's logs write it.
        private const string OutputTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] [{ctx}] {Message:lj}{NewLine}{Exception}";

        private static readonly object sync = new object();
        private static HashSet<string>? enabledScopes;
        private static Timer? overrideResetTimer;
        private static string? currentLogFileName;

        /// <summary>
        /// The level switch shared by the loggers of the process.
        /// </summary>
        public static LoggingLevelSwitch LogLevel { get; } = new LoggingLevelSwitch(DefaultLevel);

        /// <summary>
        /// Sets the level to the override until the given time (or for good, without one), then back to
        /// the default. No override, or one whose time has passed, sets the default level.
        /// </summary>
        public static void SetupLogLevelSwitch(LogEventLevel? levelOverride, DateTime? overrideTill)
        {
            lock (sync)
            {
                overrideResetTimer?.Dispose();
                overrideResetTimer = null;

                if (levelOverride == null)
                {
                    LogLevel.MinimumLevel = DefaultLevel;
                    return;
                }

                if (overrideTill.HasValue)
                {
                    var remaining = overrideTill.Value.ToUniversalTime() - DateTime.UtcNow;
                    if (remaining <= TimeSpan.Zero)
                    {
                        LogLevel.MinimumLevel = DefaultLevel;
                        return;
                    }

                    overrideResetTimer = new Timer(_ => LogLevel.MinimumLevel = DefaultLevel, null, remaining, Timeout.InfiniteTimeSpan);
                }

                LogLevel.MinimumLevel = levelOverride.Value;
            }
        }

        /// <summary>
        /// Writes only the given scopes (LogScope tags); none given writes all.
        /// </summary>
        public static void SetupLogScopes(IEnumerable<string>? scopes)
        {
            var set = scopes?.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()).ToList();
            lock (sync)
            {
                enabledScopes = set == null || set.Count == 0
                    ? null
                    : new HashSet<string>(set, StringComparer.OrdinalIgnoreCase);
            }
        }

        internal static bool IsScopeEnabled(string scope)
        {
            var scopes = enabledScopes;
            return scopes == null || scopes.Contains(scope);
        }

        /// <summary>
        /// Sets up the application log.
        /// </summary>
        public static void Setup(Options options)
        {
            ArgumentNullException.ThrowIfNull(options);

            if (options.AllScopes)
            {
                SetupLogScopes(null);
            }

            var configuration = new LoggerConfiguration()
                .MinimumLevel.ControlledBy(LogLevel)
                .Enrich.FromLogContext();
            configuration = options.Apply(configuration);
            if (options.MirrorToConsole)
            {
                configuration = configuration.WriteTo.Console(outputTemplate: OutputTemplate);
            }

            currentLogFileName = options.CurrentFileName();
            Log.Logger = configuration.CreateLogger();
        }

        /// <summary>
        /// The file the application log is being written to now, or null when it writes to none.
        /// </summary>
        public static string? GetCurrentLogFileName() => currentLogFileName;

        /// <summary>
        /// Where and how the application log is written.
        /// </summary>
        public abstract class Options
        {
            internal bool MirrorToConsole { get; private set; }

            internal bool AllScopes { get; private set; }

            /// <summary>
            /// Also writes every log entry to the console.
            /// </summary>
            public Options WithMirrorToConsole()
            {
                MirrorToConsole = true;
                return this;
            }

            /// <summary>
            /// Writes the entries of every scope.
            /// </summary>
            public Options WithAllScopes()
            {
                AllScopes = true;
                return this;
            }

            internal abstract LoggerConfiguration Apply(LoggerConfiguration configuration);

            internal abstract string? CurrentFileName();

            /// <summary>
            /// One file per day in the folder, named after the application: "&lt;name&gt;yyyyMMdd.log"
            /// (the date before the extension, where the name has one).
            /// </summary>
            public sealed class DailyRolling : Options
            {
                public DailyRolling(string folder, string applicationName)
                {
                    Folder = folder;
                    ApplicationName = applicationName;
                }

                public string Folder { get; }

                public string ApplicationName { get; }

                private string BasePath
                    => Path.Combine(Folder, Path.HasExtension(ApplicationName) ? ApplicationName : ApplicationName + "-.log");

                internal override LoggerConfiguration Apply(LoggerConfiguration configuration)
                    => configuration.WriteTo.File(BasePath, outputTemplate: OutputTemplate, rollingInterval: RollingInterval.Day, shared: true);

                internal override string CurrentFileName()
                {
                    var basePath = BasePath;
                    return Path.Combine(
                        Path.GetDirectoryName(basePath) ?? string.Empty,
                        Path.GetFileNameWithoutExtension(basePath) + DateTime.Now.ToString("yyyyMMdd") + Path.GetExtension(basePath));
                }
            }
        }
    }
}
