/*
 * Processes start-task trigger messages, and destroys what it holds either for a whole space or
 * for one task id within that space.
 */
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.Triggers;

public interface IBoundedTriggerTaskExecutor
{
    ValueTask ProcessAsync(TaskTriggerHandlerMessage.StartTask startTaskRequest);

    ValueTask DestroyAsync(string spaceName);
    ValueTask DestroyAsync(string spaceName, Guid taskId);
    
}
