using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.CatalogOperations.ResultDtos;

/// <summary>
/// A result with no data.
/// </summary>
[ProtoContract]
public class RetrieveItemTransparentResultDto : RetrieveItemResultDto
{
}
