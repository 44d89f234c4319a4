/*
 * Runs a FastLine server on a pipe named for this agent instance, but only after the dispatcher
 * has established a session. The constructor builds one router over all injected upload and
 * download handlers and logs the operation types it knows. StartAsync then goes through these
 * steps: it waits for the session, builds pipe ACLs on Windows only, creates the server, attaches
 * an auth interceptor built from the session and the agent instance id, wires the router
 * callbacks, and starts the server. StopAsync and DisposeAsync share the _server field with
 * StartAsync and do nothing if StartAsync never reached server creation.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Morph.Agent.Authentication;
using Morph.Agent.Model;
using Morph.Agent.Security;
using Morph.AgentContracts.FastLine;
using Morph.AgentContracts.FastLine.Interceptors;
using Morph.AgentContracts.FastLine.Server;
using Morph.CSContracts.Logging;

namespace Morph.Agent.Services;

/// <summary>
/// Hosted service that runs the FastLine server for Worker-to-Dispatcher communication
///
/// Architecture:
/// - Authentication: SingleTokenValidator with dispatcher-provided token
/// - Handlers: All registered IFastLineUploadHandler and IFastLineDownloadHandler
/// </summary>
public sealed class FastLineHostedService : IHostedService, IAsyncDisposable
{
    /// <summary>
    /// The options value is captured once here, so later changes to the options are not seen by
    /// this service.
    /// </summary>
    private readonly AgentStartupParameters _startupParams;
    private readonly IAgentSessionProvider _sessionProvider;
    private readonly FastLineHandlerRouter _router;
    /// <summary>
    /// Stays null until StartAsync reaches server construction; a failure or cancellation before
    /// that point leaves StopAsync and DisposeAsync with nothing to act on.
    /// </summary>
    private FastLineServer? _server;

    public FastLineHostedService(
        IOptions<AgentStartupParameters> startupParams,
        IAgentSessionProvider sessionProvider,
        IEnumerable<IFastLineUploadHandler> uploadHandlers,
        IEnumerable<IFastLineDownloadHandler> downloadHandlers)
    {
        _startupParams = startupParams.Value;
        _sessionProvider = sessionProvider;
        // One router instance serves both the registration log below and the server callbacks
        // wired in StartAsync, so the logged operation types match what the server dispatches to.
        _router = new FastLineHandlerRouter(uploadHandlers, downloadHandlers);

        Loggers.Wcf.Information(
            "FastLine handlers registered - Upload: [{UploadHandlers}], Download: [{DownloadHandlers}]",
            string.Join(", ", _router.UploadOperationTypes),
            string.Join(", ", _router.DownloadOperationTypes));
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        var pipeName = FastLinePipeNames.ForWorker(_startupParams.AgentInstanceId);
        Loggers.Wcf.Information("Starting FastLine server on pipe: {PipeName}", pipeName);

        try
        {
            // Wait for session to be established by dispatcher
            Loggers.Agent.Debug("FastLine waiting for authentication...");
            // Host startup waits here until the dispatcher provides a session; the session is
            // needed to build the token validator, so the server cannot be configured before this
            // returns.
            var session = await _sessionProvider.WaitForSessionAsync(cancellationToken);
            Loggers.Agent.Debug("FastLine authentication received, starting server");

            // Prepare pipe security (pipe ACLs are Windows-only; elsewhere the pipe is a Unix
            // domain socket and the token check below decides alone)
            var pipeSecurity = OperatingSystem.IsWindows()
                ? PipeSecurityHelper.CreateStandardPipeSecurity(
                    _startupParams.DispatcherSid,
                    _startupParams.AgentInstanceId)
                : null;
            // Logs only whether a dispatcher SID was supplied, never its value.
            Loggers.Agent.Information(
                "FastLine pipe security configured, dispatcher SID present: {HasDispatcherSid}",
                !string.IsNullOrEmpty(_startupParams.DispatcherSid));

            // Create server options
            var options = new FastLineServerOptions
            {
                PipeName = pipeName,
                PipeSecurity = pipeSecurity
            };

            // The field is assigned before the server starts, so if _server.StartAsync throws,
            // StopAsync and DisposeAsync still reach the half-started server.
            _server = new FastLineServer(options);

            // Configure authentication interceptor with single-token validation
            // Token mismatch = immediate connection rejection
            var validator = new SingleTokenValidator(session, _startupParams.AgentInstanceId.ToString());
            // The validator pairs the session with the agent instance id as text; every connection
            // goes through this interceptor's check.
            _server.UseInterceptor(new AuthInterceptor(validator));

            // Register handlers using the router
            _server.OnUpload(_router.HandleUploadAsync);
            // Both callbacks point at the same router, which holds the handlers passed to the
            // constructor.
            _server.OnDownloadRequest(_router.HandleDownloadRequestAsync);

            // Start the server
            await _server.StartAsync(cancellationToken);

            Loggers.Wcf.Information("FastLine server started");
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // Only cancellation of the caller's own token takes this path; an
            // OperationCanceledException from another source falls to the general catch and is
            // logged as an error.
            Loggers.Wcf.Information("FastLine server startup cancelled");
            throw;
        }
        catch (Exception ex)
        {
            Loggers.Wcf.Error(ex, "FastLine server failed to start: {Message}", ex.Message);
            // Rethrowing lets the host see the failed start instead of running without a FastLine
            // server.
            throw;
        }
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        Loggers.Wcf.Information("Stopping FastLine server");
        // A null server means start never got far enough to create one, so there is nothing to
        // stop.
        if (_server != null)
        {
            await _server.StopAsync(cancellationToken);
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (_server != null)
        {
            // Disposes the server even if StopAsync was never called.
            await _server.DisposeAsync();
        }
    }
}
