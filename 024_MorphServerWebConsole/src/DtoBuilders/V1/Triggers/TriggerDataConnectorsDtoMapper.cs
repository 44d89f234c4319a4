/*
 * Converts a sequence of data connectors into the list DTO used for trigger setup, keeping only
 * each connector's name and note.
 */
using Morph.CSContracts.DataConnectors;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

public static class TriggerDataConnectorsDtoMapper
{
    public static TriggerConnectorsListDto ToDto(IEnumerable<DataConnectorBase> dataConnectorBase)
    {
        if (dataConnectorBase == null)
        {
            throw new ArgumentNullException(nameof(dataConnectorBase));
        }

        // ToArray materialises the mapping immediately, so a null element throws
        // ArgumentNullException from MapDtoItem here rather than later during serialization.
        return new TriggerConnectorsListDto()
        {
            Values = dataConnectorBase
                .Select(MapDtoItem)
                .ToArray()
        };
    }

    private static TriggerConnectorMetadataDto MapDtoItem(DataConnectorBase connectorBase)
    {
        if (connectorBase == null)
        {
            throw new ArgumentNullException(nameof(connectorBase));
        }

        return new TriggerConnectorMetadataDto()
        {
            ConnectorName = connectorBase.Name,
            Note = connectorBase.Note,
        };
    }
}
