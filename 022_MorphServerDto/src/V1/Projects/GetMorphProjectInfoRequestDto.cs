using System.ComponentModel.DataAnnotations;
using Morph.Server.Dto.Validators;

namespace Morph.Server.Dto.V1.Projects;

/// <summary>
/// Request to get the Morph project information.
/// </summary>
public sealed class GetMorphProjectInfoRequestDto
{
    /// <summary>
    /// Must be a full path, not a relative one.
    /// </summary>
    [Required]
    [FullyQualifiedPathRequired]
    public string ProjectFilePath { get; set; }
}
