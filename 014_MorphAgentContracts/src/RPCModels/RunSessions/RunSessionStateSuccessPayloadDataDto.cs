/*
 * Describes what a successful run session produced, as one of four subtypes. The cases are
 * nothing, a reference to a stored dataset with its table name and size, a single value as text,
 * or a record made of two key-value lists. A receiver picks the case by the decoded concrete type.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace Morph.AgentContracts.RPCModels.RunSessions;

[ProtoContract]
[ProtoInclude(100, typeof(Nothing))]
[ProtoInclude(101, typeof(DatasetRef))]
[ProtoInclude(102, typeof(ScalarValue))]
[ProtoInclude(103, typeof(Record))]
public abstract class RunSessionStateSuccessPayloadDataDto
{
    [ProtoContract]
    public sealed class Nothing : RunSessionStateSuccessPayloadDataDto
    {
    }

    [ProtoContract]
    public sealed class DatasetRef : RunSessionStateSuccessPayloadDataDto
    {
        [ProtoMember(1)] public string ResultId { get; set; } = null!;
        [ProtoMember(2)] public string TableName { get; set; } = null!;
        /// <summary>
        /// Rows and Cols read as 0 when the fields are not sent.
        /// </summary>
        [ProtoMember(3)] public int Rows { get; set; }
        [ProtoMember(4)] public int Cols { get; set; }
    }

    [ProtoContract]
    public sealed class ScalarValue : RunSessionStateSuccessPayloadDataDto
    {
        [ProtoMember(1)] public string Value { get; set; } = null!;
    }

    [ProtoContract]
    public sealed class Record : RunSessionStateSuccessPayloadDataDto
    {
        /// <summary>
        /// Both lists start empty, so a record without streams or data still has non-null lists
        /// after decoding.
        /// </summary>
        [ProtoMember(1)] public List<RecordKeyValueItemDto> Streams { get; set; } = new List<RecordKeyValueItemDto>();
        [ProtoMember(2)] public List<RecordKeyValueItemDto> Data { get; set; } = new List<RecordKeyValueItemDto>();
    }
}
