// Stand-in for the GrpcDotNetNamedPipes package (gRPC over named pipes), which NuGet does not serve: written from
// its callers (010 Morph/LauncherClient.cs). A gRPC channel whose unary calls each connect to the server's pipe,
// send the method name and the serialized request, and read back the status and the serialized reply.
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;

namespace GrpcDotNetNamedPipes
{
    public class NamedPipeChannel : ChannelBase
    {
        /// <summary>How long a call waits for the server to take the connection when it has no deadline.</summary>
        private static readonly TimeSpan DefaultConnectTimeout = TimeSpan.FromSeconds(5);

        private readonly string _pipeName;

        public NamedPipeChannel(string serverName, string pipeName) : base(serverName + "/" + pipeName)
        {
            _pipeName = PipeFrames.PipeName(serverName, pipeName);
        }

        public override CallInvoker CreateCallInvoker() => new PipeCallInvoker(this);

        private TResponse Call<TRequest, TResponse>(Method<TRequest, TResponse> method, CallOptions options, TRequest request)
            where TRequest : class where TResponse : class
        {
            TimeSpan timeout = options.Deadline is DateTime deadline && deadline != DateTime.MaxValue
                ? deadline.ToUniversalTime() - DateTime.UtcNow
                : DefaultConnectTimeout;
            using var pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                pipe.ConnectAsync((int)Math.Max(0, timeout.TotalMilliseconds), options.CancellationToken).GetAwaiter().GetResult();
            }
            catch (Exception ex) when (ex is TimeoutException || ex is IOException)
            {
                throw new RpcException(new Status(StatusCode.Unavailable, "No server listens on pipe " + _pipeName + ".", ex));
            }
            PipeFrames.WriteRequest(pipe, method.FullName, method.RequestMarshaller.Serializer(request));
            (int statusCode, string detail, byte[] payload) = PipeFrames.ReadResponse(pipe);
            if (statusCode != (int)StatusCode.OK)
                throw new RpcException(new Status((StatusCode)statusCode, detail));
            return method.ResponseMarshaller.Deserializer(payload);
        }

        private sealed class PipeCallInvoker : CallInvoker
        {
            private readonly NamedPipeChannel _channel;

            public PipeCallInvoker(NamedPipeChannel channel) => _channel = channel;

            public override TResponse BlockingUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
                => _channel.Call(method, options, request);

            public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
            {
                Task<TResponse> response = Task.Run(() => _channel.Call(method, options, request));
                return new AsyncUnaryCall<TResponse>(response, Task.FromResult(new Metadata()),
                    () => response.IsCompletedSuccessfully ? Status.DefaultSuccess : (response.Exception?.InnerException as RpcException)?.Status ?? new Status(StatusCode.Unknown, string.Empty),
                    () => new Metadata(), () => { });
            }

            public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
                => throw new RpcException(new Status(StatusCode.Unimplemented, "Only unary calls go over the pipe."));

            public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options)
                => throw new RpcException(new Status(StatusCode.Unimplemented, "Only unary calls go over the pipe."));

            public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options)
                => throw new RpcException(new Status(StatusCode.Unimplemented, "Only unary calls go over the pipe."));
        }
    }
}
