using System.Collections.Generic;
using Morph.CSContracts.Network;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.IdentityManagement.Users
{
    /// <summary>
    /// Request to update an existing account. It carries the same limits as the create request, but
    /// it has no space enrollment and no default for UserAccountState.
    /// </summary>
    public class UserAccountUpdateRequestDto : IValidatableObject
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
        /// General notes attached to this user account.
        /// </summary>
        [MaxLength(2000)]
        public string Notes { get; set; }
        
        /// <summary>
        /// User's e-mail address. 
        /// </summary>
        [MaxLength(256)]
        public string Email { get; set; }
        
        /// <summary>
        /// Specifies the current account state. 
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter), true)]
        public UserAccountStateDto UserAccountState { get; set; }

        /// <summary>
        /// Returns every failure, not only the first one. It runs after the property attributes
        /// validate.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (!string.IsNullOrEmpty(Email) && !(new EmailAddressAttribute().IsValid(Email)))
            {
                yield return new ValidationResult("Email has a wrong value.", new[] { nameof(Email) });
            }

            // Only Active and Inactive may be set. Any other enum value, including an undefined
            // number, is rejected.
            if (UserAccountState != UserAccountStateDto.Active && UserAccountState != UserAccountStateDto.Inactive)
            {
                yield return new ValidationResult("UserAccountState has a wrong value.", new[] { nameof(UserAccountState) });
            }
        }
    }
}
