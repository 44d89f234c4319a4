using Morph.Server.BusinessLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.RealtimeWebhooks
{
    /// <summary>
    /// Queue of requests to start a web hook bound task for the one handler that consumes them.
    /// </summary>
    public interface IWebHookTaskTriggerMailbox : IMailboxServiceBase<StartWebhookBoundTaskRequest>
    {
    }
}
