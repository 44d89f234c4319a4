using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.MutableStates;
using Morph.Engine;
using Morph.Engine.Licensing;
using Morph.Engine.Licensing.Types;
using Morph.Engine.RunSession;
using Morph.FSContracts.LicensingTypes;
using MorphCmd.Common.Configuration;
using MorphCmd.Common.RunOptions;
using MorphCmd.Common.Services;
using Serilog;

namespace MorphCmd.Common.Services
{
    /// <summary>
    /// Runs one project file through the engine, in the order the desktop's headless run takes:
    /// project log, licence, connectors, the project, the run session with its progress, the errors.
    /// Exit code 0 when the project ran, 1 when the licence refused the run or the project failed.
    /// </summary>
    public sealed class MorphProjectRunnerService : IMorphProjectRunnerService
    {
        /// <summary>
        /// At most this many warnings are printed; the next one prints a notice, later ones none.
        /// </summary>
        private const int MaxWarnings = 99;

        private static readonly TimeSpan LicenseRefreshInterval = TimeSpan.FromDays(1);

        private readonly ProgramConfiguration _configuration;

        public MorphProjectRunnerService(ProgramConfiguration configuration)
        {
            _configuration = configuration;
        }

        public async Task<int> Run(RunProjectOptions options)
        {
            // With no log folder configured, the log goes beside the project file, named after it:
            // "sales.morph" gives "sales.morph.log".
            var logFolder = _configuration.LogFolder ?? Path.GetDirectoryName(options.ProjectFile);
            var logFilePath = Path.Combine(logFolder, Path.GetFileName(options.ProjectFile) + ".log");
            ILogger logger = Loggers.CreateForProject(logFilePath);
            try
            {
                Morph.DataDrivers.DataDriversBootstrap.Initialize();

                if (!await CheckLicenseAsync(logger))
                {
                    return 1;
                }

                // morph-cmd keeps no connector repository of its own: the project runs with the
                // connectors it holds, the default data types map and local mutable state.
                var connectors = new DataConnectorCollection();
                if (!Morph.CSContracts.Database.DataTypesMapStorage.IsDataTypesMapStored)
                {
                    Morph.CSContracts.Database.DataTypesMapStorage.StoreDataTypesMap(new Morph.CSContracts.Database.DataTypesMap());
                }

                Console.WriteLine("Reading project " + options.ProjectFile);
                var project = new Morph.CSContracts.Project();
                var oldDefinitions = project.ReadFile(options.ProjectFile, true);
                if (!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(oldDefinitions))
                {
                    const string header = "Source projects uses old data source definitions, do not use in runtime:";
                    Console.WriteLine(header);
                    logger.Information("{message}", header);
                    foreach (var definition in oldDefinitions)
                    {
                        Console.WriteLine(definition);
                        logger.Information("{message}", definition);
                    }
                }

                // A null result means success.
                var errors = await RunProjectAsync(project, connectors, options, logger);
                if (errors != null && !errors.IsSuccess)
                {
                    var builder = new StringBuilder();
                    builder.AppendFormat("Failed to run project {0}.", options.ProjectFile);
                    builder.Append(Environment.NewLine);
                    foreach (Error error in errors)
                    {
                        builder.Append(error.ToString());
                        builder.Append(Environment.NewLine);
                    }

                    var errorText = builder.ToString();
                    Console.Error.WriteLine(errorText);
                    logger.Error(errorText);
                    return 1;
                }

                Console.WriteLine("Finished running the project.");
                logger.Information("Finished running the project {project}.", options.ProjectFile);
                return 0;
            }
            finally
            {
                (logger as IDisposable)?.Dispose();
            }
        }

        /// <summary>
        /// The licence key file of the configuration, or none; the run goes on only under a licence
        /// that is neither free nor in error.
        /// </summary>
        private async Task<bool> CheckLicenseAsync(ILogger logger)
        {
            var environmentInfo = Morph.CSContracts.Util.LicensingUtil.GetDesktopEnvironmentInfo(
                AssemblyVersionInformation.AssemblyVersion, environmentInfo: string.Empty);
            // Named in full: the service class itself stands in the global namespace.
            Morph.Engine.Licensing.LicensingService.Initialize(LicenseRefreshInterval, environmentInfo);

            var licenseConfiguration = string.IsNullOrEmpty(_configuration.LicenseKeyFilePath)
                ? LicenseConfiguration.NoLicense
                : LicenseConfiguration.NewKeyFilePath(_configuration.LicenseKeyFilePath);
            var (environment, result) = await Morph.Engine.Licensing.LicensingService.GetInstance().ChangeConfigurationAsync(licenseConfiguration, CancellationToken.None);

            switch (result)
            {
                case LicenseResultForClients.License license when !license.Item.LicenseDetails.IsFree:
                    return true;
                case LicenseResultForClients.Error error:
                    Report(logger, Describe(Morph.Engine.Licensing.LicensingHelpers.GetLicenseError(error.Item, environment)));
                    return false;
                case LicenseResultForClients.FallbackFreeLicense fallback:
                    Report(logger, Describe(Morph.Engine.Licensing.LicensingHelpers.GetLicenseError(fallback.Item, environment)));
                    return false;
                default:
                    Report(logger, "The application is not activated by a license key. Stopping.");
                    return false;
            }
        }

