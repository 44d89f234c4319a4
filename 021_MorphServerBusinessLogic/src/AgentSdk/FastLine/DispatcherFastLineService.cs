using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Morph.AgentContracts.Authentication;
using Morph.AgentContracts.FastLine;
using Morph.AgentContracts.FastLine.Interceptors;
using Morph.AgentContracts.FastLine.Server;
using Morph.Server.BusinessLogic.AgentSdk.Model;

namespace Morph.Server.BusinessLogic.AgentSdk.FastLine
{
    /// <summary>
    /// The dispatcher's FastLine server, which the agents reach on the dispatcher's pipe: every agent
    /// holding a session the server gave it is let in (the agent's id names the connection), and the
    /// dispatcher's upload and download handlers serve its streams. On Windows the pipe carries the
    /// dispatcher's pipe security.
    /// </summary>
    public sealed class DispatcherFastLineService : IHostedService, IAsyncDisposable
    {
        private readonly AgentDispatcherConfiguration _agentDispatcherConfiguration;
        private readonly IRemoteAgentsSessions _remoteAgentsSessions;
        private readonly FastLineHandlerRouter _router;
        private FastLineServer? _server;
        private Task? _stopping;
        private readonly object _gate = new();

        public DispatcherFastLineService(
            AgentDispatcherConfiguration agentDispatcherConfiguration,
            IRemoteAgentsSessions remoteAgentsSessions,
            IEnumerable<IFastLineUploadHandler> uploadHandlers,
            IEnumerable<IFastLineDownloadHandler> downloadHandlers)
        {
            _agentDispatcherConfiguration = agentDispatcherConfiguration ?? throw new ArgumentNullException(nameof(agentDispatcherConfiguration));
            _remoteAgentsSessions = remoteAgentsSessions ?? throw new ArgumentNullException(nameof(remoteAgentsSessions));
            _router = new FastLineHandlerRouter(uploadHandlers, downloadHandlers);
        }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            _server = new FastLineServer(new FastLineServerOptions
            {
                PipeName = FastLinePipeNames.ForDispatcher(_agentDispatcherConfiguration.AgentDispathcherId),
                PipeSecurity = OperatingSystem.IsWindows() ? DispatcherPipeSecurityHelper.CreateStandardPipeSecurity() : null
            });
            _server.UseInterceptor(new AuthInterceptor(new AgentSessionsValidator(_remoteAgentsSessions)));
            _server.OnUpload(_router.HandleUploadAsync);
            _server.OnDownloadRequest(_router.HandleDownloadRequestAsync);
            await _server.StartAsync(cancellationToken).ConfigureAwait(false);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            // The host's stop and the container's disposal of the service may overlap: the server is disposed once its
            // stop has ended, and a disposed server is not stopped again (the two decide under one lock).
            lock (_gate)
                return _stopping ??= _server?.StopAsync(cancellationToken) ?? Task.CompletedTask;
        }

        public async ValueTask DisposeAsync()
        {
            FastLineServer? server;
            Task? stopping;
            lock (_gate)
            {
                server = _server;
                _server = null;
                stopping = _stopping;
            }
            if (server == null)
                return;
            if (stopping != null)
                await stopping.ConfigureAwait(false);
            await server.DisposeAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The id of the agent whose session the token is; null for any other token.
        /// </summary>
        private sealed class AgentSessionsValidator(IRemoteAgentsSessions sessions) : ITokenValidator
        {
            public string Validate(ReadOnlySpan<byte> token) =>
                token.Length == SessionToken.Size && sessions.TryValidateSession(new SessionToken(token), out var agentId)
                    ? agentId.ToString()
                    : null!;
        }
    }
}
