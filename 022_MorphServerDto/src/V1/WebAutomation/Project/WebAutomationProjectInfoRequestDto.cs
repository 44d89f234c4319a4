/*
 * Validates a project lookup: ProjectPath must be 1 to 1000 characters and pass
 * FullyQualifiedPathRequired, while WebTaskId is optional but, when present, also 1 to 1000
 * characters.
 */
using Morph.Server.Dto.Validators;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.WebAutomation.Project;

public class WebAutomationProjectInfoRequestDto
{
    [Required]
    [MinLength(1)]
    [MaxLength(1000)]
    [FullyQualifiedPathRequired]
    public string ProjectPath { get; set; } = null!;

    [MinLength(1)]
    [MaxLength(1000)]
    public string? WebTaskId { get; set; }
}
