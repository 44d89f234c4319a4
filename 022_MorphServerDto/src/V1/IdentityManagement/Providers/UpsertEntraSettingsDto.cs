/*
 * Create or update request for an Entra provider. Attributes check both ids with the Guid
 * validator and bound the port, and Validate adds a host-name check.
 */
using System.ComponentModel.DataAnnotations;
using Morph.Server.Dto.Validators;

namespace Morph.Server.Dto.V1.IdentityManagement.Providers;

public class UpsertEntraSettingsDto : UpsertIdPBaseDto, IValidatableObject
{
    public bool IsEnabled { get; set; }

    [Guid(ErrorMessage = "The Tenant ID appears to be in an incorrect format.")]
    public string TenantId { get; set; }

    [Guid(ErrorMessage = "The Client ID appears to be in an incorrect format.")]
    public string ClientId { get; set; }
    
    public string? ClientSecret { get; set; }
    public string RedirectHost { get; set; }
    /// <summary>
    /// RangeAttribute treats null as valid, so the port may be omitted. A port that is set must lie
    /// between 1 and 65535; for example, 0 or 70000 is rejected.
    /// </summary>
    [Range(1, 65535, ErrorMessage = "Port value is not valid.")]
    public int? RedirectPort { get; set; }
    public bool RedirectUseSSL { get; set; }
    
    /// <summary>
    /// Yields at most one result, and only for the redirect host.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // A null or empty host skips the check. Otherwise Uri.CheckHostName must recognise the
        // host: "example.com" returns Dns and passes, while "bad host", with its space, returns
        // Unknown and yields an error tied to RedirectHost.
        if (!string.IsNullOrEmpty(RedirectHost) &&
            Uri.CheckHostName(RedirectHost) == UriHostNameType.Unknown)
        {
            yield return new ValidationResult("Redirect host is not valid.", [nameof(RedirectHost)]);
        }
    }
}
