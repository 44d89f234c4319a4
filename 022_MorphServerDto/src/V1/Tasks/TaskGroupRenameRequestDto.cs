/*
 * Request body for renaming a task group; the new name must hold 1 to 100 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Tasks;

public class TaskGroupRenameRequestDto
{
    [Required]
    [MinLength(1)]
    [MaxLength(100)]
    public string NewGroupName { get; set; } = null!;
}
