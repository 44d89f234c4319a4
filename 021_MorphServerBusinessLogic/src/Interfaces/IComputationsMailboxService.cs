using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;

namespace Morph.Server.BusinessLogic.Interfaces
{
    /// <summary>
    /// The queue of computation messages (start requests, run session reports, agent events) that the
    /// computation mailbox processing service consumes.
    /// </summary>
    public interface IComputationsMailboxService : IMailboxServiceBase<ComputationMessageBase>
    {
    }
}
