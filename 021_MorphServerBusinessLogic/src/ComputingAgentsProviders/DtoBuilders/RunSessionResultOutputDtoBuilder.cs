/*
 * Converts the run-session result output choice between the server model union and its DTO
 * hierarchy, in both directions. The DevNull, DirectScalarText and DatasetIntoResultManager cases
 * carry no data and map to empty marker objects. A Record case may carry a streamed column (data
 * token, column name, encoding and an optional encoding column). ToDto turns that column into a
 * StreamedRecord, or into null when there is none, and ToModel reverses this. Any other case
 * throws NotSupportedException.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.AgentContracts.RPCModels.RunSessions;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

public static class RunSessionResultOutputDtoBuilder
{
    public static RunSessionResultOutputDto ToDto(RunSessionResultOutput model)
    {
        if (model == null) throw new ArgumentNullException(nameof(model));

        // The guarded Record arm is tried first, so a Record whose streamed-column option holds a
        // value gets a filled StreamedRecord. A Record with no value falls through to the next arm
        // and is sent with a null StreamedRecord.
        return model switch
        {
            { IsDevNull: true } => new RunSessionResultOutputDto.DevNull(),
            { IsDirectScalarText: true } => new RunSessionResultOutputDto.DirectScalarText(),
            { IsDatasetIntoResultManager: true } => new RunSessionResultOutputDto.DatasetIntoResultManager(),
            RunSessionResultOutput.Record record when record.streamedColumn.IsSome() => new RunSessionResultOutputDto.Record(
                new RunSessionResultOutputDto.Record.StreamedRecord
                {
                    Encoding = record.streamedColumn.Value.Encoding,
                    ColumnName = record.streamedColumn.Value.ColumnName,
                    EncodingColumn = record.streamedColumn.Value.EncodingColumnName.AsNullableString(),
                    OutputDataToken = record.streamedColumn.Value.OutputMailboxDataToken,
                }),
            RunSessionResultOutput.Record => new RunSessionResultOutputDto.Record(null),
            _ => throw new NotSupportedException()
        };
    }

    public static RunSessionResultOutput ToModel(RunSessionResultOutputDto dto)
    {
        if (dto == null) throw new ArgumentNullException(nameof(dto));
        // A non-null Streamed value is the only signal that a streamed column exists. In that case
        // the optional EncodingColumn string is wrapped back into an option. A Record DTO with
        // Streamed null becomes a Record with FSharpOption None.
        return dto switch
        {
            RunSessionResultOutputDto.DevNull => RunSessionResultOutput.DevNull,
            RunSessionResultOutputDto.DirectScalarText => RunSessionResultOutput.DirectScalarText,
            
            RunSessionResultOutputDto.DatasetIntoResultManager => RunSessionResultOutput.DatasetIntoResultManager,
            RunSessionResultOutputDto.Record { Streamed: not null } record =>
                RunSessionResultOutput.NewRecord(
                    new StreamedResponseColumn(
                        outputMailboxDataToken: record.Streamed.OutputDataToken, 
                        columnName: record.Streamed.ColumnName, 
                        encodingColumnName: record.Streamed.EncodingColumn.SomeIfNotNull(), 
                        encoding: record.Streamed.Encoding)
                    ),
            RunSessionResultOutputDto.Record => RunSessionResultOutput.NewRecord(FSharpOption<StreamedResponseColumn>.None),
            _ => throw new NotSupportedException()
        };
    }
}
