/*
 * Wraps the web connectors of a space in a list that starts empty rather than null.
 */
using System.Collections.Generic;

namespace Morph.Server.Dto.V1.SpaceWebConnectors
{
    public sealed class SpaceWebConnectorsListDto
    {
        public List<SpaceWebConnectorDto> Values { get; set; } = new List<SpaceWebConnectorDto>();
    }
}
