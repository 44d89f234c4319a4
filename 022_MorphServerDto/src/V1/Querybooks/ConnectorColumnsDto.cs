/*
 * Wraps a list of connector columns that starts empty rather than null.
 */
using System.Collections.Generic;

namespace Morph.Server.Dto.V1.Querybooks
{
    public sealed class ConnectorColumnsDto
    {
        public List<ConnectorColumnDto> Values { get; set; } = new List<ConnectorColumnDto>();
    }
}
