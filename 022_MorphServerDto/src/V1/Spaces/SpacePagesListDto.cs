/*
 * Lists the pages of a space with an optional default page; Values starts as an empty list.
 */
using System.Collections.Generic;

namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class SpacePagesListDto
    {
        public string SpaceName { get; set; }

        public List<SpacePageDto> Values { get; set; }

        public SpacePageDto DefaultPage { get; set; }

        public SpacePagesListDto()
        {
            this.Values = new List<SpacePageDto>();
        }
    }
}