        private async Task<ErrorCollection> RunProjectAsync(Morph.CSContracts.Project project, DataConnectorCollection connectors, RunProjectOptions options, ILogger logger)
        {
            int warningCount = 0;

            var command = CreateRunSessionCommandModule.createDefault(
                new Model(project.StartModule),
                connectors.Clone(),
                Morph.CSContracts.Database.DataTypesMapStorage.GetDataTypesMap(),
                EngineClient.NewCLW(new RunEnv(NoSharedMemory.Instance)),
                dlogLink: ServerLinkType.None,
                mutableStateProvider: new Morph.CSContracts.MutableStateProvider.LocalMutableStateProvider(),
                sslCertificateValidator: Morph.CSContracts.Network.SslManager.Instance,
                inputDataReader: FSharpOption<IRunSessionInputContainerBuilder>.None);
            command.ProgressProviders.OnStatusUpdated = new FSharpOption<IProgress<RunSessionProgress<Morph.CSContracts.RunProjectStatusEventArgs>>>(
                new Progress<RunSessionProgress<Morph.CSContracts.RunProjectStatusEventArgs>>(progress =>
                {
                    // Status text is flattened to one line and capped at 1000 characters.
                    var message = Morph.CSContracts.Util.StringUtil.Left(Morph.CSContracts.Util.StringUtil.RemoveNewLines(progress.ProgressValue.Status), 1000);
                    Console.WriteLine(message);
                    logger.Information(message);
                }));
            command.ProgressProviders.OnActionCompleted = new FSharpOption<IProgress<RunSessionProgress<Morph.CSContracts.RunActionCompletedEventArgs>>>(
                new Progress<RunSessionProgress<Morph.CSContracts.RunActionCompletedEventArgs>>(progress =>
                    WriteWarnings(progress.ProgressValue.Action.RunWarnings, ref warningCount, logger)));
            command.DatasetCacheMode = DatasetCacheMode.NoCache;
            command.AssignedParameters = options.Parameters.Select(p => new AssignedParameter(p.Name, p.Value)).ToArray();

            var (result, warnings) = await RunSessionFactory.create(command);
            WriteWarnings(warnings, ref warningCount, logger);

            // A creation error is returned before anything runs.
            if (result.IsError)
            {
                return new ErrorCollection(result.ErrorValue);
            }

            var runSessionState = await new RunSessionManager().RunAsync(result.ResultValue);
            // Any run state other than Failure counts as success.
            return runSessionState is RunSessionState.Failure failure ? new ErrorCollection(failure.Item) : null;
        }

        private static void WriteWarnings(Warning[] warnings, ref int warningCount, ILogger logger)
        {
            if (Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(warnings))
            {
                return;
            }

            foreach (var warning in warnings)
            {
                warningCount++;
                if (warningCount <= MaxWarnings)
                {
                    var location = warning.Location != null ? " Line: " + warning.Location.Description : string.Empty;
                    var text = Morph.CSContracts.Util.StringUtil.Left(Morph.CSContracts.Util.StringUtil.RemoveNewLines("Warning:" + location + " " + warning.Message), 1000);
                    Console.WriteLine(text);
                    logger.Warning(text);
                }
                else if (warningCount == MaxWarnings + 1)
                {
                    var message = $"More then {MaxWarnings} project warnings...";
                    Console.WriteLine(message);
                    logger.Warning(message);
                }
            }
        }

        /// <summary>
        /// A licence key error's text holds only its details and key file: its message, the reason, goes first.
        /// </summary>
        private static string Describe(Error error)
            => error is Morph.CSContracts.Errors.LicenseKeyError ? error.Message + Environment.NewLine + error.ToString() : error.ToString();

        private static void Report(ILogger logger, string message)
        {
            logger.Error(message);
            Loggers.App.Error(message);
            Console.Error.WriteLine(Environment.NewLine + message);
        }
    }
}

namespace MorphCmd.Common.IOC
{
    public static partial class MorphCmdServiceCollectionExtensions
    {
        static partial void AddProjectRunner(IServiceCollection services)
            => services.AddSingleton<IMorphProjectRunnerService, MorphProjectRunnerService>();
    }
}
