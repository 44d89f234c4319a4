/*
 * Request body for creating an external group. Required rejects a null or empty IdPId or
 * FullyQualifiedName with the messages given, and Notes may be omitted.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.IdentityManagement.Groups;

public sealed class ExternalGroupCreateRequestDto
{
    [Required(ErrorMessage = "IdPId required")]
    public string IdPId { get; set; }

    [Required(ErrorMessage = "Group name required")]
    public string FullyQualifiedName { get; set; }

    public string Notes { get; set; }
}
