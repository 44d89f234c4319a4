/*
 * Enqueues task trigger messages asynchronously, and can be destroyed synchronously.
 */
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.Triggers;

public interface ITaskTriggeringHandler
{
    ValueTask EnqueueMessageAsync(TaskTriggerHandlerMessage message);
    void Destroy();
}
