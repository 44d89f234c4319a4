/*
 * Pairs a dataset append request with the Guid of the distributed job it runs under.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.DatasetOps;

[ProtoContract]
public sealed class AppendDatasetRequestDto
{
    [ProtoMember(1)]
    public DatasetAppendRequestDto? Request { get; set; }

    [ProtoMember(2)]
    public Guid DistributedJobId { get; set; }
}
