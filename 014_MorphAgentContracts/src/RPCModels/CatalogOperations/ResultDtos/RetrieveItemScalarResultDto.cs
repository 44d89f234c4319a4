using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations.ResultDtos;

/// <summary>
/// A scalar result: a URL, or the path of a file or dataset.
/// </summary>
[ProtoContract]
public class RetrieveItemScalarResultDto : RetrieveItemResultDto
{
    [ProtoMember(1)]
    public string? Value { get; set; }
}
