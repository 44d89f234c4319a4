/*
 * Converts details of who invoked a run between model and DTO. The initiator context descriptor is
 * serialized to the DTO on the way out and deserialized on the way back, so Serialize and
 * Deserialize must stay in step for a round trip; user name and id pass through, and both
 * directions throw ArgumentNullException on null input.
 */
using System;
using Morph.AgentContracts.RPCModels.RunSessions;
using Morph.FSContracts.RunEnvironments;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders
{
    public static class InvocatorDetailsDtoBuilder
    {
        public static InvocatorDetailsDto ToDto(InvocatorDetails invocatorDetails)
        {
            if (invocatorDetails == null)
            {
                throw new ArgumentNullException(nameof(invocatorDetails));
            }
            
            // InitiatorContextDescriptor is dereferenced for Serialize, so a null descriptor
            // throws NullReferenceException here.
            return new InvocatorDetailsDto()
            {
                UserName = invocatorDetails.UserName,
                InitiatorContextDescriptor = invocatorDetails.InitiatorContextDescriptor.Serialize(),
                UserId = invocatorDetails.UserId
            };
        }

        public static InvocatorDetails ToModel(InvocatorDetailsDto invocatorDetailsDto)
        {
            if (invocatorDetailsDto == null)
            {
                throw new ArgumentNullException(nameof(invocatorDetailsDto));
            }
            
            // Arguments are positional: user name, user id, descriptor; this order must match the
            // constructor, not the DTO assignment order.
            return new InvocatorDetails(
                invocatorDetailsDto.UserName,
                invocatorDetailsDto.UserId,
                InitiatorContextDescriptor.Deserialize(invocatorDetailsDto.InitiatorContextDescriptor)
            );
        }
    }
}
