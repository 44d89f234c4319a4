using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// Lists the boards of a space.
/// </summary>
[ProtoContract]
public class BoardsListRpcRequestDto
{
    [ProtoMember(1)]
    public string? SpaceName { get; set; }

    [ProtoMember(2)]
    public string? InitiatorContextDescriptor { get; set; }
}
