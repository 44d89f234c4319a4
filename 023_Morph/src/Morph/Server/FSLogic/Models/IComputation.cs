using Morph.Server.FSLogic;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Shared interface for computations performed on the server
    /// </summary>
    public interface IComputation : IHasInitiatorContext
    {
        /// <summary>
        /// Also exposes InitiatorContext through IHasInitiatorContext.
        /// </summary>
        ComputationType ComputationType { get; }
        string ComputationId { get; }
    }
}
