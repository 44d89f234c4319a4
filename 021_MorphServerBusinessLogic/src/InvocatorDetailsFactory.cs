/*
 * Builds the InvocatorDetails for a computation from the initiator's user name and user id.
 */
using Morph.FSContracts.RunEnvironments;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models;
using System;

namespace Morph.Server.BusinessLogic
{
    public static class InvocatorDetailsFactory
    {
        public static InvocatorDetails CreateForComputation(InitiatorContext initiatorContext, string computationId)
        {
            if (initiatorContext is null)
            {
                throw new ArgumentNullException(nameof(initiatorContext));
            }

            if (computationId is null)
            {
                throw new ArgumentNullException(nameof(computationId));
            }

            // The descriptor carries only the computation id, which
            // InitiatorContextResolvingService later reads back to find the original initiator.
            var invocatorContextDesc = InitiatorContextDescriptor.FromComputationId(computationId);

            // Name and id are read from the identity's common members, so any identity type works,
            // not only real users.
            return new InvocatorDetails(
                invocatorName: initiatorContext.UserIdentity.UserName.AsString(),
                invocatorId: initiatorContext.UserIdentity.UserId.AsString(),
                initiatorContextDescriptor: invocatorContextDesc
            );
        }
    }
}
