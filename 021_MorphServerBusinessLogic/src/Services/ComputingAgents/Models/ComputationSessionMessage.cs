namespace Morph.Server.BusinessLogic.Services.ComputingAgents.Models
{
    /// <summary>
    /// A mailbox message about one computation of a space; it is dropped when the computation is
    /// no longer known.
    /// </summary>
    public abstract class ComputationSessionMessage : ComputationMessageBase
    {
        protected ComputationSessionMessage(string spaceName, string computationId)
        {
            SpaceName = spaceName;
            ComputationId = computationId;
        }

        public string SpaceName { get; }

        public string ComputationId { get; }
    }
}
