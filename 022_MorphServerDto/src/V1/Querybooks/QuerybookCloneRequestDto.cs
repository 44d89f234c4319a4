/*
 * Request carrying a cloned querybook's new name, which [Required] rejects if null, empty or
 * whitespace.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Querybooks
{
    public sealed class QuerybookCloneRequestDto
    {
        [Required]
        public string NewName { get; set; } = null!;
    }
}
