/*
 * Implements the launcher controller gRPC service. Each call passes its work to InvokeOnUiThread
 * and then returns a fixed reply, so no reply reports how that work turned out. AddJob and
 * ShowMainWindow first check three conditions and do nothing while any of them holds: job addition
 * is suppressed, a message dialog is open, or a file dialog is shown. The other calls reload data
 * connectors, server links, security settings or licence information on the shared AppState
 * instance.
 */
using System.Threading.Tasks;
using Grpc.Core;
using Morph.Wpf.Common.Launcher.Grpc;
using Google.Protobuf.WellKnownTypes;

public sealed partial class LauncherService : LauncherController.LauncherControllerBase
{
    /// <summary>
    /// These fields are static, so every instance of this service shares them.
    /// </summary>
    private static bool _grpcServerInitialized = false;
    private static GrpcDotNetNamedPipes.NamedPipeServer? _namedPipeServer = null;

    public LauncherService()
    {
    }

    /// <summary>
    /// Refused while job addition is suppressed, a message box is open or a file dialog is open,
    /// replying Ok = false so the caller knows the file was not queued.
    /// </summary>
    public override Task<AddJobReply> AddJob(AddJobRequest request, ServerCallContext context)
    {
        if (IsJobAdditionSuppressed() || MessageDialogs.GetDialogOpen() || Morph.FileDialogHelper.IsFileDialogShown)
        {
            return Task.FromResult(new AddJobReply { Ok = false });
        }

        // Ok = true is returned whatever OpenProjectJob later does, so it only tells the caller
        // the request was accepted.
        InvokeOnUiThread(() => AppState.GetInstance().OpenProjectJob(request.Path));
        return Task.FromResult(new AddJobReply { Ok = true });
    }

    public override Task<Empty> ReloadDataConnectors(Empty request, ServerCallContext context)
    {
        InvokeOnUiThread(AppState.GetInstance().RefreshServer);
        return Task.FromResult(new Empty());
    }

    public override Task<Empty> ReloadServerLinks(Empty request, ServerCallContext context)
    {
        InvokeOnUiThread(AppState.GetInstance().RefreshServerAsync);
        return Task.FromResult(new Empty());
    }

    public override Task<Empty> ReloadSecuritySettings(Empty request, ServerCallContext context)
    {
        InvokeOnUiThread(AppState.GetInstance().LoadSecuritySettings);
        return Task.FromResult(new Empty());
    }

    public override Task<Empty> ReloadLicenseInformation(Empty request, ServerCallContext context)
    {
        InvokeOnUiThread(AppState.GetInstance().LoadLicenseInformation);
        return Task.FromResult(new Empty());
    }

    public override Task<Empty> ShowMainWindow(Empty request, ServerCallContext context)
    {
        // The conditions are the same as in AddJob, but the empty reply does not tell the caller
        // that the window was not shown.
        if (IsJobAdditionSuppressed() || MessageDialogs.GetDialogOpen() || Morph.FileDialogHelper.IsFileDialogShown)
        {
            return Task.FromResult(new Empty());
        }
        InvokeOnUiThread(AppState.GetInstance().ShowWindow);
        return Task.FromResult(new Empty());
    }
}
