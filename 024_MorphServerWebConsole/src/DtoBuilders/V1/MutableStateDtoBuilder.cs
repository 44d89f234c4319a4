/*
 * Builds DTOs for mutable states: key lists, single keys, state values and per-connector
 * snapshots. The list and snapshot builders delegate each element to the key-and-state overload.
 * That overload copies the composite key and serializes the state to XML through
 * MutableStateSerializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.Server.Dto.MutableStates;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class MutableStateDtoBuilder
    {
        /// <summary>
        /// Returns at most requestedLimit items. HasMore is true only when the list holds more than
        /// that, for example 6 states with a limit of 5.
        /// </summary>
        public static MutableStateKeyListDto ToDto(List<Tuple<MutableStateCompositeKey, MutableState?>> states, int requestedLimit)
        {
            return new MutableStateKeyListDto
            {
                Items = states.Take(requestedLimit).Select(t => ToDto(t.Item1, t.Item2)).ToList(),
                HasMore = states.Count > requestedLimit
            };
        }

        public static MutableStateKeyDto ToDto(MutableStateCompositeKey compositeKey)
        {
            return new MutableStateKeyDto
            {
                ConnectorId = compositeKey.ConnectorId,
                TypeId = compositeKey.StaticTypeId,
                DynamicId = compositeKey.DynamicId
            };
        }

        /// <summary>
        /// Both arguments may be null. A null key gives a null Key, and a null state gives a null
        /// LastUpdated. The state is still passed to the serializer either way.
        /// </summary>
        public static MutableStateDto ToDto(MutableStateCompositeKey? key, MutableState? mutableState)
        {
            return new MutableStateDto
            {
                Key = key != null ? ToDto(key) : null,
                LastUpdated = mutableState?.LastUpdated,
                XmlValue = MutableStateSerializer.SerializeState(mutableState)
            };
        }

        /// <summary>
        /// The snapshot is enumerated as key/value records, and each one is converted with the
        /// overload above.
        /// </summary>
        public static MutableStateSnapshotDto ToDto(MutableStateSnapshot snapshot)
        {
            return new MutableStateSnapshotDto
            {
                ConnectorId = snapshot.ConnectorId,
                Values = snapshot.Select(record => ToDto(record.Key, record.Value)).ToArray()
            };
        }
    }
}
