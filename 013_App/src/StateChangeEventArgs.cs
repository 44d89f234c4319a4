using System;

public sealed partial class StateChangeEventArgs
    : EventArgs
{
    /// <summary>
    /// Arguments start active with an empty name unless set.
    /// </summary>
    private bool _isActive = true;
    private string _name = string.Empty;
    public StateChangeEventArgs() { }
    public StateChangeEventArgs(string Name) => this.Name = Name;
}

internal static class ControllerCallbacks
{
    /// <summary>
    /// Asks the running instance, through the launcher service it serves on its pipe (LauncherService), to bring
    /// its main window forward; false when no instance answers within two seconds.
    /// </summary>
    public static bool ShowRunningInstance()
    {
        try
        {
            var client = new Morph.Wpf.Common.Launcher.Grpc.LauncherController.LauncherControllerClient(
                new GrpcDotNetNamedPipes.NamedPipeChannel("Morph.Launcher.Grpc", "LauncherController"));
            client.ShowMainWindow(new Google.Protobuf.WellKnownTypes.Empty(), new Grpc.Core.CallOptions(deadline: System.DateTime.UtcNow.AddSeconds(2)));
            return true;
        }
        catch (Grpc.Core.RpcException)
        {
            return false;
        }
    }
}
