/*
 * Converts individual filter fields between DTO form, which is a value plus an IsChecked flag, and
 * the model's filter value types. There is one ToModel/ToDto pair for each field kind: optional
 * string, enum-backed value, string array and optional unsigned 64-bit number. Going to the model,
 * a missing field DTO is not an error; it becomes an empty or default value with IsChecked true.
 * Going to a DTO, a null model throws ArgumentNullException and options become nullable values.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.Dto.V1.Tasks;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.FSLogic.Models.Triggers;
using System;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

public static class FilterFieldDataDtoMapper
{
    /// <summary>
    /// An absent field becomes None and counts as checked. A present field with a null Value also
    /// becomes None but keeps its own IsChecked.
    /// </summary>
    public static FilterOptionalStringValue ToModel(FilterFieldDataDto<string>? filterFieldDataDto)
    {
        if (filterFieldDataDto == null)
            return new FilterOptionalStringValue(rawValue: FSharpOption<string>.None, true);



        return new FilterOptionalStringValue(rawValue: filterFieldDataDto.Value.SomeIfNotNull(), filterFieldDataDto.IsChecked);
    }

    /// <summary>
    /// factory converts the DTO's enum into the model value. defValue is invoked only when the
    /// field is absent, so a default is built lazily.
    /// </summary>
    public static FilterTValue<T> ToModel<TEnum, T>(FilterFieldDataDto<TEnum>? filterFieldDataDto,
                                                    Func<TEnum, T> factory,
                                                    Func<T> defValue) where TEnum : struct, Enum
                                                                      where T : IHasToXml
    {
        if (filterFieldDataDto == null)
            return new FilterTValue<T>(rawValue: defValue(), true);

        return new FilterTValue<T>(rawValue: factory(filterFieldDataDto.Value), filterFieldDataDto.IsChecked);
    }

    public static FilterStringArrayValue ToModel(FilterFieldDataDto<string[]>? filterFieldDataDto)
    {
        // A null field and a null array both give an empty list; an absent field counts as checked.
        if (filterFieldDataDto == null || filterFieldDataDto.Value == null)
            return new FilterStringArrayValue(rawValue: [], filterFieldDataDto?.IsChecked ?? true);



        // Null and empty entries are dropped. For example, ["csv", "", null, "txt"] becomes
        // ["csv", "txt"], and the DTO's IsChecked is kept.
        return new FilterStringArrayValue(rawValue: filterFieldDataDto.Value.Where(x => !String.IsNullOrEmpty(x)).ToArray(),
                                          filterFieldDataDto.IsChecked);
    }


    public static FilterOptionalUInt64Value ToModel(FilterFieldDataDto<UInt64?>? filterFieldDataDto)
    {
        // A field with a null Value gives None; an absent field counts as checked.
        if (filterFieldDataDto?.Value == null)
            return new FilterOptionalUInt64Value(rawValue: FSharpOption<UInt64>.None, filterFieldDataDto?.IsChecked ?? true);

        // The null case was handled above, so Value.Value unwraps the nullable without throwing.
        return new FilterOptionalUInt64Value(rawValue: FSharpOption<UInt64>.Some(filterFieldDataDto.Value.Value),
                                             filterFieldDataDto.IsChecked);
    }

    public static FilterFieldDataDto<string>  ToDto(FilterOptionalStringValue model)
    {
        if (model == null)
            throw new ArgumentNullException(nameof(model));


        return new FilterFieldDataDto<string>()
        {
            IsChecked = model.IsChecked,
            Value = model.RawValue.AsNullableString()
        };
    }

    /// <summary>
    /// converter maps the model value back to its enum, which mirrors the factory passed to the
    /// generic ToModel.
    /// </summary>
    public static FilterFieldDataDto<TEnum> ToDto<TEnum, T>(FilterTValue<T> model,
                                                    Func<T, TEnum> converter)
        where TEnum : struct, Enum
        where T : IHasToXml
    {
        if (model == null)
            throw new ArgumentNullException(nameof(model));

        return new FilterFieldDataDto<TEnum>()
        {
            IsChecked = model.IsChecked,
            Value = converter.Invoke(model.RawValue)
        };
    }

    /// <summary>
    /// A null RawValue is sent as an empty array, so the DTO's Value is not null after this
    /// mapping.
    /// </summary>
    public static FilterFieldDataDto<string[]> ToDto(FilterStringArrayValue model)
    {
        if (model == null)
            throw new ArgumentNullException(nameof(model));

        return new FilterFieldDataDto<string[]>()
        {
            IsChecked = model.IsChecked,
            Value = model.RawValue ?? []
        };
    }

    /// <summary>
    /// AsNullable turns None into null and Some n into n.
    /// </summary>
    public static FilterFieldDataDto<UInt64?> ToDto(FilterOptionalUInt64Value model)
    {
        if (model == null)
            throw new ArgumentNullException(nameof(model));
        return new FilterFieldDataDto<ulong?>()
        {
            IsChecked = model.IsChecked,
            Value = model.RawValue.AsNullable()
        };

    }
}
