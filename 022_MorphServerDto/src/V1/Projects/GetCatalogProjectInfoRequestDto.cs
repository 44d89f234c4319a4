/*
 * Request naming a catalog project by relative path, which [Required] rejects when null, empty or
 * whitespace.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Projects;

public sealed class GetCatalogProjectInfoRequestDto
    {
        [Required]
        public string ProjectRelativePath { get; set; }
    }
