/*
 * Parses the command-line arguments into shared application state. It then either runs a server,
 * console or batch command and exits with that command's return code, or starts the services for
 * an interactive session.
 */
using System;
using System.Windows;

namespace App.Views
{
    public sealed partial class ColumnMatchingApp : Application
    {
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            AppContext.SetSwitch(StringResources.GetString(1620322185), true);

            AppContext2.SetState(new PolicyServerState_CS_WPF());
            AppContext2.GetState().ParseArguments(e.Args);

            //Determine what to do from the command line arguments.
            if (AppContext2.GetState().IsServerCommand() || AppContext2.GetState().IsConsoleCommand() || AppContext2.GetState().IsBatchCommand())
            {
                var returnCode = await CommandLineRunner.RunAsync();
                // The runner's result becomes the process exit code, and returning here skips
                // service startup.
                Shutdown(returnCode);
                return;
            }
            else
            {
                if (!AppContext2.GetState().AreArgumentsValid())
                {
                    // Invalid arguments are shown and reported, but startup still continues.
                    MessageDialogs.ShowError(AppContext2.GetState().GetArgumentsError());
                    AppContext2.ReportError(AppContext2.GetState().GetArgumentsError());
                }

            }

            AppContext2.InitializeServices();
            // ConfigureAwait(true) lets startup resume on the UI thread.
            await AppContext2.StartServicesAsync().ConfigureAwait(true);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            // On exit the server is shut down, except when the process was started with a server
            // command.
            if (!AppContext2.GetState().IsServerCommand())
            {
                AppContext2.ShutdownServer();
            }
        }
    }
}
