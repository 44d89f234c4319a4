/*
 * Starts the console program: it shows the preamble, creates folders, sets up daily rolling logs
 * mirrored to the console and installs an unhandled exception handler. It then parses the command
 * line. Invalid options show usage and exit, while valid ones load configuration, build services,
 * validate and dispatch. Any exception prints its message, flushes loggers and exits with 500.
 */
using Microsoft.Extensions.DependencyInjection;
using Morph.CSContracts.Logging;
using MorphCmd.Common.CommandLine;
using MorphCmd.Common.Configuration;
using MorphCmd.Common.RunOptions;
using MorphCmd.Common.Services;

internal sealed partial class Program
{
    private static async Task<int> Main(string[] args)
    {
        UsageService.ShowPreamble();
        PathService.EnsureFoldersCreated();
        LogConfiguration.Setup(new LogConfiguration.Options.DailyRolling(PathService.ApplicationLogFolder, "<unreadable>").WithMirrorToConsole());
        ApplicationLog.InstallUnhandledExceptionHandler();

        CommonRunOptions options = new CommandLineParser(Environment.CommandLine).Parse();
        if (options is InvalidOptions invalidOptions)
        {
            UsageService.Show(invalidOptions);
            // A help request exits with 0, and any other parsing error exits with 400.
            Environment.Exit(invalidOptions.Hint == ParsingErrorKind.HelpRequested ? 0 : 400);
        }

        try
        {
            ProgramConfiguration config = LoadConfiguration(options);
            return await RunProject(options, config);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            // Environment.Exit skips the finally block, so loggers are flushed here first.
            Loggers.CloseAndFlush();
            Environment.Exit(500);
        }
        finally
        {
            Loggers.CloseAndFlush();
        }

        // Environment.Exit ends the catch path, but C# flow analysis does not treat it as a
        // return, so a value is still required here.
        return 500;
    }

    private static async Task<int> RunProject(CommonRunOptions options, ProgramConfiguration config)
    {
        ServiceProvider services = new ServiceBuilder(config).Build();
        // Failed validation returns 501 before any option is dispatched.
        if (!ValidateConfiguration(services.GetRequiredService<IConfigurationValidator>(), config))
        {
            return 501;
        }

        switch (options)
        {
            case RunProjectOptions runProjectOptions:
                return await services.GetRequiredService<IMorphProjectRunnerService>().Run(runProjectOptions);
            default:
                // Any other option type throws here, and Main's catch turns that into exit code
                // 500.
                throw new ArgumentOutOfRangeException("<unreadable>");
        }
    }
}
