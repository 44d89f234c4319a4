/*
 * Builds a gRPC channel whose HTTP/2 connections run over a named pipe on the local machine
 * instead of TCP. The connect callback of a SocketsHttpHandler opens the pipe for each new
 * connection. The channel is given ownership of that handler and disposes it.
 */
using System.IO.Pipes;
using Grpc.Net.Client;

namespace Morph.AgentContracts.Grpc.Channels;

/// <summary>
/// Factory for creating gRPC channels that communicate over named pipes.
/// </summary>
public class NamedPipeGrpcChannelFactory
{
    public GrpcChannel CreateChannel(string pipeName, GrpcChannelOptions? options = null)
    {
        var handler = new SocketsHttpHandler
        {
            ConnectCallback = async (context, cancellationToken) =>
            {
                var pipeClient = new NamedPipeClientStream(
                    serverName: ".",
                    pipeName: pipeName,
                    direction: PipeDirection.InOut,
                    options: PipeOptions.Asynchronous);

                try
                {
                    // Waits at most 5000 ms for the pipe server; on a timeout, cancellation or
                    // other failure the stream is disposed and the exception is rethrown.
                    await pipeClient.ConnectAsync(5000, cancellationToken);
                    return pipeClient;
                }
                catch
                {
                    pipeClient.Dispose();
                    throw;
                }
            },
            // Enable connection pooling
            PooledConnectionIdleTimeout = TimeSpan.FromMinutes(5),
            KeepAlivePingDelay = TimeSpan.FromSeconds(30),
            KeepAlivePingTimeout = TimeSpan.FromSeconds(30),
            EnableMultipleHttp2Connections = true,
            InitialHttp2StreamWindowSize = 4 * 1024 * 1024 // 4MB for better performance
        };

        // An options object passed in by the caller is changed in place: its HttpHandler and
        // DisposeHttpClient are overwritten.
        options ??= new GrpcChannelOptions();
        options.HttpHandler = handler;
        options.DisposeHttpClient = true;

        // The host in this address only fills the HTTP request, because the connect callback never
        // reads the endpoint and always dials the pipe.
        return GrpcChannel.ForAddress("http://localhost", options);
    }
}
