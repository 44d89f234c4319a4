using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.WebHooks;

namespace Morph.Server.BusinessLogic.Services.RealtimeWebhooks
{
    /// <summary>
    /// Queue of the messages of one gateway web task execution (its requests, status texts and finished computations)
    /// for the execution handler that consumes them.
    /// </summary>
    public interface IWebTaskExecutionHandlerMessageMailbox : IMailboxServiceBase<WebTaskExecutionHandlerMessage>
    {
    }
}
