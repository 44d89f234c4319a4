/*
 * Maps an optional set of input data records between two forms: an F# option holding keyed records
 * of name and value items, and a plain array of record DTOs in which an absent set is a null
 * array.
 */
using Microsoft.FSharp.Core;
using Morph.AgentContracts.RPCModels.RunSessions;
using Morph.FSContracts;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

public static class RunSessionInputDataRecordsSetDtoBuilder
{
    public static FSharpOption<RunSessionInputDataRecordsSet> ToModel(
        RecordItemDto[] dto
    )
    {
        // A null array means no input set at all, not an empty one; an empty array yields Some
        // with zero records.
        if (dto == null) return FSharpOption<RunSessionInputDataRecordsSet>.None;

        return new RunSessionInputDataRecordsSet
        (
            dto.Select(x =>
            {
                return new RunSessionInputDataRecord
                (
                    x.Key,
                    x.Items?.Select(y =>
                        {
                            return new RunSessionInputValueItem(
                                y.Name, y.Value.SomeIfNotNull()
                            );
                        }
                    )
                    .ToArray() ?? Array.Empty<RunSessionInputValueItem>()
                );
            })
            .ToArray()
        );
    }

    public static RecordItemDto[] ToDto(
        FSharpOption<RunSessionInputDataRecordsSet> model
    )
    {
        // None goes back out as null, so ToModel and ToDto agree on how an absent set is sent.
        if (model.IsNone()) return null;

        return model.Value.Item.Select(
            x =>
            {
                return new RecordItemDto
                (
                    x.Key,
                    x.Items.Select(y =>
                    {
                        return new RecordKeyValueItemDto
                        (
                            y.Name, y.Value.AsNullableString()
                        );
                    })
                    .ToArray()
                );
            }
        )
        .ToArray();
    }
}
