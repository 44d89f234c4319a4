/*
 * Exposes a gateway web task that has no matching local task as an endpoint DTO, keeping its name
 * and the id taken from its qualified gateway name.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation;


using Morph.Server.Dto.V1.WebAutomation.OrphanWebTasks;
using Morph.Server.FSLogic.Models.WebTasks;
using static Morph.FSContracts.OptionExt;

public static class OrphanWebTaskEndpointDtoMapper
{
    /// <summary>
    /// The argument is not null-checked, so a null value fails on the first field access.
    /// </summary>
    public static OrphanWebTaskEndpointDto ToDto(GatewayWebTask gatewayWebTask)
    {
        return new OrphanWebTaskEndpointDto
        {
            ExternalName = gatewayWebTask.name,
            ExternalWebTaskId = gatewayWebTask.gatewayWebTaskFqn.GatewayWebTaskId,
        };
    }
}
