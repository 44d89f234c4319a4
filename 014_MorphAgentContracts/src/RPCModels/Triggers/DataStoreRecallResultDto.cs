/*
 * Protobuf union for the result of a data store read. Tag 100 builds NoData, which carries no
 * fields. Tag 101 builds Data, which carries the stored string and its Etag.
 */
using System;
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Triggers;

[ProtoContract]
[ProtoInclude(100, typeof(NoData))]
[ProtoInclude(101, typeof(Data))]
public abstract class DataStoreRecallResultDto
{
    protected DataStoreRecallResultDto() { }
    
    [ProtoContract]
    public sealed class NoData : DataStoreRecallResultDto
    {
        public NoData() { }
    }

    [ProtoContract]
    public sealed class Data : DataStoreRecallResultDto
    {
        [ProtoMember(1)]
        public string Value { get; set; }
        
        [ProtoMember(2)]
        public Guid Etag { get; set; }
    }
}
