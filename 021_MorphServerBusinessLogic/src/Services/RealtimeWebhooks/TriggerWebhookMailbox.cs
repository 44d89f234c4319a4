/*
 * Supplies the base mailbox with a bounded channel of trigger-webhook processing requests, holding
 * at most ten at once.
 */
using System.IO.Abstractions;
using System.Threading.Channels;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.RealtimeWebhooks
{
    public sealed class TriggerWebhookMailbox : MailboxServiceBase<ProcessTriggerWebhookRequest>, ITriggerWebhookMailbox
    {
        public TriggerWebhookMailbox(IEventBusPipe<MailboxServiceBase<ProcessTriggerWebhookRequest>> eventBusPipe)
            : base(eventBusPipe)
        {
        }

        protected override Channel<ProcessTriggerWebhookRequest> CreateChannel()
        {
            // When ten requests are waiting, a new write succeeds by discarding the oldest queued
            // one. Many writers may enqueue, but only one reader drains the channel.
            return Channel.CreateBounded<ProcessTriggerWebhookRequest>(new BoundedChannelOptions(10)
            {
                Capacity = 10,
                FullMode = BoundedChannelFullMode.DropOldest,
                SingleReader = true,
                SingleWriter = false,
                AllowSynchronousContinuations = false
            });
        }
    }
}
