using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations.ResultDtos;

/// <summary>
/// The result of retrieving a catalog item: a scalar value (a URL or a path), a dataset held on the server (by
/// result id), or nothing (transparent). Subtypes take include numbers 100 to 102.
/// </summary>
[ProtoContract]
[ProtoInclude(100, typeof(RetrieveItemScalarResultDto))]
[ProtoInclude(101, typeof(RetrieveItemDatasetResultDto))]
[ProtoInclude(102, typeof(RetrieveItemTransparentResultDto))]
public abstract class RetrieveItemResultDto
{
    [ProtoMember(1)]
    public string[] Warnings { get; set; } = [];

    [ProtoMember(2)]
    public CatalogEntityDto? Entity { get; set; }

    [ProtoMember(3)]
    public CatalogServerSpaceDto? Space { get; set; }
}
