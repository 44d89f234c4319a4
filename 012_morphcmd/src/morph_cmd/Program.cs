/*
 * Entry point of a command-line tool. It prints a preamble, creates folders and sets up logging,
 * then parses the command line. It builds configuration from a config file plus the options,
 * validates it, and hands the options to the project runner. Exit codes: 400 for invalid options,
 * 501 for a missing config file or failed validation, and 500 for exceptions; otherwise the
 * runner's own result. Main's finally flushes the loggers on return, while BuildConfiguration's
 * catch flushes them itself before Environment.Exit.
 */
using MorphCmd.Common.CommandLine;
using MorphCmd.Common.Configuration;
using MorphCmd.Common.RunOptions;
using MorphCmd.Common.Services;
using Morph.CSContracts.Logging;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace morph_cmd
{
    class Program
    {
        public static async Task<int> Main(string[] args)
        {
            UsageService.ShowPreamble();
            PathService.EnsureFoldersCreated();

            // Logs roll daily in the application log folder under the "morph-cmd" name and are
            // also mirrored to the console.
            LogConfiguration.Setup(
                new LogConfiguration.Options.DailyRolling(PathService.ApplicationLogFolder, "morph-cmd")
                    .WithMirrorToConsole());
            ApplicationLog.InstallUnhandledExceptionHandler();

            // The parser reads the whole raw Environment.CommandLine string, so the args array is
            // not consulted here.
            var parser = new CommandLineParser(Environment.CommandLine);
            CommonRunOptions runOptions = parser.Parse();

            // Invalid options end the process with 400 before any configuration file is read.
            if (runOptions is InvalidOptions invalid)
            {
                UsageService.Show(invalid);
                Environment.Exit(400);
            }

            try
            {
                var configuration = BuildConfiguration(runOptions);

                return await Run(runOptions, configuration);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // Returns 500 from inside the catch so the finally block still flushes the logs.
                return 500;
            }
            finally
            {
                Loggers.CloseAndFlush();
            }
        }

        /// <summary>
        /// Builds the container, and returns 501 if validation reports errors. Otherwise it
        /// dispatches on the concrete options type: only RunProjectOptions is handled, and its
        /// runner's int becomes the exit code. Any other type throws, which Main turns into 500.
        /// </summary>
        static async Task<int> Run(CommonRunOptions options, ProgramConfiguration configuration)
        {
            var services = new ServiceCollectionBuilder(configuration).BuildServices();
            if (!ValidateConfiguration(services.GetRequiredService<IConfigurationValidator>(), configuration))
            {
                return 501;
            }

            switch (options)
            {
                case RunProjectOptions runOptions:
                    return await services.GetRequiredService<IMorphProjectRunnerService>().Run(runOptions);
                default:
                    throw new ArgumentOutOfRangeException(nameof(options));
            }
        }

        private static bool ValidateConfiguration(IConfigurationValidator validator, ProgramConfiguration configuration)
        {
            // ToArray enumerates the validator's results once, so Any and the notice see the same
            // set of errors.
            var validationErrors = validator.CollectValidationErrors(configuration).ToArray();
            if (!validationErrors.Any())
            {
                return true;
            }

            UsageService.ShowConfigurationNotice(validationErrors);
            return false;
        }

        static ProgramConfiguration BuildConfiguration(CommonRunOptions runOptions)
        {
            // Stays null only if the catch runs, and that catch exits the process, so the return
            // below is reached only with a built configuration.
            ProgramConfiguration configuration = null;
            try
            {
                PathService.EnsureFoldersCreated();
                if (!File.Exists(PathService.ConfigPath))
                {
                    // Null is passed instead of a list of errors, so this notice covers the
                    // missing-file case.
                    UsageService.ShowConfigurationNotice(null);
                    Environment.Exit(501);
                }

                // File settings are loaded first, then the command-line options are added onto the
                // same configuration object.
                configuration = new ProgramConfiguration()
                    .AddFromFileIfExists(PathService.ConfigPath)
                    .AddFromCommandLine(runOptions);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // Environment.Exit skips Main's finally block, so loggers are flushed here first.
                Loggers.CloseAndFlush();
                Environment.Exit(500);
            }

            return configuration;
        }
    }
}
