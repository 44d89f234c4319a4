using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// One subdirectory of a listed catalog directory.
/// </summary>
[ProtoContract]
public class CatalogDirectoryDto
{
    [ProtoMember(1)]
    public string? FullPath { get; set; }
}
