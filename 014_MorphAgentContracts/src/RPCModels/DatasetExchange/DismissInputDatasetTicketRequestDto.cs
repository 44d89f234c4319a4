/*
 * Names an input dataset ticket within a space so that it can be dismissed.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.DatasetExchange;

[ProtoContract]
public class DismissInputDatasetTicketRequestDto
{
    [ProtoMember(1)]
    public string? SpaceName { get; set; }

    [ProtoMember(2)]
    public string? Ticket { get; set; }
}
