namespace Morph.AgentContracts.FastLine;

/// <summary>
/// Hooks into the life of a FastLine connection. The server calls interceptors in ascending <see cref="Order"/>;
/// an interceptor implements only the callbacks it needs.
/// </summary>
public interface IFastLineInterceptor
{
    int Order { get; }

    ValueTask OnConnectedAsync(FastLineConnectionContext context, CancellationToken ct) => ValueTask.CompletedTask;

    /// <summary>
    /// Called once the fixed part of the first frame (token, stream id, flags) is read, before the payload;
    /// false refuses the connection.
    /// </summary>
    ValueTask<bool> OnHeaderFixedReceivedAsync(FastLineConnectionContext context, CancellationToken ct) => ValueTask.FromResult(true);

    ValueTask OnTransferStartingAsync(FastLineConnectionContext context, CancellationToken ct) => ValueTask.CompletedTask;

    ValueTask OnDataSendingAsync(FastLineConnectionContext context, ReadOnlyMemory<byte> data, CancellationToken ct) => ValueTask.CompletedTask;

    ValueTask OnErrorAsync(FastLineConnectionContext context, Exception exception, CancellationToken ct) => ValueTask.CompletedTask;

    ValueTask OnCompletedAsync(FastLineConnectionContext context, StreamTransferResult result, CancellationToken ct) => ValueTask.CompletedTask;
}
