using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// Retrieves a dataset item, computing it with the given parameter values when it is computed. InputDatasetTicket
/// names an uploaded input dataset for items that accept one.
/// </summary>
[ProtoContract]
public class CatalogRetrieveDatasetItemRpcRequestDto
{
    [ProtoMember(1)]
    public string? SpaceName { get; set; }

    [ProtoMember(2)]
    public string? ItemPath { get; set; }

    [ProtoMember(3)]
    public KeyValuePair<string, string>[] Parameters { get; set; } = [];

    [ProtoMember(4)]
    public string? InputDatasetTicket { get; set; }

    /// <summary>The file the retrieved dataset is to be written to; null to have it returned.</summary>
    [ProtoMember(5)]
    public string? OutputFilePath { get; set; }
}
