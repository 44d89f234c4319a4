/*
 * Server-side interceptor that turns any exception escaping a handler into an RpcException
 * carrying a serialized fault. Every handler shape wraps its continuation in try/catch and passes
 * what it catches to MapExceptionToRpcException. That method maps the exception to a FaultBase
 * with the IFaultMapper, serializes it with the IFaultSerializer into a "fault-bin" trailer, and
 * picks a status code from the fault's type and code.
 */
using System;
using Grpc.Core;
using Grpc.Core.Interceptors;
using Morph.AgentContracts.Faults;

namespace Morph.AgentContracts.Grpc.Interceptors;

public class GrpcFaultMappingInterceptor : Interceptor
{
    private readonly IFaultMapper _faultMapper;
    private readonly IFaultSerializer _faultSerializer;

    public GrpcFaultMappingInterceptor(
        IFaultMapper? faultMapper = null,
        IFaultSerializer? faultSerializer = null)
    {
        // Null arguments fall back to the shared default mapper and protobuf serializer, so the
        // interceptor can be built with no arguments.
        _faultMapper = faultMapper ?? FaultMapper.Instance;
        _faultSerializer = faultSerializer ?? ProtobufFaultSerializer.Instance;
    }

    public override async Task<TResponse> UnaryServerHandler<TRequest, TResponse>(
        TRequest request,
        ServerCallContext context,
        UnaryServerMethod<TRequest, TResponse> continuation)
    {
        try
        {
            // Awaiting inside the try is needed so that exceptions from the asynchronous part of
            // the handler are caught, not only those thrown synchronously.
            return await continuation(request, context);
        }
        catch (Exception ex)
        {
            throw MapExceptionToRpcException(ex);
        }
    }

    public override async Task<TResponse> ClientStreamingServerHandler<TRequest, TResponse>(
        IAsyncStreamReader<TRequest> requestStream,
        ServerCallContext context,
        ClientStreamingServerMethod<TRequest, TResponse> continuation)
    {
        try
        {
            return await continuation(requestStream, context);
        }
        catch (Exception ex)
        {
            throw MapExceptionToRpcException(ex);
        }
    }

    public override async Task ServerStreamingServerHandler<TRequest, TResponse>(
        TRequest request,
        IServerStreamWriter<TResponse> responseStream,
        ServerCallContext context,
        ServerStreamingServerMethod<TRequest, TResponse> continuation)
    {
        try
        {
            await continuation(request, responseStream, context);
        }
        catch (Exception ex)
        {
            throw MapExceptionToRpcException(ex);
        }
    }

    public override async Task DuplexStreamingServerHandler<TRequest, TResponse>(
        IAsyncStreamReader<TRequest> requestStream,
        IServerStreamWriter<TResponse> responseStream,
        ServerCallContext context,
        DuplexStreamingServerMethod<TRequest, TResponse> continuation)
    {
        try
        {
            await continuation(requestStream, responseStream, context);
        }
        catch (Exception ex)
        {
            throw MapExceptionToRpcException(ex);
        }
    }

    private RpcException MapExceptionToRpcException(Exception ex)
    {
        // If it's already an RpcException, pass it through
        if (ex is RpcException rpcEx)
        {
            // Returned unchanged, so a handler that chose its own status and trailers keeps them
            // and no fault trailer is added.
            return rpcEx;
        }

        // gRPC treats metadata keys ending in "-bin" as binary, which lets the raw serialized
        // bytes travel as a trailer under the key the client interceptor reads. The status detail
        // is the exception message, or empty when it is null.
        try
        {
            // Map the exception to a FaultBase
            var fault = _faultMapper.ToFault(ex);

            // Serialize the fault to bytes
            var faultBytes = _faultSerializer.Serialize(fault);

            // Create gRPC metadata with the serialized fault
            var trailers = new Metadata
            {
                { "fault-bin", faultBytes }
            };

            // Create and return RpcException with fault metadata
            return new RpcException(
                new Status(GetStatusCode(fault), ex.Message ?? ""),
                trailers);
        }
        catch
        {
            // Fallback: if fault mapping fails, create generic fault
            var genericFault = new GenericFault(ex.Message ?? "Internal error", "Generic");
            // Reached when the mapper or serializer throws; the exception is then described by a
            // GenericFault with code "Generic" and status Internal.
            var faultBytes = _faultSerializer.Serialize(genericFault);

            var trailers = new Metadata
            {
                { "fault-bin", faultBytes }
            };

            return new RpcException(
                new Status(StatusCode.Internal, ex.Message ?? "Internal error"),
                trailers);
        }
    }

    /// <summary>
    /// Picks the status from the fault's subtype and code string. For example, a FileOperationFault
    /// with code "FileNotFoundException" gives NotFound and a GenericFault with
    /// "AuthenticationFailed" gives Unauthenticated. Codes not listed, such as
    /// FastLineFaultMapper's "Timeout" and "ProtocolError", and unknown subtypes give Internal.
    /// </summary>
    private static StatusCode GetStatusCode(FaultBase fault)
    {
        return fault switch
        {
            FileOperationFault fileFault => fileFault.FileOperationFaultCode switch
            {
                nameof(FileNotFoundException) => StatusCode.NotFound,
                nameof(DirectoryNotFoundException) => StatusCode.NotFound,
                nameof(UnauthorizedAccessException) => StatusCode.PermissionDenied,
                "DirectoryAlreadyExists" => StatusCode.AlreadyExists,
                "FileExistsException" => StatusCode.AlreadyExists,
                _ => StatusCode.Internal
            },
            GenericFault genericFault => genericFault.OperationFaultCode switch
            {
                "OperationCancelled" => StatusCode.Cancelled,
                "AuthenticationFailed" => StatusCode.Unauthenticated,
                _ => StatusCode.Internal
            },
            _ => StatusCode.Internal
        };
    }
}
