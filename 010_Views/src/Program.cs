/*
 * Runs a project file from the command line without the main window and returns a process exit
 * code of 0 or 1. RunAsync3 reads configuration, checks the command line, sets up networking,
 * drivers, SSL, a per-project log file and the license, then connects the data connectors.
 * Depending on the command-line flags it runs the project through a run session, exports it to PDF
 * in debug mode, or produces an HTML document of its components. The two static fields link
 * AttachParentConsole to ReleaseConsole, and ReleaseConsole is called before every return,
 * including failures.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Serilog;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.Network;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.DataDrivers;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.Engine;
using Morph.Engine.RunSession;
using Morph.FSContracts;
using Morph.Licensing;
using Morph.Wpf.Common.Utils;

static class Program
{
    /// <summary>
    /// Set only by AttachParentConsole when the foreground window belongs to a process named "cmd",
    /// and cleared again by ReleaseConsole.
    /// </summary>
    static bool launchedFromCmd = false;
    /// <summary>
    /// Holds the cmd process's main window handle and is read only while launchedFromCmd is true.
    /// </summary>
    static nint cmdWindowHandle;
    /// <summary>
    /// Returns 1 on any validation, license, run or exception failure and 0 otherwise; every exit
    /// path calls ReleaseConsole first.
    /// </summary>
    public static async Task<int> RunAsync3()
    {
        // Starts as a no-op logger so the early returns and the catch block, which can run before
        // the project log file exists, still have a logger; finally disposes whichever logger is
        // current.
        ILogger logger = Serilog.Core.Logger.None;

        try
        {
            Morph.Global.ReadConfiguration();
            Program.AttachParentConsole();
            // Invalid input is reported using only the project name as the message text, and the
            // run stops with exit code 1.
            if (!Morph.Global.CommandLine.HasValidInput())
            {
                Program.ReportError(Morph.Global.CommandLine.GetProjectName());
                Program.ReleaseConsole();
                return 1;
            }
            Morph.CSContracts.Util.NetworkUtil.ConfigureNetwork();
            Morph.DataDrivers.DataDriversBootstrap.Initialize();
            Morph.DataDrivers.ExtendedMorphSdk.ExtendedMorphSdkGlobalConfigurator.ConfigureDesktopClient();
            await Morph.Global.UpdateSslManagerConfiguration();
            // Without a report name the log goes next to the project file, for example
            // C:\p\a.morph gives C:\p; otherwise the report name itself is used as the folder.
            string logFolder = string.IsNullOrEmpty(Morph.Global.CommandLine.GetReportName()) ? System.IO.Path.GetDirectoryName(Morph.Global.CommandLine.GetFilePath()) : Morph.Global.CommandLine.GetReportName();

            // No project log exists yet, so the error goes to the Windows event log and to stderr.
            if (!System.IO.Directory.Exists(logFolder))
            {
                string message = "Specified file location does not exist: " + logFolder + ".";
                Program.WriteEventLogError(message);
                Program.ReportError(message);
                Program.ReleaseConsole();
                return 1;
            }
            // The ".log" suffix is appended to the full file name including its extension, so
            // a.morph logs to a.morph.log.
            string logFilePath = System.IO.Path.Combine(logFolder, System.IO.Path.GetFileName(Morph.Global.CommandLine.GetFilePath()) + ".log");
            logger = Morph.CSContracts.Logging.Loggers.CreateForProject(logFilePath);
            // A non-empty output folder value selects UseKey mode with that value as the key path;
            // otherwise the mode and key file path come from the configuration.
            await LicenseManager.InitializeAsync(
                !string.IsNullOrEmpty(Morph.Global.CommandLine.GetOutputFolder()) ?
                LicenseManager.CreateConfiguration(LicenseMode2.UseKey, Morph.Global.CommandLine.GetOutputFolder()) :
                LicenseManager.CreateConfiguration(
                    Morph.Global.Configuration.LicenseMode,
                    Morph.Global.Configuration.LicenseKeyFilePath),
                true);
            LicenseInfo licenseInfo = LicenseManager.LicenseInfo;

            // A free license stops the run; the license's own error text is shown when it reports
            // one, otherwise a fixed message.
            if (licenseInfo.IsFreeVersion())
            {
                Program.ReportError(licenseInfo.IsError() ? licenseInfo.GetError().ToString() : "The application is not activated by a license key. Stopping.");
                Program.ReleaseConsole();
                return 1;
            }
            // Connect must run before the connector collection and the mutable state provider are
            // fetched.
            Morph.DataConnectors.DataConnectorRepositoryManager.Connect();
            var connectors = Morph.DataConnectors.DataConnectorRepositoryManager.GetDataConnectorCollectionDirect(null);
            Morph.CSContracts.MutableStateProvider.MutableStateProviderBase stateProvider = Morph.DataConnectors.DataConnectorRepositoryManager.GetMutableStateProvider();
            // The data types map filled here is read later by CreateRunCommand and
            // ProcessProjectComponents.
            Morph.Global.InitializeDataTypesMap();
            System.Console.Error.WriteLine(System.Environment.NewLine);
            // The project is read and run only when help or debug is requested; otherwise this
            // block is skipped.
            if (Morph.Global.CommandLine.IsHelpRequested() || Morph.Global.CommandLine.IsDebug())
            {
                System.Console.Out.WriteLine("Reading project " + Morph.Global.CommandLine.GetFilePath());
                var project = new Morph.CSContracts.Project();
                // ReadFile returns the old-style data source definitions it found; they are
                // printed and logged as a warning list but do not stop the run.
                var oldDefinitions = project.ReadFile(Morph.Global.CommandLine.GetFilePath(), true);
                if (!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(oldDefinitions))
                {
                    string header = "Source projects uses old data source definitions, do not use in runtime:";
                    System.Console.Out.WriteLine(header);
                    logger.Information("{message}", header);
                    foreach (var definition in oldDefinitions)
                    {
                        System.Console.Out.WriteLine(definition);
                        logger.Information("{message}", definition);
                    }
                }
                // RunProjectAsync returns null on success, so both null and IsSuccess are checked.
                ErrorCollection errors = await Program.RunProjectAsync(project, connectors, logger, stateProvider, Morph.CSContracts.Network.SslManager.Instance);
                if (errors != null && !errors.IsSuccess)
                {
                    // The header parts are appended without separators, and each error is followed
                    // by a newline.
                    var builder = new System.Text.StringBuilder();
                    builder.AppendFormat("Command line: {0}.", System.Environment.CommandLine);
                    builder.AppendFormat("Failed to run project {0}.", Morph.Global.CommandLine.GetFilePath());
                    foreach (Morph.CSContracts.Errors.Error error in errors)
                    {
                        builder.Append(error.ToString());
                        builder.Append(System.Environment.NewLine);
                    }

                    string errorText = builder.ToString();
                    System.Console.Error.WriteLine(errorText);
                    logger.Error(errorText);
                    Program.ReleaseConsole();

                    return 1;
                }
                System.Console.Out.WriteLine("Finished running the project.");

                // Only debug mode exports, after a successful run.
                if (Morph.Global.CommandLine.IsDebug())
                {
                    System.Console.Out.WriteLine("Saving data vault scripts to " + Morph.Global.CommandLine.GetFilePath());
                    await Program.ExportProjectAsync(project);
                    System.Console.Out.WriteLine("Finished saving data vault scripts.");
                }
                project = null;
            }
            // Verbose mode reads the project file again and generates an HTML document from it;
            // both branches end with exit code 0.
            if (Morph.Global.CommandLine.IsVerbose())
            {
                System.Console.Out.WriteLine("Removing temporary project components from " + Morph.Global.CommandLine.GetFilePath());
                Program.ProcessProjectComponents(Morph.Global.CommandLine.GetFilePath(), connectors);
                System.Console.Out.WriteLine("Finished removing temporary project components.");
                Program.ReleaseConsole();
                return 0;
            }
            Program.ReleaseConsole();
            return 0;
        }
        catch (System.Exception exception)
        {
            var builder = new System.Text.StringBuilder();
            builder.AppendFormat("Command line: {0}.", System.Environment.CommandLine);
            builder.AppendFormat("Failed with exception: {0}.", exception.Message);

            Program.ReportError(builder.ToString());
            Program.ReleaseConsole();
            return 1;
        }
        finally
        {
            (logger as System.IDisposable)?.Dispose();
        }
    }
    /// <summary>
    /// Builds a default run command with a desktop engine client over shared memory and wires both
    /// progress callbacks. Because they are wrapped in Progress&lt;T&gt;, they run on the
    /// synchronization context captured here, or on the thread pool if there is none. useCache true
    /// keeps only the last dataset (OnlyLast); false disables caching.
    /// </summary>
    static CreateRunSessionCommand CreateRunCommand(Model model, Morph.CSContracts.DataConnectors.DataConnectorCollection connectors, AssignedParameter[] parameters, bool useCache, Action<RunSessionProgress<Morph.CSContracts.RunProjectStatusEventArgs>> onRunProjectStatus, Action<RunSessionProgress<Morph.CSContracts.RunActionCompletedEventArgs>> onActionCompleted, Morph.CSContracts.MutableStateProvider.MutableStateProviderBase stateProvider, Morph.CSContracts.Network.ISslCertificateValidator certificateValidator)
    {
        var command = CreateRunSessionCommandModule.createDefault(model, connectors, Morph.Global.DataTypesMap, Morph.Engine.EngineClient.NewDesktop(new Morph.Engine.RunEnv(SharedMemoryProvider.GetSharedMemory())), ServerLinkManager.GetServerLinkType(), stateProvider, certificateValidator, FSharpOption<IRunSessionInputContainerBuilder>.None);
        command.ProgressProviders.OnStatusUpdated = new FSharpOption<IProgress<RunSessionProgress<Morph.CSContracts.RunProjectStatusEventArgs>>>(new Progress<RunSessionProgress<Morph.CSContracts.RunProjectStatusEventArgs>>(onRunProjectStatus));
        command.ProgressProviders.OnActionCompleted = new FSharpOption<IProgress<RunSessionProgress<Morph.CSContracts.RunActionCompletedEventArgs>>>(new Progress<RunSessionProgress<Morph.CSContracts.RunActionCompletedEventArgs>>(onActionCompleted));
        command.DatasetCacheMode = (useCache ? Morph.Engine.DatasetCacheMode.OnlyLast : Morph.Engine.DatasetCacheMode.NoCache);
        command.AssignedParameters = parameters;
        return command;
    }
    static async Task<Morph.CSContracts.Errors.ErrorCollection> RunProjectAsync(Morph.CSContracts.Project project, Morph.CSContracts.DataConnectors.DataConnectorCollection connectors, ILogger logger, MutableStateProviderBase stateProvider, Morph.CSContracts.Network.ISslCertificateValidator certificateValidator)
    {
        // Captured by both the action-completed callback and the later WriteWarnings call, so
        // warnings from actions and from session creation share one cap.
        int warningCount = 0;

        // Command-line entries become assigned parameters, and caching follows the debug flag.
        var (result, warnings) = await Morph.Engine.RunSessionFactory.create(Program.CreateRunCommand(new Morph.Engine.Model(project.StartModule), connectors.Clone(), Morph.Global.CommandLine.GetParsedEntries().Select(parameter => new Morph.Engine.RunSession.AssignedParameter(parameter.Name, parameter.Value)).ToArray(), Morph.Global.CommandLine.IsDebug(), new Action<RunSessionProgress<Morph.CSContracts.RunProjectStatusEventArgs>>((RunSessionProgress<Morph.CSContracts.RunProjectStatusEventArgs> progress) =>
        {
            // Status text is flattened to one line and cut to 1000 characters before it is printed
            // and logged.
            string message = Morph.CSContracts.Util.StringUtil.Left(Morph.CSContracts.Util.StringUtil.RemoveNewLines(progress.ProgressValue.Status), 1000);
            System.Console.Out.WriteLine(message);
            logger.Information(message);
        }), new Action<RunSessionProgress<Morph.CSContracts.RunActionCompletedEventArgs>>((RunSessionProgress<Morph.CSContracts.RunActionCompletedEventArgs> progress) =>
        {
            Program.WriteWarnings(progress.ProgressValue.Action.RunWarnings, ref warningCount, logger);
        }), stateProvider, certificateValidator));
        // Warnings from creating the session are written after any action warnings already
        // counted.
        Program.WriteWarnings(warnings, ref warningCount, logger);

        // A creation error returns its errors without running; after running, only a Failure state
        // yields errors, and any other state returns null.
        if (result.IsError)
        {
            return new Morph.CSContracts.Errors.ErrorCollection(result.ErrorValue);
        }
        var runSessionState = await new Morph.Engine.RunSession.RunSessionManager().RunAsync(result.ResultValue);
        var failure = runSessionState as Morph.Engine.RunSession.RunSessionState.Failure;
        return failure != null ? new Morph.CSContracts.Errors.ErrorCollection(failure.Item) : null;
    }
    /// <summary>
    /// Writes the first 99 warnings, then one overflow notice at the 100th, then stays silent. The
    /// count carries across calls by ref, so 150 warnings over several calls print 99 lines plus
    /// one notice.
    /// </summary>
    static void WriteWarnings(Morph.CSContracts.Errors.Warning[] warnings, ref int warningCount, ILogger logger)
    {
        if (!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(warnings))
        {
            foreach (Morph.CSContracts.Errors.Warning warning in warnings)
            {
                warningCount = warningCount + 1;
                if (warningCount <= 99)
                {
                    // The location part is added only when the warning has a location.
                    string location = warning.Location != null ? "\n  Line: " + warning.Location.Description : string.Empty;
                    string text = ResourceStrings.ResolveString(548664447) + location + ResourceStrings.ResolveString(548543202) + warning.Message;
                    // RemoveNewLines also flattens the line break added with the location, so each
                    // warning prints as one line of at most 1000 characters.
                    text = Morph.CSContracts.Util.StringUtil.Left(Morph.CSContracts.Util.StringUtil.RemoveNewLines(text), 1000);
                    System.Console.Out.WriteLine(text);
                    logger.Warning(text);
                }
                else if (warningCount == 100)
                {
                    string message = $"More then {99} project warnings...";
                    System.Console.Out.WriteLine(message);
                    logger.Warning(message);
                }
            }
        }
    }
    /// <summary>
    /// Needs the data types map initialized by RunAsync3 before it can generate the HTML document
    /// for the re-read project.
    /// </summary>
    static void ProcessProjectComponents(string projectFile, Morph.CSContracts.DataConnectors.DataConnectorCollection connectors)
    {
        var project = new Morph.CSContracts.Project();
        project.ReadFile(projectFile, false);
        project.DataTypesMap = Morph.Global.DataTypesMap;
        DocumentHelper.GenerateHtmlDocument(project, connectors);
    }
    /// <summary>
    /// Opens a minimized designer window, exports the start module to PDF through it, then closes
    /// it.
    /// </summary>
    static async Task ExportProjectAsync(Morph.CSContracts.Project project)
    {
        var window = new Views.ReportDesignerWindow();
        window.WindowState = System.Windows.WindowState.Minimized;
        window.Show();
        await window.ExportPdfAsync(project, project.StartModule);
        window.Close();
    }
    /// <summary>
    /// Uses the application-wide logger and writes to stderr after a blank line.
    /// </summary>
    static void ReportError(string message)
    {
        Morph.CSContracts.Logging.Loggers.App.Error(message);
        System.Console.Error.WriteLine(System.Environment.NewLine + message);
    }
    /// <summary>
    /// Writes an Error entry to the Application event log under the product name; any exception is
    /// swallowed so a failed event-log write cannot replace the original error.
    /// </summary>
    static void WriteEventLogError(string message)
    {
        try
        {
            using (var eventLog = new EventLog("Application"))
            {
                eventLog.Source = Morph.CSContracts.AppUtil.GetApplicationProductName(null);
                eventLog.WriteEntry(message, System.Diagnostics.EventLogEntryType.Error);
            }
        }
        catch
        {
        }
    }
    /// <summary>
    /// Attaches to the parent console, then checks whether the foreground window's process is named
    /// "cmd" (case-insensitive) and, if so, keeps its main window handle. Any failure while looking
    /// up the process leaves launchedFromCmd false.
    /// </summary>
    static void AttachParentConsole()
    {
        Morph.Wpf.Common.Utils.WpfUtil.AttachConsole();
        launchedFromCmd = false;
        IntPtr foregroundWindow = Morph.Wpf.Common.Utils.WpfUtil.GetForegroundWindow();
        if (foregroundWindow != IntPtr.Zero && Morph.Wpf.Common.Utils.WpfUtil.GetWindowThreadProcessId(foregroundWindow, out var processId) != 0u)
        {
            try
            {
                // Throws if the process is gone; the empty catch leaves the flag false.
                Process process = Process.GetProcessById(processId);
                if (process != null)
                {
                    launchedFromCmd = Morph.CSContracts.Util.StringUtil.AreStringsEqualCaseInsensitive(process.ProcessName, "cmd");
                }
                if (launchedFromCmd)
                {
                    cmdWindowHandle = process.MainWindowHandle;
                }
            }
            catch
            {
            }
        }
    }
    /// <summary>
    /// Posts a message to the captured cmd window only when launched from cmd, then clears the flag
    /// so a repeated call posts nothing, and frees the console.
    /// </summary>
    static void ReleaseConsole()
    {
        if (launchedFromCmd)
        {
            Morph.Wpf.Common.Utils.WpfUtil.PostMessage(cmdWindowHandle, 256u, 13, 0);
        }
        launchedFromCmd = false;
        Morph.Wpf.Common.Utils.WpfUtil.FreeConsole();
    }
}
