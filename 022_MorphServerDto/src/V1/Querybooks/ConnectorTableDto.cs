/*
 * Describes a connector table by schema, name, full name and wrapped full name, all nullable.
 */
namespace Morph.Server.Dto.V1.Querybooks
{
    public sealed class ConnectorTableDto
    {
        public string? Schema { get; set; }

        public string? Name { get; set; }

        public string? FullName { get; set; }

        public string? WrappedFullName { get; set; }
    }
}
