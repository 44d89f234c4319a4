/*
 * Asks for an input dataset ticket for a local file in a space; EstimatedSizeHint is optional, and
 * null means no hint is given.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.DatasetExchange;

[ProtoContract]
public sealed class CreateInputDatasetTicketFromLocalFileRequestDto
{
    [ProtoMember(1)]
    public string? SpaceName { get; set; }

    [ProtoMember(2)]
    public string? DatasetFilePath { get; set; }

    [ProtoMember(3)]
    public long? EstimatedSizeHint { get; set; }
}
