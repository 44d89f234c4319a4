using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations.ResultDtos;

/// <summary>
/// The catalog asset a resolve request found, and how it was found; IsFound is false when none was.
/// </summary>
[ProtoContract]
public class CatalogResolveAssetRpcResponseDto
{
    [ProtoMember(1)]
    public bool IsFound { get; set; }

    [ProtoMember(2)]
    public Guid ResolvedId { get; set; }

    [ProtoMember(3)]
    public string? ResolvedPath { get; set; }

    [ProtoMember(4)]
    public string? Name { get; set; }

    [ProtoMember(5)]
    public string? Description { get; set; }

    [ProtoMember(6)]
    public string? IconName { get; set; }

    [ProtoMember(7)]
    public CatalogResolveAssetResolvedByRpcDto ResolvedBy { get; set; }

    [ProtoMember(8)]
    public bool CanBeComputed { get; set; }

    [ProtoMember(9)]
    public bool AcceptsInputDataset { get; set; }
}
