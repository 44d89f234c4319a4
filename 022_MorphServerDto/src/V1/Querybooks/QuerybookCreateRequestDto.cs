/*
 * Request to create a querybook; [Required] rejects a null, empty or whitespace Name or
 * ConnectorName.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Querybooks
{
    public sealed class QuerybookCreateRequestDto
    {
        [Required]
        public string Name { get; set; } = null!;

        [Required]
        public string ConnectorName { get; set; } = null!;
    }
}
