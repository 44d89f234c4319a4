/*
 * Request carrying a querybook's name and connector name; [Required] rejects null, empty or
 * whitespace values.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Querybooks
{
    public sealed class QuerybookUpdateRequestDto
    {
        [Required]
        public string Name { get; set; } = null!;

        [Required]
        public string ConnectorName { get; set; } = null!;
    }
}
