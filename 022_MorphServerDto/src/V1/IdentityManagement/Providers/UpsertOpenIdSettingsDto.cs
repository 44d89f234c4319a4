/*
 * Create or update request for an OpenID provider. AbsoluteHttpUrl checks the authority URL, Range
 * bounds an optional port, and Validate adds the same host-name check as the Entra request.
 */
using System.ComponentModel.DataAnnotations;
using Morph.Server.Dto.Validators;

namespace Morph.Server.Dto.V1.IdentityManagement.Providers;

public class UpsertOpenIdSettingsDto : UpsertIdPBaseDto, IValidatableObject
{
    public bool IsEnabled { get; set; }
    
    [AbsoluteHttpUrl(ErrorMessage = "Authority url must be an absolute url starting with http/https (except from localhost).")]
    public string AuthorityUrl { get; set; }
    public string GraphType { get; set; }
    public string PkceMethod { get; set; }
    /// <summary>
    /// Declared virtual, so derived request types can override this property.
    /// </summary>
    public virtual string ClientId { get; set; }
    public string ClientSecret { get; set; }
    public string RedirectHost { get; set; }
    /// <summary>
    /// A null port passes because RangeAttribute ignores null. A port that is set must lie between
    /// 1 and 65535.
    /// </summary>
    [Range(1, 65535, ErrorMessage = "Port value is not valid.")]
    public int? RedirectPort { get; set; }
    public bool RedirectUseSSL { get; set; }
    
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // The host check is skipped when the host is null or empty. A non-empty host that
        // Uri.CheckHostName classifies as Unknown, such as one containing a space, yields one
        // error tied to RedirectHost.
        if (!string.IsNullOrEmpty(RedirectHost) &&
            Uri.CheckHostName(RedirectHost) == UriHostNameType.Unknown)
        {
            yield return new ValidationResult("Redirect host is not valid.", [nameof(RedirectHost)]);
        }
    }
}
