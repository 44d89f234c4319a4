/*
 * Converts a computation's success payload between the server model union and its DTO. There are
 * four cases: Nothing, a scalar value, a dataset reference (result id, table name, rows, cols) and
 * a record of named values. For a record, ToDto splits the entries into two lists: Data holds text
 * values and empty values (as null), and Streams holds output tokens of streamed values. ToModel
 * merges both lists back into one dictionary keyed by name, so null in Data is what carries an
 * empty value across the round trip. Unknown cases throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Morph.AgentContracts.RPCModels.RunSessions;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders
{
    public static class RunSessionStateSuccessPayloadDataDtoBuilder
    {

        public static RunSessionStateSuccessPayloadDataDto ToDto(ComputationResultSuccessPayload payloadData)
        {
            if (payloadData == null) throw new ArgumentNullException(nameof(payloadData));

            switch (payloadData)
            {
                // The Nothing case is recognised by its IsNothing flag rather than by a subtype
                // test, and it must be checked before the typed cases below.
                case {IsNothing: true}:
                    return new RunSessionStateSuccessPayloadDataDto.Nothing();
                case ComputationResultSuccessPayload.Scalar scalar:
                    return new RunSessionStateSuccessPayloadDataDto.ScalarValue
                    {
                        Value = scalar.value
                    };
                case ComputationResultSuccessPayload.DatasetRef dataset:
                    return new RunSessionStateSuccessPayloadDataDto.DatasetRef
                    {
                        ResultId = dataset.resultId,
                        TableName = dataset.tableName,
                        Cols =  dataset.cols,
                        Rows = dataset.rows
                    };
                case ComputationResultSuccessPayload.Record record:
                    var result = new RunSessionStateSuccessPayloadDataDto.Record();
                    // Each entry goes to exactly one list. For example, items {a: Text "x", b:
                    // Nothing, c: Streamed t} give Data [(a, "x"), (b, null)] and Streams [(c,
                    // t)].
                    foreach (var kv in record.items)
                    {
                        var value = kv.Value;
                        switch (value)
                        {
                            case {IsNothing: true}:
                                // A null value is the marker for Nothing; ToModel turns any null
                                // Data value back into ComputationResultRecordValue.Nothing.
                                result.Data.Add(new RecordKeyValueItemDto(kv.Key, null));
                                break;
                            case ComputationResultRecordValue.Text text:
                                result.Data.Add(new RecordKeyValueItemDto(kv.Key, text.value));
                                break;
                            case ComputationResultRecordValue.Streamed streamed:
                                result.Streams.Add(new RecordKeyValueItemDto(kv.Key, streamed.outputToken));
                                break;
                            default:
                                throw new NotSupportedException("Not supported type of ComputationResultRecordValue");
                        }
                    }
                    return result;
                default:
                    throw new NotSupportedException("Specified type of PayloadData is not supported");
            }
        }


        public static ComputationResultSuccessPayload ToModel(RunSessionStateSuccessPayloadDataDto payloadDataDto)
        {
            if (payloadDataDto == null) throw new ArgumentNullException(nameof(payloadDataDto));

            switch (payloadDataDto)
            {
                case RunSessionStateSuccessPayloadDataDto.Nothing:
                    return ComputationResultSuccessPayload.Nothing;
                case RunSessionStateSuccessPayloadDataDto.ScalarValue scalarValue:
                    return ComputationResultSuccessPayload.NewScalar(scalarValue.Value);
                case RunSessionStateSuccessPayloadDataDto.DatasetRef datasetRef:
                    // The arguments are passed positionally as result id, table name, rows, cols.
                    // Any reordering of the NewDatasetRef parameters has to be matched here.
                    return ComputationResultSuccessPayload.NewDatasetRef(datasetRef.ResultId, datasetRef.TableName, datasetRef.Rows, datasetRef.Cols);
                case RunSessionStateSuccessPayloadDataDto.Record recordDto:
                    // The dictionary is filled through its indexer, so a repeated name overwrites
                    // the earlier entry instead of throwing. Streams are added before Data, which
                    // means a name present in both lists ends up with its Data value.
                    var record = new Dictionary<string, ComputationResultRecordValue>();
                    foreach (var item in recordDto.Streams)
                    {
                        record[item.Name] = ComputationResultRecordValue.NewStreamed(item.Value);
                    }
                    foreach (var item in recordDto.Data)
                    {
                        // A null value restores Nothing, and any other string becomes Text, which
                        // reverses the split made in ToDto.
                        if (item.Value == null)
                        {
                            record[item.Name] = ComputationResultRecordValue.Nothing;
                        }
                        else
                        {
                            record[item.Name] = ComputationResultRecordValue.NewText(item.Value);
                        }
                    }
                    return ComputationResultSuccessPayload.NewRecord(record);
                default:
                    throw new NotSupportedException("Specified type of PayloadData is not supported");
            }
        }
    }
}
