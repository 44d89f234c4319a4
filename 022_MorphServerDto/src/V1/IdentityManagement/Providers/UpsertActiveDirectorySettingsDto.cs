/*
 * Creates or updates an Active Directory provider. Apart from the inherited Name checks, no field
 * here has validation attributes.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.IdentityManagement.Providers;

public class UpsertActiveDirectorySettingsDto : UpsertIdPBaseDto
{
    public bool IsEnabled { get; set; }
    public string? Server { get; set; }
    public string UserLogin { get; set; }
    public string Password { get; set; }
}
