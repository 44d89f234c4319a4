using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.ComputationServices
{
    /// <summary>
    /// Unbounded queue of computation messages with one consumer, on the shared mailbox base.
    /// </summary>
    public sealed class ComputationsMailboxService : MailboxServiceBase<ComputationMessageBase>, IComputationsMailboxService
    {
        public ComputationsMailboxService(IEventBusPipe<MailboxServiceBase<ComputationMessageBase>> eventBusPipe)
            : base(eventBusPipe)
        {
        }
    }
}
