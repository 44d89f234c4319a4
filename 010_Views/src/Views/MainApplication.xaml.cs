/*
 * Starts the WPF application: command-line arguments are parsed into startup options shared
 * through AppContext, and those options choose between two paths. One path runs background work
 * and shuts down with its exit code. The other path shows an optional startup warning and opens
 * the main window.
 */
using System;
using System.Windows;

namespace Views
{
    public sealed partial class MainApplication : Application {
        protected override async void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);

            // The options must be set before any GetOptions call, because every later step reads
            // this same instance.
            AppContext.SetOptions(new StartupOptions());

            AppContext.GetOptions().ProcessArguments(e.Args);

            if (AppContext.GetOptions().ShowWebbrowser() || AppContext.GetOptions().PreventStartup() || 
                AppContext.GetOptions().PrepareNewRelease()) {
                        
                // Awaiting lets the dispatcher keep running while the background work finishes;
                // the returned integer becomes the process exit code.
                int exitCode = await BackgroundWork.Instantiate();
                Shutdown(exitCode);
            } else
            {
                if (!AppContext.GetOptions().SuppressStartupMessage()) {
                    DialogService.Warning(AppContext.GetOptions().GetStartupMessage(), null);
                    AppContext.RecordStartupMessage(AppContext.GetOptions().GetStartupMessage());
                }

                AppContext.InitializeMainWindow();
                AppContext.ShowMainWindow();
            }
        }

        protected override void OnExit(ExitEventArgs e) {
            base.OnExit(e);
            // When the web-browser option was set, exit skips AppContext cleanup.
            if (!AppContext.GetOptions().ShowWebbrowser()) {
                AppContext.Cleanup();
            }
        }
    }
}
