/*
 * Client-side counterpart of the fault mapping interceptor. Each call shape keeps the inner call's
 * headers, status, trailers and dispose, but routes its response through code that catches
 * RpcException and hands it to UnmapRpcException. That method reads the "fault-bin" trailer,
 * deserializes a FaultBase and asks the IFaultMapper for a typed exception. When the trailer is
 * missing or empty, or the deserializer returns null, the RpcException is rethrown as it is.
 */
using Grpc.Core;
using Grpc.Core.Interceptors;
using Morph.AgentContracts.Faults;

namespace Morph.AgentContracts.Grpc.Interceptors;

/// <summary>
/// Client-side gRPC interceptor that deserializes the "fault-bin" trailer
/// and reconstitutes the original exception from a received RpcException.
/// Used alongside <see cref="GrpcFaultMappingInterceptor"/> for round-trip fault serialization.
/// </summary>
public class GrpcFaultUnmappingInterceptor : Interceptor
{
    private readonly IFaultMapper _faultMapper;
    private readonly IFaultSerializer _faultSerializer;

    public GrpcFaultUnmappingInterceptor(
        IFaultMapper? faultMapper = null,
        IFaultSerializer? faultSerializer = null)
    {
        // These defaults match GrpcFaultMappingInterceptor's, so two interceptors built without
        // arguments agree on format and mapping; to get FastLineFaultMapper's transfer exceptions
        // back, that mapper must be passed here.
        _faultMapper = faultMapper ?? FaultMapper.Instance;
        _faultSerializer = faultSerializer ?? ProtobufFaultSerializer.Instance;
    }

    public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(
        TRequest request,
        ClientInterceptorContext<TRequest, TResponse> context,
        AsyncUnaryCallContinuation<TRequest, TResponse> continuation)
    {
        var call = continuation(request, context);
        return new AsyncUnaryCall<TResponse>(
            HandleResponse(call.ResponseAsync),
            call.ResponseHeadersAsync,
            call.GetStatus,
            call.GetTrailers,
            call.Dispose);
    }

    public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(
        ClientInterceptorContext<TRequest, TResponse> context,
        AsyncClientStreamingCallContinuation<TRequest, TResponse> continuation)
    {
        var call = continuation(context);
        return new AsyncClientStreamingCall<TRequest, TResponse>(
            call.RequestStream,
            HandleResponse(call.ResponseAsync),
            call.ResponseHeadersAsync,
            call.GetStatus,
            call.GetTrailers,
            call.Dispose);
    }

    public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(
        TRequest request,
        ClientInterceptorContext<TRequest, TResponse> context,
        AsyncServerStreamingCallContinuation<TRequest, TResponse> continuation)
    {
        var call = continuation(request, context);
        // Streaming calls report errors from MoveNext rather than from a single response task, so
        // the reader is wrapped instead.
        return new AsyncServerStreamingCall<TResponse>(
            new FaultUnmappingStreamReader<TResponse>(call.ResponseStream, this),
            call.ResponseHeadersAsync,
            call.GetStatus,
            call.GetTrailers,
            call.Dispose);
    }

    public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(
        ClientInterceptorContext<TRequest, TResponse> context,
        AsyncDuplexStreamingCallContinuation<TRequest, TResponse> continuation)
    {
        var call = continuation(context);
        return new AsyncDuplexStreamingCall<TRequest, TResponse>(
            call.RequestStream,
            new FaultUnmappingStreamReader<TResponse>(call.ResponseStream, this),
            call.ResponseHeadersAsync,
            call.GetStatus,
            call.GetTrailers,
            call.Dispose);
    }

    /// <summary>
    /// Only RpcException is translated; any other exception type propagates unchanged.
    /// </summary>
    private async Task<TResponse> HandleResponse<TResponse>(Task<TResponse> responseTask)
    {
        try
        {
            return await responseTask;
        }
        catch (RpcException ex)
        {
            // The thrown object is either a newly built typed exception or the same RpcException
            // when no usable fault is attached.
            throw UnmapRpcException(ex);
        }
    }

    private Exception UnmapRpcException(RpcException ex)
    {
        // Check for serialized fault in metadata
        var faultBytes = ex.Trailers?.GetValueBytes("fault-bin");
        // A missing trailers collection or key gives null, and an empty value is treated the same
        // way; in both cases plain gRPC errors surface unchanged.
        if (faultBytes is null || faultBytes.Length == 0)
            return ex; // No fault data, pass through as-is

        // A null result from the deserializer also keeps the original exception. An exception
        // thrown by the deserializer or the mapper is not caught here and replaces the
        // RpcException.
        var fault = _faultSerializer.Deserialize(faultBytes);
        if (fault is null)
            return ex;

        // The mapper decides the concrete type; for example, a GenericFault with code "Timeout"
        // becomes TransferTimeoutException under FastLineFaultMapper.
        return _faultMapper.ToException(fault);
    }

    /// <summary>
    /// Server-streaming reader that converts RpcExceptions to typed exceptions on MoveNext.
    /// </summary>
    private class FaultUnmappingStreamReader<T> : IAsyncStreamReader<T>
    {
        private readonly IAsyncStreamReader<T> _innerReader;
        /// <summary>
        /// Keeps the interceptor so the reader can reuse its mapper and serializer through
        /// UnmapRpcException, a private method that this nested class can reach.
        /// </summary>
        private readonly GrpcFaultUnmappingInterceptor _interceptor;

        public FaultUnmappingStreamReader(IAsyncStreamReader<T> innerReader, GrpcFaultUnmappingInterceptor interceptor)
        {
            _innerReader = innerReader;
            _interceptor = interceptor;
        }

        public T Current => _innerReader.Current;

        public async Task<bool> MoveNext(CancellationToken cancellationToken)
        {
            try
            {
                // An RpcException from any read, including one after some items were received, is
                // converted in the same way as a unary failure.
                return await _innerReader.MoveNext(cancellationToken);
            }
            catch (RpcException ex)
            {
                throw _interceptor.UnmapRpcException(ex);
            }
        }
    }
}
