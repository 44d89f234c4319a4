/*
 * Pairs an email with the validation messages raised for it.
 */
namespace Morph.Server.Dto.V1.WebAutomation.WebSpaceAcl;

public class UpdateManyWebSpaceAclErrorDto
{
    public string? Email { get; set; }
    
    public string[]? Messages { get; set; }
}
