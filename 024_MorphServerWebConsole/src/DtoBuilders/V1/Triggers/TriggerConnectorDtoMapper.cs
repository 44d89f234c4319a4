/*
 * Maps poller connector names between F# option models and plain string DTO fields.
 */
using Morph.FSContracts;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

public static class TriggerConnectorDtoMapper
{
    /// <summary>
    /// A None option leaves Name null.
    /// </summary>
    public static PollerConnectorDto ToDto(Microsoft.FSharp.Core.FSharpOption<ConnectorName> connectorName)
    {
        return new PollerConnectorDto
        {
            Name = connectorName.OptionMap(x => x.AsString()).AsNullableString()
        };
    }
    public static ConnectorName ToModel(string connectorName)
    {
        // Null, empty or whitespace-only input, such as "  ", throws a plain Exception before
        // FromString is called.
        if (string.IsNullOrWhiteSpace(connectorName))
            throw new Exception("Connector name is required");
        return ConnectorName.FromString(connectorName);
    }
}
