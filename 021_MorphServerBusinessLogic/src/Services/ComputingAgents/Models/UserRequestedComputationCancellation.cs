/*
 * Message for a user's cancellation of a computation, carrying only the space name and computation
 * id.
 */
namespace Morph.Server.BusinessLogic.Services.ComputingAgents.Models
{
    public class UserRequestedComputationCancellation : ComputationSessionMessage
    {
        public UserRequestedComputationCancellation(string spaceName, string computationId) : base(spaceName, computationId)
        {
        }
    }
}
