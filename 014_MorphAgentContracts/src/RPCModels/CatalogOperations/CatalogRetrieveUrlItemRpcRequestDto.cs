using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// Retrieves a link item (its URL), computing it with the given parameter values when it is computed.
/// </summary>
[ProtoContract]
public class CatalogRetrieveUrlItemRpcRequestDto
{
    [ProtoMember(1)]
    public string? SpaceName { get; set; }

    [ProtoMember(2)]
    public string? ItemPath { get; set; }

    [ProtoMember(3)]
    public KeyValuePair<string, string>[] Parameters { get; set; } = [];
}
