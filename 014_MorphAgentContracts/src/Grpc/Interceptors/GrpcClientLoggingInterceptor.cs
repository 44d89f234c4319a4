/*
 * Wraps every outgoing client gRPC call so that its completion or failure is logged at debug level
 * with the elapsed milliseconds. Each of the four call shapes pushes service, method and
 * correlation properties onto the Serilog LogContext, starts a stopwatch and then starts the real
 * call. Unary and client-streaming calls send their response task through WrapResponseAsync, while
 * server and duplex streams wrap the response reader in LoggingStreamReader. The stopwatch is
 * shared between the setup code and whichever wrapper stops it. Services in NoLogServices are
 * still timed but never logged.
 */
using System.Diagnostics;
using Grpc.Core;
using Grpc.Core.Interceptors;
using Serilog.Context;
using Morph.CSContracts.Logging;

namespace Morph.AgentContracts.Grpc.Interceptors;

/// <summary>
/// Client-side gRPC interceptor that logs outgoing calls with timing information.
/// </summary>
public class GrpcClientLoggingInterceptor : Interceptor
{
    /// <summary>
    /// These property names are pushed here and again by LoggingStreamReader, so stream logs carry
    /// the same keys.
    /// </summary>
    private const string GrpcServiceProperty = "grpc-service";
    private const string GrpcMethodProperty = "grpc-method";
    private const string GrpcCorrelationProperty = "grpc-correlation";

    // Services that should not be logged to avoid feedback loops
    private static readonly HashSet<string> NoLogServices = new(StringComparer.OrdinalIgnoreCase)
    {
        "IAgentLogEventReceiverRPCController",
        "IAgentDispatcherRPCController"
    };

    /// <summary>
    /// Compares against the short service name that ExtractCallInfo produces, ignoring case, so a
    /// fully qualified name would not match.
    /// </summary>
    private static bool ShouldSkipLogging(string serviceName)
    {
        return NoLogServices.Contains(serviceName);
    }

    public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(
        TRequest request,
        ClientInterceptorContext<TRequest, TResponse> context,
        AsyncUnaryCallContinuation<TRequest, TResponse> continuation)
    {
        var (serviceName, methodName, correlationId) = ExtractCallInfo(context.Method);

        // The properties are popped as soon as the wrapped call object is returned, so these
        // blocks cover only the call's startup.
        using (LogContext.PushProperty(GrpcServiceProperty, serviceName))
        using (LogContext.PushProperty(GrpcMethodProperty, methodName))
        using (LogContext.PushProperty(GrpcCorrelationProperty, correlationId))
        {
            // Timing starts before the continuation, so call setup is included; the wrapper stops
            // the stopwatch later, not this method.
            var stopwatch = Stopwatch.StartNew();
            var call = continuation(request, context);

            // Only the response task is replaced; headers, status, trailers and dispose are handed
            // through from the inner call unchanged.
            return new AsyncUnaryCall<TResponse>(
                WrapResponseAsync(call.ResponseAsync, stopwatch, serviceName, methodName),
                call.ResponseHeadersAsync,
                call.GetStatus,
                call.GetTrailers,
                call.Dispose);
        }
    }

    public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(
        ClientInterceptorContext<TRequest, TResponse> context,
        AsyncClientStreamingCallContinuation<TRequest, TResponse> continuation)
    {
        var (serviceName, methodName, correlationId) = ExtractCallInfo(context.Method);

        using (LogContext.PushProperty(GrpcServiceProperty, serviceName))
        using (LogContext.PushProperty(GrpcMethodProperty, methodName))
        using (LogContext.PushProperty(GrpcCorrelationProperty, correlationId))
        {
            var stopwatch = Stopwatch.StartNew();
            var call = continuation(context);

            // The request stream is passed through untouched, so timing ends when the single
            // response completes or fails, not when the client finishes writing.
            return new AsyncClientStreamingCall<TRequest, TResponse>(
                call.RequestStream,
                WrapResponseAsync(call.ResponseAsync, stopwatch, serviceName, methodName),
                call.ResponseHeadersAsync,
                call.GetStatus,
                call.GetTrailers,
                call.Dispose);
        }
    }

    public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(
        TRequest request,
        ClientInterceptorContext<TRequest, TResponse> context,
        AsyncServerStreamingCallContinuation<TRequest, TResponse> continuation)
    {
        var (serviceName, methodName, correlationId) = ExtractCallInfo(context.Method);

        using (LogContext.PushProperty(GrpcServiceProperty, serviceName))
        using (LogContext.PushProperty(GrpcMethodProperty, methodName))
        using (LogContext.PushProperty(GrpcCorrelationProperty, correlationId))
        {
            var stopwatch = Stopwatch.StartNew();
            var call = continuation(request, context);

            // For streams the stopwatch goes to the reader, which stops it at end of stream or on
            // failure; a stream the consumer abandons before its end is never logged.
            return new AsyncServerStreamingCall<TResponse>(
                new LoggingStreamReader<TResponse>(call.ResponseStream, stopwatch, serviceName, methodName, correlationId),
                call.ResponseHeadersAsync,
                call.GetStatus,
                call.GetTrailers,
                call.Dispose);
        }
    }

