using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.IdentityManagement.Users
{
    /// <summary>
    /// Represents a request to create a new shell user account.
    /// </summary>
    public class UserAccountCreateRequestDto : IValidatableObject
    {
        /// <summary>
        /// Shell localized username, maximum 256 symbols long. 
        /// </summary>
        [MaxLength(256)]
        [Required]
        [MinLength(1)]
        public string UserName { get; set; }

        /// <summary>
        /// User's full name.
        /// </summary>
        [MaxLength(256)]
        public string FullName { get; set; }

        /// <summary>
        /// Notes.
        /// </summary>
        [MaxLength(2000)]
        public string Notes { get; set; }
        
        /// <summary>
        /// User's e-mail address.
        /// </summary>
        [MaxLength(256)]
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets an account state.
        /// </summary>
        [ JsonConverter( typeof( StringEnumConverter ), true ) ]
        public UserAccountStateDto UserAccountState { get; set; } = UserAccountStateDto.Active;
        
        /// <summary>
        /// No limits apply here; null is accepted.
        /// </summary>
        public string[] EnrollIntoSpaces { get; set; }

        /// <summary>
        /// Runs only after the attribute checks on properties pass. Each failed check yields its
        /// own result.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // A null or empty Email is allowed. Only a non-empty value must pass the email format
            // check.
            if (!string.IsNullOrEmpty(Email) && !(new EmailAddressAttribute().IsValid(Email)))
            {
                yield return new ValidationResult("Email has a wrong value.", new[] { nameof(Email) });
            }

            // Only Active and Inactive are accepted. Any other member, or an undefined numeric
            // value from JSON, is rejected. Without a value in the request, the default stays
            // Active.
            if (UserAccountState != UserAccountStateDto.Active && UserAccountState != UserAccountStateDto.Inactive)
            {
                yield return new ValidationResult("UserAccountState has a wrong value.", new[] { nameof(UserAccountState) });
            }
        }
    }
}
