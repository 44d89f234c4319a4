using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations.ResultDtos;

/// <summary>
/// A dataset result kept on the server; the agent downloads it by ResultId.
/// </summary>
[ProtoContract]
public class RetrieveItemDatasetResultDto : RetrieveItemResultDto
{
    [ProtoMember(1)]
    public string? ResultId { get; set; }
}
