using System.Reflection;

namespace Morph.AgentContracts.FastLine.Server;

/// <summary>
/// Routes each incoming stream to the handler registered for its operation type (the <see cref="FastLineOperationAttribute"/>
/// of the handler class, matched against <see cref="StreamMetadata.OperationType"/>). Its two methods fit
/// <see cref="FastLineServer.OnUpload"/> and <see cref="FastLineServer.OnDownloadRequest"/>.
/// </summary>
public sealed class FastLineHandlerRouter
{
    private readonly Dictionary<string, IFastLineUploadHandler> _uploadHandlers;
    private readonly Dictionary<string, IFastLineDownloadHandler> _downloadHandlers;

    public FastLineHandlerRouter(
        IEnumerable<IFastLineUploadHandler> uploadHandlers,
        IEnumerable<IFastLineDownloadHandler> downloadHandlers)
    {
        _uploadHandlers = ByOperationType(uploadHandlers ?? throw new ArgumentNullException(nameof(uploadHandlers)));
        _downloadHandlers = ByOperationType(downloadHandlers ?? throw new ArgumentNullException(nameof(downloadHandlers)));
    }

    public IReadOnlyCollection<string> UploadOperationTypes => _uploadHandlers.Keys;

    public IReadOnlyCollection<string> DownloadOperationTypes => _downloadHandlers.Keys;

    public Task<UploadResponse> HandleUploadAsync(
        StreamMetadata metadata, byte[] requestPayload, Stream dataStream, FastLineConnectionContext context, CancellationToken ct)
    {
        var operationType = metadata?.OperationType;
        if (operationType is null || !_uploadHandlers.TryGetValue(operationType, out var handler))
            throw new NotSupportedException($"No FastLine upload handler for operation '{operationType}'");

        return handler.HandleAsync(metadata!, requestPayload, dataStream, context, ct);
    }

    public Task<DownloadResponse> HandleDownloadRequestAsync(
        StreamMetadata metadata, byte[] requestPayload, FastLineConnectionContext context, CancellationToken ct)
    {
        var operationType = metadata?.OperationType;
        if (operationType is null || !_downloadHandlers.TryGetValue(operationType, out var handler))
            throw new NotSupportedException($"No FastLine download handler for operation '{operationType}'");

        return handler.HandleAsync(metadata!, requestPayload, context, ct);
    }

    private static Dictionary<string, T> ByOperationType<T>(IEnumerable<T> handlers) where T : class
    {
        var result = new Dictionary<string, T>(StringComparer.Ordinal);
        foreach (var handler in handlers)
        {
            var operationType = handler.GetType().GetCustomAttribute<FastLineOperationAttribute>()?.OperationType
                ?? throw new InvalidOperationException($"FastLine handler {handler.GetType().Name} has no {nameof(FastLineOperationAttribute)}");
            if (!result.TryAdd(operationType, handler))
                throw new InvalidOperationException($"Two FastLine handlers serve operation '{operationType}': {result[operationType].GetType().Name} and {handler.GetType().Name}");
        }

        return result;
    }
}
