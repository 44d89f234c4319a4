/*
 * Wraps a list of connector tables that starts empty rather than null.
 */
using System.Collections.Generic;

namespace Morph.Server.Dto.V1.Querybooks
{
    public sealed class ConnectorTablesDto
    {
        public List<ConnectorTableDto> Values { get; set; } = new List<ConnectorTableDto>();
    }
}
