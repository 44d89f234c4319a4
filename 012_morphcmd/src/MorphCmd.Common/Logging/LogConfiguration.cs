using System;
using System.IO;
using Serilog;

namespace Morph.CSContracts.Logging
{
    /// <summary>
    /// Sets up the process-wide application log (Serilog's static Log.Logger) from one Options value.
    /// Written in morph-cmd (012) with the members its start calls, internal to it: the contracts part (004),
    /// whose namespace this is, holds no class of this name yet; its own one replaces this.
    /// </summary>
    internal static class LogConfiguration
    {
        public static void Setup(Options options)
        {
            ArgumentNullException.ThrowIfNull(options);

            var configuration = new LoggerConfiguration().MinimumLevel.Debug();
            configuration = options.Apply(configuration);
            if (options.MirrorToConsole)
            {
                configuration = configuration.WriteTo.Console();
            }

            Log.Logger = configuration.CreateLogger();
        }

        /// <summary>
        /// Where and how the application log is written.
        /// </summary>
        public abstract class Options
        {
            internal bool MirrorToConsole { get; private set; }

            /// <summary>
            /// Also writes every log entry to the console.
            /// </summary>
            public Options WithMirrorToConsole()
            {
                MirrorToConsole = true;
                return this;
            }

            internal abstract LoggerConfiguration Apply(LoggerConfiguration configuration);

            /// <summary>
            /// One file per day in the folder, named after the application:
            /// "&lt;name&gt;-yyyyMMdd.log".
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

                internal override LoggerConfiguration Apply(LoggerConfiguration configuration)
                    => configuration.WriteTo.File(
                        Path.Combine(Folder, ApplicationName + "-.log"),
                        rollingInterval: RollingInterval.Day,
                        shared: true);
            }
        }
    }
}
