using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents.Models
{
    /// <summary>
    /// A user asked to cancel a running computation of a space, or to dismiss a finished one.
    /// </summary>
    public class UserRequestedComputationCancellationOrDismiss : ComputationSessionMessage
    {
        public UserRequestedComputationCancellationOrDismiss(string spaceName, string computationId,
            InitiatorContext initiatorContext, IServerSpace serverSpace)
            : base(spaceName, computationId)
        {
            InitiatorContext = initiatorContext;
            ServerSpace = serverSpace;
        }

        public InitiatorContext InitiatorContext { get; }

        public IServerSpace ServerSpace { get; }
    }
}
