/*
 * Sends requests to a separate launcher executable, located beside the running assembly, over a
 * gRPC channel on a named pipe. A named mutex that shares the launcher's process name serves as
 * the "is it running" test. The interactive path checks the install, asks before starting the
 * launcher, then retries the connection for up to ten seconds, reporting every failure in a
 * message box. The silent path talks only to a launcher that is already running, queues the call
 * on the thread pool and swallows setup errors. AddJob uses the interactive path, and the reload
 * methods use the silent one.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Grpc.Core;
using GrpcDotNetNamedPipes;
using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Launcher.Grpc;
using static Morph.Wpf.Common.Launcher.Grpc.LauncherController;
using Google.Protobuf.WellKnownTypes;
using System.Threading;
using System.Threading.Tasks;

namespace Morph
{
    internal static class LauncherClient
    {
        /// <summary>
        /// Resolved once on first use. If the directory is null, it becomes empty and the path
        /// reduces to the bare file name.
        /// </summary>
        private static readonly Lazy<string> LocatedLauncherExePath = new(() =>
        {
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;
            return Path.Combine(dir, "Morph.Launcher.exe");
        });

        private static bool IsLauncherInstalled() => File.Exists(LocatedLauncherExePath.Value);

        private static void PerformLauncherOperation(Action<LauncherControllerClient> action, Window owner)
        {
            if(!IsLauncherInstalled())
            {
                MessageDialogs.ShowError(Localizer.Localize("Morph Launcher is not installed."), owner);
                return;
            }

            string launcherKnownProcessName = "Morph.Launcher";
            using (Mutex mutex = new(true, launcherKnownProcessName, out bool createdNew))
            {
                // Creating the mutex anew means no process held the name, which is treated as the
                // launcher not running. Ownership is released at once so this process does not
                // keep holding it.
                if (createdNew)
                {
                    mutex.ReleaseMutex();
                    // Declining the prompt returns without starting the launcher or sending the
                    // request.
                    if (!MessageDialogs.ConfirmYesNo(Localizer.Localize("Starting Morph Launcher. This may take several seconds. Please wait a moment."), owner))
                    {
                        return;
                    }

                    try
                    {
                        Mouse.OverrideCursor = Cursors.Wait;

                        using Process? launcherProcess = Process.Start(new ProcessStartInfo()
                        {
                            FileName = LocatedLauncherExePath.Value,
                            UseShellExecute = true,
                        });
                        // Waits until the launcher's message loop is idle before the connection
                        // attempts begin. A null process skips the wait.
                        launcherProcess?.WaitForInputIdle();
                        Mouse.OverrideCursor = null;
                    }
                    catch (Exception ex)
                    {
                        Mouse.OverrideCursor = null;
                        MessageDialogs.ShowError(string.Format(Localizer.Localize("Failed to start Morph Launcher: {0}."), ex.Message), owner);
                        return;
                    }
                }
                mutex.Close();
            }

            // Give Launcher a few seconds to finish initializing when the Launcher was just started.
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // Up to ten attempts with a one-second sleep after each failure, for example a
                // launcher ready on attempt 3 costs about two seconds. Any exception, including
                // one from the action itself, triggers a retry, so the action may run more than
                // once. A success breaks out before sleeping. On the tenth failure the exception
                // is rethrown to the outer handler.
                for (int i = 1; i <= 10; i++)
                {
                    try
                    {
                        NamedPipeChannel launcherChannel = new("Morph.Launcher.Grpc", "LauncherController");
                        LauncherControllerClient launcherClient = new(launcherChannel);
                        // On success the cursor is not cleared here, so the action must reset it,
                        // as AddJob does.
                        action?.Invoke(launcherClient);
                        break;
                    }
                    catch (Exception)
                    {
                        if (i == 10)
                        {
                            throw;
                        }
                    }
                    Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                MessageDialogs.ShowError(string.Format(Localizer.Localize("Failed to enqueue the job in Morph Launcher: {0}."), ex.Message), owner);
            }
        }

        private static void PerformSilentLauncherOperation(Action<LauncherControllerClient> action)
        {
            if (!IsLauncherInstalled())
            {
                return;
            }

            string launcherKnownProcessName = "Morph.Launcher";
            using Mutex mutex = new(true, launcherKnownProcessName, out bool createdNew);

            // A new mutex means the launcher is not running. Silent operations never start it, so
            // they return without contacting it.
            if (createdNew)
            {
                /* Launcher is not running, so release the mutex right away.
                 */
                mutex.ReleaseMutex();
                mutex.Close();
                return;
            }

            // Launcher is running, communicate with it in a fire-and-forget manner.
            try
            {
                // Task.Run returns immediately, so the busy cursor covers only channel setup and
                // queueing, not the remote call. The catch below likewise covers setup only.
                using (BusyCursorScope.Begin())
                {
                    NamedPipeChannel launcherChannel = new("Morph.Launcher.Grpc", "LauncherController");
                    LauncherControllerClient launcherClient = new(launcherChannel);
                    Task.Run(() => action(launcherClient));
                }
            }
            catch
            {
                /* Errors when communicating with Launcher are ignored.
                 */
            }
        }

        public static void AddJob(string path, Window owner)
        {
            PerformLauncherOperation(client =>
            {
                // The launcher answers Ok false when the job is already present.
                bool ok = client.AddJob(new AddJobRequest { Path = path }).Ok;
                Mouse.OverrideCursor = null;
                if (!ok)
                {
                    MessageDialogs.ShowInformation(Localizer.Localize("The job is already added."), owner);
                }
            }, owner);
        }

        /// <summary>
        /// Like the other reload methods, this sends an Empty request and does nothing when the
        /// launcher is missing or not running.
        /// </summary>
        public static void ReloadDataConnectors() => PerformSilentLauncherOperation(client => client.ReloadDataConnectors(new Empty()));

        public static void ReloadServerLinks() => PerformSilentLauncherOperation(client => client.ReloadServerLinks(new Empty()));

        public static void ReloadSecuritySettings() => PerformSilentLauncherOperation(client => client.ReloadSecuritySettings(new Empty()));

        public static void ReloadLicenseInformation() => PerformSilentLauncherOperation(client => client.ReloadLicenseInformation(new Empty()));
    }
}
