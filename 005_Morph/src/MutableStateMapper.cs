/*
 * Converts mutable-state transfer objects into domain keys, states and snapshots, and a domain
 * state back into a set request. State bodies travel as XML text, and the key's type id selects
 * the deserializer.
 */
using System;
using System.Globalization;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.MutableStateProvider;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;

internal static class MutableStateMapper
{
    /// <summary>
    /// A null key throws, but an empty XML value means "no state" and returns null. Otherwise the
    /// text is parsed (malformed XML throws) and must match a type id the serializer can create.
    /// </summary>
    public static MutableState ToMutableState(MutableStateDto dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException("dto");
        }

        if (dto.Key == null)
        {
            throw new Exception("Key is empty");
        }

        if (string.IsNullOrEmpty(dto.XmlValue))
        {
            return null;
        }

        MutableState value;
        if (!MutableStateSerializer.TryCreateState(out value, dto.Key.TypeId, System.Xml.Linq.XElement.Parse(dto.XmlValue)))
        {
            throw new Exception("Can't deserialize type id " + dto.Key.TypeId);
        }

        return value;
    }

    public static Tuple<MutableStateCompositeKey, MutableState> ToStateTuple(MutableStateDto dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException("dto");
        }

        // The state half may be null when the DTO carries no XML.
        return Tuple.Create(ToCompositeKey(dto.Key), ToMutableState(dto));
    }

    public static MutableStateCompositeKey ToCompositeKey(MutableStateKeyDto dto)
    {
        return MutableStateCompositeKey.ForTypeId(dto.ConnectorId, dto.TypeId, dto.DynamicId);
    }

    public static SetMutableStateDto ToSetStateDto(
        MutableState state,
        Guid connId,
        string dynId,
        OverwriteBehavior overwriteBehavior,
        UpdateStrategy strategy)
    {
        // Enums are sent by name and the timestamp in invariant-culture form, so the request is
        // the same under any local culture; the type id is derived from the state itself.
        return new SetMutableStateDto
               {
                   UpdateStrategy = strategy.ToString(),
                   OverwriteBehavior = overwriteBehavior.ToString(),
                   Key = new MutableStateKeyDto
                         {
                             ConnectorId = connId,
                             DynamicId = dynId,
                             TypeId = MutableStateSerializer.GetStateTypeId(state)
                         },
                   LastUpdated = state.LastUpdated.ToString(CultureInfo.InvariantCulture),
                   XmlValue = MutableStateSerializer.SerializeState(state)
               };
    }

    public static MutableStateSnapshot ToSnapshot(MutableStateSnapshotDto dto)
    {
        var snapshot = new MutableStateSnapshot(dto.ConnectorId);

        // A null Values array yields an empty snapshot; entries without XML are stored with a null
        // state.
        foreach (var stateDto in dto.Values ?? new MutableStateDto[] { })
        {
            snapshot[ToCompositeKey(stateDto.Key)] = ToMutableState(stateDto);
        }

        return snapshot;
    }
}
