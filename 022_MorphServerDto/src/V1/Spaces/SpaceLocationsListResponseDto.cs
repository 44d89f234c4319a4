/*
 * Wraps space locations in a list that starts empty rather than null.
 */
using System.Collections.Generic;

namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class SpaceLocationsListResponseDto
    {
        public List<SpaceLocationDto> Values { get; set; } = new List<SpaceLocationDto>();
    }
}
