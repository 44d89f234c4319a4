/*
 * Maps a Computation to its detailed DTO, copying the plain fields and delegating state, initiator
 * context, event source and project details to their own builders.
 */
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.Dto.V1.Computations;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class ComputationDetailedItemDtoBuilder
    {
        public static ComputationDetailedItemDto ToDto(Computation computation)
        {
            // LastCustomStatus is matched so that a computation without a custom status gets an
            // empty StatusText rather than null.
            var dto = new ComputationDetailedItemDto
            {
                State = ComputationStateDtoBuilder.ToDto(computation.ComputationState),
                StatusText = computation.LastCustomStatus.Match(x => x.StatusText, () => ""),
                ComputationId = computation.ComputationId,
                SpaceName = computation.SpaceName,
                StartTimestamp = computation.StartTimestamp,
                InitiatorContext = InitiatorContextDtoBuilder.ToDto(computation.TaskSecurityContext.InitiatorContext),
                EventSource = EventSourceDtoBuilder.ToDto(computation.EventSource),
                ProjectDetails = ProjectDetailsInfoDtoBuilder.ToDto(computation.ProjectDetails)
            };

            return dto;
        }
    }
}