    public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(
        ClientInterceptorContext<TRequest, TResponse> context,
        AsyncDuplexStreamingCallContinuation<TRequest, TResponse> continuation)
    {
        var (serviceName, methodName, correlationId) = ExtractCallInfo(context.Method);

        using (LogContext.PushProperty(GrpcServiceProperty, serviceName))
        using (LogContext.PushProperty(GrpcMethodProperty, methodName))
        using (LogContext.PushProperty(GrpcCorrelationProperty, correlationId))
        {
            var stopwatch = Stopwatch.StartNew();
            var call = continuation(context);

            // Only the response side is wrapped, so duplex timing runs until the server's stream
            // ends, whenever the requests were completed.
            return new AsyncDuplexStreamingCall<TRequest, TResponse>(
                call.RequestStream,
                new LoggingStreamReader<TResponse>(call.ResponseStream, stopwatch, serviceName, methodName, correlationId),
                call.ResponseHeadersAsync,
                call.GetStatus,
                call.GetTrailers,
                call.Dispose);
        }
    }

    private static (string ServiceName, string MethodName, string CorrelationId) ExtractCallInfo<TRequest, TResponse>(
        Method<TRequest, TResponse> method)
    {
        // Extract service name from full name like "Morph.Providers.Agent.Grpc.IAgentRPCController"
        var serviceName = method.ServiceName;
        // LastIndexOf returns -1 when there is no dot, which keeps the name whole; for "A.B.Svc"
        // it returns 3, leaving "Svc".
        var lastDotIndex = serviceName.LastIndexOf('.');
        if (lastDotIndex >= 0)
        {
            serviceName = serviceName.Substring(lastDotIndex + 1);
        }

        var methodName = method.Name;
        var correlationId = Guid.Empty.ToString();

        return (serviceName, methodName, correlationId);
    }

    /// <summary>
    /// Awaits the real response, stops the shared stopwatch and logs success or failure unless the
    /// service is excluded. It then returns the result or rethrows.
    /// </summary>
    private static async Task<TResponse> WrapResponseAsync<TResponse>(
        Task<TResponse> responseTask,
        Stopwatch stopwatch,
        string serviceName,
        string methodName)
    {
        try
        {
            var response = await responseTask;
            // Stopped before logging, so the logged duration does not include the logging work.
            stopwatch.Stop();

            // Skip logging for specific services
            if (!ShouldSkipLogging(serviceName))
            {
                Loggers.WebConsole.Debug(
                    "gRPC call completed: {Service}.{Method} took {Duration}ms",
                    serviceName, methodName, stopwatch.ElapsedMilliseconds);
            }

            return response;
        }
        catch (Exception ex)
        {
            stopwatch.Stop();

            // Skip logging for specific services
            if (!ShouldSkipLogging(serviceName))
            {
                Loggers.WebConsole.Debug(ex,
                    "gRPC call failed: {Service}.{Method} took {Duration}ms - {ExceptionType}",
                    serviceName, methodName, stopwatch.ElapsedMilliseconds, ex.GetType().Name);
            }

            // A bare throw keeps the original exception object and its stack, so callers see the
            // same failure as without the interceptor.
            throw;
        }
    }

    /// <summary>
    /// Decorates a response stream reader: it counts the items read and, when a read returns false
    /// or throws, stops the call's stopwatch and logs the count and duration.
    /// </summary>
    private class LoggingStreamReader<T> : IAsyncStreamReader<T>
    {
        private readonly IAsyncStreamReader<T> _innerReader;
        private readonly Stopwatch _stopwatch;
        private readonly string _serviceName;
        private readonly string _methodName;
        private readonly string _correlationId;
        /// <summary>
        /// Counts the MoveNext calls that returned true; for example, three items followed by false
        /// logs "streamed 3 items".
        /// </summary>
        private int _itemCount;

        public LoggingStreamReader(IAsyncStreamReader<T> innerReader, Stopwatch stopwatch, string serviceName, string methodName, string correlationId)
        {
            _innerReader = innerReader;
            _stopwatch = stopwatch;
            _serviceName = serviceName;
            _methodName = methodName;
            _correlationId = correlationId;
            _itemCount = 0;
        }

        /// <summary>
        /// Passed straight through, and meaningful only after MoveNext has returned true.
        /// </summary>
        public T Current => _innerReader.Current;

        public async Task<bool> MoveNext(CancellationToken cancellationToken)
        {
            // Pushed again on every read, because the interceptor's own pushes were popped before
            // the consumer started reading.
            using (LogContext.PushProperty(GrpcServiceProperty, _serviceName))
            using (LogContext.PushProperty(GrpcMethodProperty, _methodName))
            using (LogContext.PushProperty(GrpcCorrelationProperty, _correlationId))
            {
                try
                {
                    var hasNext = await _innerReader.MoveNext(cancellationToken);
                    if (hasNext)
                    {
                        _itemCount++;
                    }
                    else
                    {
                        // End of stream
                        _stopwatch.Stop();

                        // Skip logging for specific services
                        if (!ShouldSkipLogging(_serviceName))
                        {
                            Loggers.WebConsole.Debug(
                                "gRPC streaming call completed: {Service}.{Method} streamed {ItemCount} items in {Duration}ms",
                                _serviceName, _methodName, _itemCount, _stopwatch.ElapsedMilliseconds);
                        }
                    }

                    return hasNext;
                }
                catch (Exception ex)
                {
                    // A failure partway through stops timing and logs how many items arrived
                    // before it; the exception is then rethrown unchanged.
                    _stopwatch.Stop();

                    // Skip logging for specific services
                    if (!ShouldSkipLogging(_serviceName))
                    {
                        Loggers.WebConsole.Debug(ex,
                            "gRPC streaming call failed: {Service}.{Method} streamed {ItemCount} items before failure at {Duration}ms - {ExceptionType}",
                            _serviceName, _methodName, _itemCount, _stopwatch.ElapsedMilliseconds, ex.GetType().Name);
                    }

                    throw;
                }
            }
        }
    }
}
