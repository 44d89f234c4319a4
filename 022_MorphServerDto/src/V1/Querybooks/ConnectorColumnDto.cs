/*
 * Describes one connector column by plain and wrapped name, type and type category, all nullable.
 */
namespace Morph.Server.Dto.V1.Querybooks
{
    public sealed class ConnectorColumnDto
    {
        public string? ColumnName { get; set; }

        public string? WrappedColumnName { get; set; }

        public string? ColumnType { get; set; }

        public string? TypeCategory { get; set; }
    }
}
