using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The context of an initiator as a computation's run uses it: the same initiator, stamped with the
    /// computation it acts for (the initiator context resolver of the agents' requests gives it so).
    /// </summary>
    public partial class InitiatorContext
    {
        /// <summary>
        /// The computation this context acts for; None for a context not resolved for a computation.
        /// </summary>
        public FSharpOption<string> ForComputationId { get; private set; } = FSharpOption<string>.None;

        /// <summary>
        /// A copy of this context stamped with the computation it acts for.
        /// </summary>
        public InitiatorContext CreateWithForComputationId(string computationId) =>
            new InitiatorContext(initiator, initiatorAuthentication, clientDetails, userIdentity, claimsPrincipal, effectivePermissions, userSessionId)
            {
                ForComputationId = FSharpOption<string>.Some(computationId),
            };
    }
}
