using System.Threading.Channels;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.RealtimeWebhooks
{
    public sealed class WebHookTaskTriggerMailbox : MailboxServiceBase<StartWebhookBoundTaskRequest>, IWebHookTaskTriggerMailbox
    {
        public WebHookTaskTriggerMailbox(IEventBusPipe<MailboxServiceBase<StartWebhookBoundTaskRequest>> eventBusPipe)
            : base(eventBusPipe)
        {
        }

        protected override Channel<StartWebhookBoundTaskRequest> CreateChannel()
        {
            // Holds one request; writing while one waits drops the waiting one, so later requests
            // replace earlier ones and the newest is always kept. Capacity 1 overrides the 2
            // passed to the constructor.
            return Channel.CreateBounded<StartWebhookBoundTaskRequest>(new BoundedChannelOptions (2)
            {
                Capacity = 1, // with BoundedChannelFullMode.DropOldest will drop requests even if ther are not more that  BoundedChannelFullMode
                FullMode = BoundedChannelFullMode.DropOldest, // Data is lost, but DropOldest <==> DropWrite even in the good case  
                SingleReader = true, // one IWebHookTaskTriggerHandler                                                              
                SingleWriter = false, // many IWebhookCallHandler,                                                                  
                AllowSynchronousContinuations = false // Performance and thread safety
            });
        }
    }
}
