using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.FileUploads;

/// <summary>
/// Contains a task for a long-running job that processes uploads in the background until they are consumed by the webtask execution.
/// The task is cancellable by requesting cancellation (similar to a dispose) or aborting with a reason (similar to an fail exception).
/// Also contains supplemental information on the upload process and of the linked webtask execution.
/// </summary>
public class UploadFlowTask {
    public Computation Computation { get; }
    public IServerSpace Space { get; }
    public string UploadId => Computation.UploadContextId;
    
    private readonly CancellationTokenSource _cancellationSource = new();
    private string? _pendingAbortReason;
    public CancellationToken Cancellation => _cancellationSource.Token;
    public Task Completion { get; private set; } = Task.FromException(new System.InvalidOperationException("Not initialized"));

    private UploadFlowTask(Computation computation, IServerSpace space) {
        Computation = computation;
        Space = space;
    }
    
    /// <summary>
    /// AwaitableTask support, so you don't need to specify .Completion in the awaits.
    /// </summary>
    public TaskAwaiter GetAwaiter() {
        return Completion.GetAwaiter();
    }

    public static UploadFlowTask LaunchBackground(
        System.Func<UploadFlowTask, Task> uploadFlowCore,
        Computation computation,
        IServerSpace space
    ) {
        UploadFlowTask container = new UploadFlowTask(computation, space);
        
        container.Completion = Task.Run(async () => {
            try {
                await uploadFlowCore(container);
            }
            catch (System.OperationCanceledException) when (container._cancellationSource.IsCancellationRequested) {
                // If we have a pending abort reason, throw it as a normal exception
                if (container._pendingAbortReason != null) {
                    throw new System.Exception(container._pendingAbortReason);
                }
                // Otherwise, it's a normal cancellation - don't throw
            }
        });

        return container;
    }

    /// <summary>
    /// Requests that the whole upload flow (like orphaned preprocessing) stops completely without throwing as expected.
    /// </summary>
    public void Cancel() {
        _cancellationSource.Cancel();
    }

    /// <summary>
    /// Requests that the whole upload flow (like orphaned preprocessing) stops completely and communicates the specified failure reason.
    /// </summary>
    public void TryAbort(string reason) {
        // Only set the reason if one isn't already set to avoid overwriting valid failure reasons
        if (_pendingAbortReason == null)
        {
            _pendingAbortReason = reason;
        }

        _cancellationSource?.Cancel();
    }
}
