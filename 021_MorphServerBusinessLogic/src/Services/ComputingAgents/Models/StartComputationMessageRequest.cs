using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents.Models
{
    /// <summary>
    /// Asks the mailbox to start an enqueued computation: the first start, or a start again after a failed
    /// attempt.
    /// </summary>
    public class StartComputationMessageRequest : ComputationMessageBase
    {
        public enum ReasonType
        {
            NormalStart,
            Retrying
        }

        public StartComputationMessageRequest(Computation computation, ReasonType reason)
        {
            Computation = computation;
            Reason = reason;
        }

        public Computation Computation { get; }

        public ReasonType Reason { get; }
    }
}
