/*
 * Data contract wrapping the "values" array of computation items; when the constructor runs, the
 * array starts empty instead of null.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    [DataContract]
    public sealed class ActiveComputationsResponseDto
    {
        public ActiveComputationsResponseDto()
        {
            Values = new ComputationItemDto[0];
        }

        [DataMember(Name = "values")]
        public ComputationItemDto[] Values { get; set; }
    }
}
