/*
 * Data-contract shape of one catalog state value: its text, the display name of the entity it
 * belongs to and the display name of its meaning, all nullable.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Morph.AgentContracts.RPCModels.CatalogOperations;

/// <summary>
/// Name and Namespace are set explicitly, so renaming the class or moving its namespace does not
/// alter the contract other peers see.
/// </summary>
[DataContract(Namespace = "http://Morph.AgentContracts.RPCModels", Name = "CatalogStateValueDto")]
[SuppressMessage("Usage", "CA1506:Avoid excessive class coupling")]
public class CatalogStateValueDto
{
    [DataMember(Order = 1)]
    public string? EntityDisplayName { get; set; }

    [DataMember(Order = 2)]
    public string? ValueText { get; set; }

    [DataMember(Order = 3)]
    public string? MeaningDisplayName { get; set; }
}
