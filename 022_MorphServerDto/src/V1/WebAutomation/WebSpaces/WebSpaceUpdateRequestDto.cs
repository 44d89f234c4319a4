/*
 * Validates a web space update: attributes check the name, and Validate adds one cross-field rule
 * over the identity providers.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.WebAutomation.WebSpaces;

public sealed class WebSpaceUpdateRequestDto : IValidatableObject
{
    /// <summary>
    /// Required rejects null, empty and whitespace-only names even though the property type is
    /// nullable.
    /// </summary>
    [Required(ErrorMessage = "Name must be a non-empty string.")]
    [MinLength(1, ErrorMessage = "Name must be a non-empty string.")]
    [MaxLength(1000, ErrorMessage = "Name length exceeded (more than 1000 chars).")]
    public string? Name { get; set; }

    public IdentityProvidersDto? IdentityProviders { get; set; }

    public WebSpaceUpdateAppearanceDto? Appearance { get; set; }

    public WebSpaceDomainRestrictionsDto? DomainRestrictions { get; set; }

    public WebSpaceAuthenticationDto? Authentication { get; set; }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // A missing provider makes its comparison false, so the error fires only when all three
        // are sent and disabled; Email and Google false with Microsoft omitted passes.
        if (
            IdentityProviders?.Email?.Enabled == false &&
            IdentityProviders?.Google?.Enabled == false &&
            IdentityProviders?.Microsoft?.Enabled == false
        )
        {
            // Reported against identityProviders so the message attaches to that member rather
            // than the whole object.
            yield return new ValidationResult(
                "At least one identity provider required",
                new[] { "identityProviders" }
            );
        }
    }
}
