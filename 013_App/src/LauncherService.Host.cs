using System;
using System.Windows;
using GrpcDotNetNamedPipes;
using Morph.Wpf.Common.Launcher.Grpc;

public sealed partial class LauncherService
{
    /// <summary>
    /// Set while the main window shows a modal dialog (App.Controls.MainWindow); jobs are then refused.
    /// </summary>
    private static bool _modalDialogOpen;

    public static void SetModalDialogOpen(bool open) => _modalDialogOpen = open;

    public static bool IsModalDialogOpen() => _modalDialogOpen;

    private static bool IsJobAdditionSuppressed() => _modalDialogOpen;

    private static void InvokeOnUiThread(Action action) => Application.Current.Dispatcher.BeginInvoke(action);

    /// <summary>
    /// Serves the launcher calls on the pipe 010 LauncherClient opens (server Morph.Launcher.Grpc, pipe
    /// LauncherController); a second call leaves the running server as it is.
    /// </summary>
    public static void Start()
    {
        if (_grpcServerInitialized)
        {
            return;
        }
        _namedPipeServer = new NamedPipeServer("Morph.Launcher.Grpc", "LauncherController");
        LauncherController.BindService(_namedPipeServer.ServiceBinder, new LauncherService());
        _namedPipeServer.Start();
        _grpcServerInitialized = true;
    }
}
