/*
 * Result that wraps a single ComputationFeaturesDto under the computations member.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public class SignalRUpgradedResultDto
{
    public SignalRUpgradedResultDto()
    {
    }

    [DataMember(Name = "computations")]
    public ComputationFeaturesDto Computations { get; set; }
}
