/*
 * Starts the WPF application. It sets up a daily rolling log file and parses the command-line
 * arguments. It then either runs the command-line task and shuts down with that task's result, or
 * reports any parse error and opens the main window. On exit, Global.Exit runs unless the
 * don't-exit-when-windows-closed option was given.
 */
namespace AnalysisPanel
{
    using Morph.CSContracts;
    using Morph.CSContracts.Logging;
    using Morph.CSContracts.Util;
    using System;
    using System.Windows;
    using Morph;

    public sealed partial class App : Application
    {

        protected override async void OnStartup(StartupEventArgs e)
        {
            Loggers.App.Verbose("Application.OnStartup");
            base.OnStartup(e);

            LogConfiguration.Setup(new LogConfiguration.Options.DailyRolling(
                Global.DebugLogPath,
                WpfUtil.GetApplicationProductName() + " - Log.txt"));

            AppContext.SetSwitch("Switch.UseLegacyAdvancedSelectionBehavior", true);

            // Global.CommandLine must be assigned before any shutdown, because OnExit reads it.
            Global.CommandLine = new CommandLineOptions();
            // process all args
            Global.CommandLine.ProcessAllCommandLineArgs(e.Args);

            // Any one of these three options sends startup down the command-line path instead of
            // showing the window.
            if (Global.CommandLine.CommandLineDontExitAppWhenWindowsClosed || Global.CommandLine.CommandLineVersionRequired || Global.CommandLine.CommandLineImportRequired)
            {
                // then exit
                int retval = await AppRunner.DoCommandLineAndExitAsync();
                // The value from the command-line run is passed to Shutdown and becomes the
                // process exit code.
                this.Shutdown(retval); // OnExit is then called
            }
            else
            {
                // The stored error is shown and logged only when
                // IsParseError is true; the window still starts either way.
                if (Global.CommandLine.IsParseError == true)
                {
                    ErrorReporter.ShowAndLogError(Global.CommandLine.Error);
                    Loggers.App.Error(Global.CommandLine.Error);
                }

                // prepare the Model and MainWindow
                Global.Initialize();

                // show the MainWindow
                await Global.Start();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Loggers.App.Verbose("Application.OnExit");
            base.OnExit(e);

            // When the don't-exit option is set, Global.Exit is skipped. Note that OnExit also
            // runs after the command-line shutdown.
            if (!Global.CommandLine.CommandLineDontExitAppWhenWindowsClosed)
            {
                Global.Exit();
            }
        }

    }
}
