using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// Retrieves a file item (its path), computing it with the given parameter values when it is computed.
/// </summary>
[ProtoContract]
public class CatalogRetrieveFileItemRpcRequestDto
{
    [ProtoMember(1)]
    public string? SpaceName { get; set; }

    [ProtoMember(2)]
    public string? ItemPath { get; set; }

    [ProtoMember(3)]
    public KeyValuePair<string, string>[] Parameters { get; set; } = [];

    /// <summary>The file the retrieved item is to be written to; null to have its path returned.</summary>
    [ProtoMember(4)]
    public string? OutputFilePath { get; set; }
}
