/*
 * Supplies a mailbox for webhook task execution handler messages, backed by a bounded channel that
 * the base class obtains through CreateChannel.
 */
using System.Threading.Channels;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.WebHooks;

namespace Morph.Server.BusinessLogic.Services.RealtimeWebhooks;

public sealed class
    WebTaskExecutionHandlerMessageMailbox : MailboxServiceBase<WebTaskExecutionHandlerMessage>,
    IWebTaskExecutionHandlerMessageMailbox
{
    protected override Channel<WebTaskExecutionHandlerMessage> CreateChannel()
    {
        // Holds at most 20 messages; when it is full, a write removes the newest queued message to
        // make room. One reader consumes while many writers may post.
        return Channel.CreateBounded<WebTaskExecutionHandlerMessage>(
            new BoundedChannelOptions(20)
            {
                Capacity = 20,
                FullMode = BoundedChannelFullMode.DropNewest,
                SingleReader = true,
                SingleWriter = false,
                AllowSynchronousContinuations = false,
            });
    }

    public WebTaskExecutionHandlerMessageMailbox(IEventBusPipe<MailboxServiceBase<WebTaskExecutionHandlerMessage>> eventBusPipe)
        : base(eventBusPipe)
    {
    }
}
