/*
 * Converts mutable-state keys, values, paged key lists and per-connector snapshots between server
 * models and RPC DTOs in both directions. State values travel as XML text: MutableStateSerializer
 * writes them on the way out. On the way in, the text is parsed and passed to TryCreateState with
 * the key's TypeId, which selects the concrete state type.
 */
using System.Diagnostics.Contracts;
using System.Xml.Linq;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.Util;
using Morph.AgentContracts.RPCModels.MutableState;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

public static class MutableStateDtoBuilder
{
    /// <summary>
    /// With 11 states and a limit of 10, ten items go out and HasMore is true; with exactly 10
    /// states, HasMore is false.
    /// </summary>
    public static MutableStateKeyListDto ToDto(List<Tuple<MutableStateCompositeKey, MutableState>> states, int requestedLimit)
    {
        return new()
        {
            Items = states.Take(requestedLimit)
                .Select(p => ToDto(p.Item1, p.Item2))
                .ToArray(),
            HasMore = states.Count > requestedLimit
        };
    }
    
    public static MutableStateKeyDto ToDto(MutableStateCompositeKey compositeKey)
    {
        return new()
        {
            ConnectorId = compositeKey.ConnectorId,
            TypeId = compositeKey.StaticTypeId,
            DynamicId = compositeKey.DynamicId
        };
    }
    
    /// <summary>
    /// Either argument may be null: a null key leaves Key null and a null state leaves LastUpdated
    /// null.
    /// </summary>
    public static MutableStateDto ToDto(MutableStateCompositeKey? key, MutableState? mutableState)
    {
        return new()
        {
            Key = key != null ? ToDto(key) : null,
            LastUpdated = mutableState != null ? DateTimeUtil.ToISO8601Date(mutableState.LastUpdated) : null,
            XmlValue = MutableStateSerializer.SerializeState(mutableState)
        };
    }
    
    public static MutableStateSnapshotDto ToDto(MutableStateSnapshot snapshot)
    {
        Contract.Assert(snapshot != null);
        
        return new()
        {
            ConnectorId = snapshot.ConnectorId,
            Values = snapshot
                .Select(record => ToDto(record.Key, record.Value))
                .ToArray()
        };
    }
    
    /// <summary>
    /// A null dto or a null Key throws, and a null or empty XmlValue returns null without parsing.
    /// Otherwise the XML is parsed, and a false result from TryCreateState throws.
    /// </summary>
    public static MutableState? FromDto(MutableStateDto? dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }
        
        if (dto.Key == null)
        {
            throw new Exception("Malformed mutable state record with null Key");
        }
        
        if (string.IsNullOrEmpty(dto.XmlValue))
        {
            return null;
        }
        
        bool hasState = MutableStateSerializer.TryCreateState(out var state, dto.Key.TypeId, XElement.Parse(dto.XmlValue));
        if (!hasState)
        {
            throw new Exception("Malformed mutable state record with typeid " +dto.Key.TypeId);
        }
        return state;
    }
    
    // null state for empty encoded xml value
    public static Tuple<MutableStateCompositeKey, MutableState?> FromListItemDto(MutableStateDto? dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        // Whitespace-only XmlValue counts as empty here, so it gives a null state instead of
        // reaching the XML parse in FromDto.
        return Tuple.Create(FromDto(dto.Key), string.IsNullOrWhiteSpace(dto.XmlValue) ? null : FromDto(dto));
    }

    public static MutableStateCompositeKey FromDto(MutableStateKeyDto? dto)
    {
        // Reverses ToDto(key): the DTO TypeId goes to ForTypeId, matching the StaticTypeId written
        // on the way out.
        return MutableStateCompositeKey.ForTypeId(dto.ConnectorId, dto.TypeId, dto.DynamicId);
    }

    public static SetMutableStateDto ToSetDto(
        MutableState state,
        Guid connectorId,
        string? dynamicId,
        UpdateStrategy updateStrategy,
        OverwriteBehavior overwriteBehavior)
    {
        // Enum settings are sent by name, and the key's TypeId is derived from the state rather
        // than supplied by the caller.
        return new()
        {
            UpdateStrategy = updateStrategy.ToString(),
            OverwriteBehavior = overwriteBehavior.ToString(),
            Key = new()
            {
                ConnectorId = connectorId,
                DynamicId = dynamicId,
                TypeId = MutableStateSerializer.GetStateTypeId(state)
            },
            LastUpdated = DateTimeUtil.ToISO8601Date(state.LastUpdated),
            XmlValue = MutableStateSerializer.SerializeState(state)
        };
    }
    
    public static MutableStateSnapshot FromDto(MutableStateSnapshotDto dto)
    {
        var snapshot = new MutableStateSnapshot(dto.ConnectorId);
        
        // A null Values array yields an empty snapshot, and records with an empty XmlValue store a
        // null state under their key.
        foreach (var record in dto.Values ?? [])
        {
            snapshot[FromDto(record.Key)] = FromDto(record);
        }

        return snapshot;
    }
}
