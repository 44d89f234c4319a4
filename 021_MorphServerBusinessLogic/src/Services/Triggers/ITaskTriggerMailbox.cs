/*
 * Provides a mailbox of task trigger messages built on the shared mailbox base, and adds Complete.
 */
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.Triggers;

public interface ITaskTriggerMailbox : IMailboxServiceBase<TaskTriggerHandlerMessage>
{
    void Complete();
}
