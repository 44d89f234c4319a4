using Morph.Server.BusinessLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.RealtimeWebhooks
{
    /// <summary>
    /// Queue of trigger web hook requests for the one handler that consumes them.
    /// </summary>
    public interface ITriggerWebhookMailbox : IMailboxServiceBase<ProcessTriggerWebhookRequest>
    {
    }
}
