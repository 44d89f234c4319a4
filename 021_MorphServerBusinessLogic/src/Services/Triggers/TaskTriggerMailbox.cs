/*
 * Defines the messages a task-trigger mailbox accepts and the channel that carries them. StartTask
 * bundles the initiator, space name, task id and trigger source configuration, and
 * TaskTriggerMailbox gives its base class a bounded channel that holds one message.
 */
namespace Morph.Server.BusinessLogic.Services.Triggers;

using System.Threading.Channels;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;


public class TaskTriggerHandlerMessage
{
    public TaskTriggerHandlerMessage() { }
    
    public class StartTask : TaskTriggerHandlerMessage
    {
        public InitiatorContext InitiatorContext { get; }
        public string SpaceName { get; }
        public Guid TaskId { get; }
        public TriggerSourceConfiguration TriggerSourceConfiguration { get; }
    
        public StartTask(InitiatorContext initiatorContext, string spaceName, Guid taskId, TriggerSourceConfiguration triggerSourceConfiguration)
        {
            // A null reference argument throws at construction, so every StartTask carries all
            // three references; TaskId is a value type and is not checked.
            this.InitiatorContext = initiatorContext ?? throw new ArgumentNullException(nameof(initiatorContext));
            this.SpaceName = spaceName ?? throw new ArgumentNullException(nameof(spaceName));
            this.TaskId = taskId;
            this.TriggerSourceConfiguration = triggerSourceConfiguration ?? throw new ArgumentNullException(nameof(triggerSourceConfiguration));
        }
    }
}

public sealed class TaskTriggerMailbox(IEventBusPipe<MailboxServiceBase<TaskTriggerHandlerMessage>> eventBusPipe) : MailboxServiceBase<TaskTriggerHandlerMessage>(eventBusPipe), ITaskTriggerMailbox
{
    protected override Channel<TaskTriggerHandlerMessage> CreateChannel()
    {
        // The initializer's Capacity = 1 replaces the constructor's 2. With DropOldest, a write
        // while a message waits discards the waiting one, so only the newest trigger survives;
        // many writers may post, one reader drains.
        var options = new BoundedChannelOptions(2)
        {
            Capacity = 1,
            FullMode = BoundedChannelFullMode.DropOldest,
            SingleReader = true,
            SingleWriter = false,
            AllowSynchronousContinuations = false
        };

        return Channel.CreateBounded<TaskTriggerHandlerMessage>(options);
    }
}
