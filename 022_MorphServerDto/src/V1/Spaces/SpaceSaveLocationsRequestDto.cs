/*
 * Selected location handles held as a set, so duplicate handles, compared case-sensitively,
 * collapse to one.
 */
using System.Collections.Generic;

namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class SpaceSaveLocationsRequestDto
    {
        public HashSet<string> LocationHandles { get; set; } = new HashSet<string>();
    }
}
