using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Admin.WebHookGateway
{
    /// <summary>
    /// Request to change the webhook gateway configuration
    /// </summary>
    public class ChangeWebHookGatewayConfigurationRequestDto : IValidatableObject
    {
        /// <summary>
        /// The gateway URL exposed to the end-user<br />
        /// Must to be https
        /// </summary>
        [MaxLength(200)]
        public string GatewayUrl { get; set; }

        /// <summary>
        /// The configuration tenant ID
        /// </summary>
        [MaxLength(100)]
        public string TenantId { get; set; }

        /// <summary>
        /// validations
        /// </summary>
        /// <param name="validationContext"></param>
        /// <returns></returns>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // A null or empty URL skips every check, so a request that clears the gateway URL is
            // valid.
            if (!string.IsNullOrEmpty(GatewayUrl))
            {
                // Relative input such as "hooks/x" fails here because UriKind.Absolute is
                // required.
                if (!System.Uri.TryCreate(GatewayUrl, System.UriKind.Absolute, out System.Uri? result))
                    yield return new ValidationResult("Wrong gateway url", new[] { "GatewayUrl" });
                else
                {
                    if (!result.Scheme.Equals("https", System.StringComparison.InvariantCultureIgnoreCase))
                        yield return new ValidationResult("Wrong gateway url. https:// Scheme required", new[] { "GatewayUrl" });
                }
            }
        }
    }
}
