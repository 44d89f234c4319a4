/*
 * Selects where a run session's result goes, as one of four subtypes. Three of them carry no data
 * and differ only by type. Record carries a StreamedRecord that gives an output data token, a
 * column name, an encoding column and an encoding.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.RunSessions;

[ProtoContract]
[ProtoInclude(100, typeof(DevNull))]
[ProtoInclude(101, typeof(DirectScalarText))]
[ProtoInclude(102, typeof(DatasetIntoResultManager))]
[ProtoInclude(103, typeof(Record))]
public abstract class RunSessionResultOutputDto
{
    [ProtoContract]
    public sealed class DevNull : RunSessionResultOutputDto
    {
    }

    [ProtoContract]
    public sealed class DirectScalarText : RunSessionResultOutputDto
    {
    }

    [ProtoContract]
    public sealed class DatasetIntoResultManager : RunSessionResultOutputDto
    {
    }

    [ProtoContract]
    public sealed class Record : RunSessionResultOutputDto
    {
        [ProtoMember(1)] public StreamedRecord Streamed { get; set; } = null!;

        /// <summary>
        /// Builds the record in one step from an existing streamed description.
        /// </summary>
        public Record(StreamedRecord streamedRecord)
        {
            Streamed = streamedRecord;
        }

        /// <summary>
        /// protobuf-net creates the object through this constructor and then sets Streamed from
        /// field 1.
        /// </summary>
        public Record()
        {
        }

        [ProtoContract]
        public class StreamedRecord
        {
            [ProtoMember(1)] public string OutputDataToken { get; set; } = null!;

            [ProtoMember(2)] public string ColumnName { get; set; } = null!;

            [ProtoMember(3)] public string EncodingColumn { get; set; } = null!;

            [ProtoMember(4)] public string Encoding { get; set; } = null!;
        }
    }
}
