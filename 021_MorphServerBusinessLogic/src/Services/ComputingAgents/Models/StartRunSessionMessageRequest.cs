using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents.Models
{
    /// <summary>
    /// Asks the mailbox to start the run session of a computation on a computing agent, once its uploads
    /// (if any) are in place.
    /// </summary>
    public class StartRunSessionMessageRequest : ComputationMessageBase
    {
        public enum ReasonType
        {
            NormalStart
        }

        public StartRunSessionMessageRequest(Computation computation, ReasonType reason)
        {
            Computation = computation;
            Reason = reason;
        }

        public Computation Computation { get; }

        public ReasonType Reason { get; }
    }
}
