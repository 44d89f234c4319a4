// Stand-in for the GrpcDotNetNamedPipes package (gRPC over named pipes), which NuGet does not serve: written from
// its callers (013 LauncherService.cs). A gRPC server on a pipe: the services bound through ServiceBinder answer
// the unary calls that NamedPipeChannel sends, one call per connection.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;

namespace GrpcDotNetNamedPipes
{
    public class NamedPipeServer : IDisposable
    {
        private readonly string _pipeName;
        private readonly Binder _binder = new Binder();
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();

        public NamedPipeServer(string serverName, string pipeName)
        {
            _pipeName = PipeFrames.PipeName(serverName, pipeName);
        }

        public ServiceBinderBase ServiceBinder => _binder;

        public void Start()
        {
            // The first pipe instance exists when Start returns, so a client connecting right after finds it.
            NamedPipeServerStream first = CreatePipe();
            Task.Run(() => AcceptLoop(first));
        }

        public void Dispose() => _stop.Cancel();

        private NamedPipeServerStream CreatePipe() =>
            new NamedPipeServerStream(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

        private async Task AcceptLoop(NamedPipeServerStream pipe)
        {
            while (!_stop.IsCancellationRequested)
            {
                try
                {
                    await pipe.WaitForConnectionAsync(_stop.Token);
                }
                catch (OperationCanceledException)
                {
                    pipe.Dispose();
                    return;
                }
                NamedPipeServerStream connected = pipe;
                pipe = CreatePipe();
                _ = Task.Run(() => Serve(connected));
            }
            pipe.Dispose();
        }

        private async Task Serve(NamedPipeServerStream pipe)
        {
            using (pipe)
            {
                try
                {
                    (string method, byte[] request) = PipeFrames.ReadRequest(pipe);
                    int code = (int)StatusCode.OK;
                    string detail = string.Empty;
                    byte[] reply = Array.Empty<byte>();
                    if (_binder.Handlers.TryGetValue(method, out var handler))
                    {
                        try
                        {
                            reply = await handler(request, new PipeServerCallContext(method, _stop.Token));
                        }
                        catch (RpcException ex)
                        {
                            (code, detail) = ((int)ex.StatusCode, ex.Status.Detail);
                        }
                        catch (Exception ex)
                        {
                            (code, detail) = ((int)StatusCode.Unknown, "Exception was thrown by handler. " + ex.Message);
                        }
                    }
                    else
                        (code, detail) = ((int)StatusCode.Unimplemented, "Method " + method + " is not bound on this server.");
                    PipeFrames.WriteResponse(pipe, code, detail, reply);
                    if (OperatingSystem.IsWindows())
                        pipe.WaitForPipeDrain();
                }
                catch (IOException)
                {
                    // The client went away before the call ended (EndOfStreamException is one too).
                }
            }
        }

        private sealed class Binder : ServiceBinderBase
        {
            internal readonly ConcurrentDictionary<string, Func<byte[], ServerCallContext, Task<byte[]>>> Handlers = new();

            public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, UnaryServerMethod<TRequest, TResponse> handler)
            {
                if (handler == null)
                    return;
                Handlers[method.FullName] = async (request, context) =>
                    method.ResponseMarshaller.Serializer(await handler(method.RequestMarshaller.Deserializer(request), context));
            }
        }

        private sealed class PipeServerCallContext : ServerCallContext
        {
            private readonly string _method;
            private readonly CancellationToken _cancellationToken;
            private readonly Metadata _trailers = new Metadata();

            public PipeServerCallContext(string method, CancellationToken cancellationToken)
            {
                _method = method;
                _cancellationToken = cancellationToken;
            }

            protected override string MethodCore => _method;
            protected override string HostCore => string.Empty;
            protected override string PeerCore => "pipe";
            protected override DateTime DeadlineCore => DateTime.MaxValue;
            protected override Metadata RequestHeadersCore => new Metadata();
            protected override CancellationToken CancellationTokenCore => _cancellationToken;
            protected override Metadata ResponseTrailersCore => _trailers;
            protected override Status StatusCore { get; set; }
            protected override WriteOptions? WriteOptionsCore { get; set; }
            protected override AuthContext AuthContextCore => new AuthContext(null, new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<AuthProperty>>());
            protected override ContextPropagationToken CreatePropagationTokenCore(ContextPropagationOptions? options) => throw new NotSupportedException();
            protected override Task WriteResponseHeadersAsyncCore(Metadata responseHeaders) => Task.CompletedTask;
        }
    }
}
