/*
 * Subscribes an asynchronous handler to changes of one file path in a named space, and returns an
 * IDisposable as the subscription handle.
 */
namespace Morph.Server.BusinessLogic.Services.FileMonitorService;

public interface IFileMonitorService
{
    Task<IDisposable> SubscribeToFileChangesAsync(string spaceName, string filePath, 
        Func<VirtualFileChangesSubscription, Task> onFileModifiedHandler, CancellationToken token = default);
}
