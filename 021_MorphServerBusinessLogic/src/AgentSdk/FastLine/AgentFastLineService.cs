/*
 * Sends streamed uploads from the agent side over FastLine. Each transfer goes to a pipe named
 * from the agent instance id and is authenticated with that agent's current session token. Init
 * must run first: it stores the id, derives the pipe name and builds a client factory whose token
 * callback is GetSessionToken. Each upload serializes the request as the payload, describes the
 * stream in StreamMetadata, sends it through a newly created client and turns a failed result into
 * an exception. Dispose marks the service disposed and drops the factory, after which uploads
 * throw ObjectDisposedException.
 */
using Morph.AgentContracts.Authentication;
using Morph.AgentContracts.FastLine;
using Morph.AgentContracts.FastLine.Client;
using Morph.AgentContracts.RPCModels;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.AgentSdk.FastLine
{
    /// <summary>
    /// Agent-side service for streaming file uploads via FastLine.
    /// Provides pipe-per-agent routing with session-scoped authentication.
    /// Must be initialized through <see cref="Init"/> before uploads can be made.
    /// </summary>
    public sealed class AgentFastLineService : IAgentFastLineService, IDisposable
    {
        private readonly IRemoteAgentsSessions _sessions;
        /// <summary>
        /// Guid.Empty until Init runs; GetSessionToken reads it on every call, so the session
        /// looked up always follows the latest Init.
        /// </summary>
        private Guid _agentInstanceId;
        private FastLineClientFactory? _clientFactory;
        private string? _pipeName;
        /// <summary>
        /// 0 while live and 1 once disposed; it is an int so that Interlocked.Exchange and
        /// Volatile.Read can act on it.
        /// </summary>
        private int _disposed;

        public AgentFastLineService(IRemoteAgentsSessions sessions)
        {
            _sessions = sessions ?? throw new ArgumentNullException(nameof(sessions));
        }

        /// <summary>
        /// Called once the agent instance id becomes known.
        /// </summary>
        public void Init(Guid agentInstanceId)
        {
            _agentInstanceId = agentInstanceId;
            _pipeName = FastLinePipeNames.ForWorker(agentInstanceId);
            // The method group is handed over as a callback, so the token is fetched from the
            // session registry whenever the factory invokes it rather than being fixed here.
            _clientFactory = new FastLineClientFactory(GetSessionToken);
        }

        /// <summary>
        /// The agent instance identifier passed to <see cref="Init"/>.
        /// </summary>
        public Guid AgentInstanceId => _agentInstanceId;

        /// <summary>
        /// Resolves the current session token for this agent via <see cref="IRemoteAgentsSessions"/>.
        /// </summary>
        private SessionToken GetSessionToken()
        {
            if (!_sessions.TryGetSessionTokenByWorkerId(_agentInstanceId, out var sessionToken))
            {
                throw new InvalidOperationException(
                    $"No session token available for agent {_agentInstanceId}: session not found in registry");
            }

            // A session can be registered yet carry an empty token; this case gets its own message
            // so it can be told apart from a missing session.
            if (sessionToken.IsEmpty)
            {
                throw new InvalidOperationException(
                    $"No session token available for agent {_agentInstanceId}: session exists but token is empty");
            }

            return sessionToken;
        }

        /// <summary>
        /// Uploads a file to the agent using FastLine streaming transport.
        /// Uses pipe-per-agent routing with session-scoped authentication.
        /// </summary>
        public async Task UploadFileAsync(Stream dataStream, FileUploadMetadata request, CancellationToken ct = default)
        {
            ThrowIfDisposed();

            // Init sets both fields, so a null here means Init has not run yet.
            if (_clientFactory == null || _pipeName == null)
            {
                throw new InvalidOperationException("Service not initialized. Call Init() first.");
            }

            // The same operation name goes into the serialized payload and into OperationType
            // below.
            var requestPayload = RequiredRequestPayloadSerializer.Serialize(request, "File");

            var client = _clientFactory.CreateClient(false);
            // ExpectedSize is the stream's Length only when it can seek: a 4096-byte MemoryStream
            // gives 4096, while a non-seekable network stream gives null and leaves the size
            // unknown.
            var metadata = new StreamMetadata
            {
                OperationType = "File",
                ExpectedSize = dataStream.CanSeek ? dataStream.Length : null
            };

            var result = await client.SendAsync(_pipeName, metadata, requestPayload, dataStream, ct: ct)
                .ConfigureAwait(false);

            // The transport's own exception is rethrown when it has one; otherwise the status is
            // wrapped in an InvalidOperationException.
            if (!result.IsSuccess)
                throw result.Exception ?? new InvalidOperationException($"FastLine upload failed: {result.Status}");
        }

        public async Task<StreamTransferBenchmarkResultDto> UploadBenchmarkAsync(
            Stream dataStream,
            BenchmarkUploadMetadata request,
            CancellationToken ct = default)
        {
            ThrowIfDisposed();

            if (_clientFactory == null || _pipeName == null)
            {
                throw new InvalidOperationException("Service not initialized. Call Init() first.");
            }

            // Same send path as UploadFileAsync under the "BenchmarkUpload" operation name, but
            // this method also reads a response.
            var requestPayload = RequiredRequestPayloadSerializer.Serialize(request, "BenchmarkUpload");

            var client = _clientFactory.CreateClient(false);
            var metadata = new StreamMetadata
            {
                OperationType = "BenchmarkUpload",
                ExpectedSize = dataStream.CanSeek ? dataStream.Length : null
            };

            var result = await client.SendAsync(_pipeName, metadata, requestPayload, dataStream, ct: ct)
                .ConfigureAwait(false);

            if (!result.IsSuccess)
                throw result.Exception ?? new InvalidOperationException($"FastLine upload failed: {result.Status}");

            // A missing response, or one that deserializes to null, is treated as a failure, so
            // callers get either a result object or an exception.
            return result.Response?.Deserialize<StreamTransferBenchmarkResultDto>()
                ?? throw new InvalidOperationException("FastLine benchmark upload returned no response payload.");
        }

        public void Dispose()
        {
            // Exchange returns the previous value, so only the first call gets past this line and
            // any repeat call returns at once.
            if (Interlocked.Exchange(ref _disposed, 1) == 1)
                return;

            _clientFactory = null;
        }

        private void ThrowIfDisposed()
        {
            if (Volatile.Read(ref _disposed) == 1)
                throw new ObjectDisposedException(nameof(AgentFastLineService));
        }
    }
}
