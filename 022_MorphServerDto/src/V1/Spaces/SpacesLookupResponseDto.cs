/*
 * Lookup response listing results that pair a space name with the inherited error and data fields.
 */
using Morph.Server.Dto.Error;
using System.Collections.Generic;

namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class SpacesLookupResponseDto
    {
        public List<SpacesLookupResult> Values { get; set; } = new List<SpacesLookupResult>();
    }

    public sealed class SpacesLookupResult : LookupResultItem<SpaceEnumerationItemDto>
    {
        public string SpaceName { get; set; }
    }
}
