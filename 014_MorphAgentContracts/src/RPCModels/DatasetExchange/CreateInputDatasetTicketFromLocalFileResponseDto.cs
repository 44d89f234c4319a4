/*
 * Reply to ticket creation: the issued ticket string and, optionally, an estimated dataset size.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.DatasetExchange;

[ProtoContract]
public sealed class CreateInputDatasetTicketFromLocalFileResponseDto
{
    [ProtoMember(1)]
    public string? Ticket { get; set; }

    [ProtoMember(2)]
    public long? EstimatedSize { get; set; }
}
