/*
 * Request to run ad hoc SQL; the query name, connector name and row limit are optional, but
 * SqlText is not.
 */
namespace Morph.Server.Dto.V1.Querybooks
{
    public sealed class QuerybookRunQueryRequestDto
    {
        public string? QueryName { get; set; }

        public string? ConnectorName { get; set; }

        public string SqlText { get; set; } = null!;

        public int? MaxRows { get; set; }
    }
}
