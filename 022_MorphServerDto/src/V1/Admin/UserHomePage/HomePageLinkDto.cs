using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Admin.UserHomePage
{
    /// <summary>
    /// A user-defined link shown on the Working Page Home View
    /// </summary>
    public class HomePageLinkDto : IValidatableObject
    {
        /// <summary>
        /// The friendly text shown to the user
        /// </summary>
        [Required]
        [MaxLength(200)]
        public string Text { get; set; }

        /// <summary>
        /// The target URL (absolute http or https)
        /// </summary>
        [Required]
        [MaxLength(2000)]
        public string Url { get; set; }

        /// <inheritdoc />
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // An empty URL is left to the Required attribute, so the error is not reported twice.
            if (string.IsNullOrWhiteSpace(Url))
                yield break;

            if (!System.Uri.TryCreate(Url, System.UriKind.Absolute, out var uri)
                || (uri.Scheme != System.Uri.UriSchemeHttp && uri.Scheme != System.Uri.UriSchemeHttps))
                yield return new ValidationResult("Link URL must be an absolute http or https URL.", new[] { nameof(Url) });
        }
    }
}
