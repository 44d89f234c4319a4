/*
 * Carries up to 100 user ids and a target account state for a batch state change. Validate rejects
 * any state other than Active or Inactive, then checks each id the same way UsersBatchRequestDto
 * does.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Morph.Server.Dto.Validators;

namespace Morph.Server.Dto.V1.IdentityManagement.UsersRoutines
{
    /// <summary>
    /// Represents an arbitrary request for operations with multiple user accounts.
    /// </summary>
    public class UsersBatchStateChangeRequestDto : IValidatableObject
    {
        /// <summary>
        /// Selected object properties.
        /// </summary>
        [Required]
        [MinLength(1)]
        [MaxLength(100)]
        public string[] UserIds { get; set; }

        /// <summary>
        /// Account state to apply.
        /// </summary>
        public UserAccountStateDto UserAccountState { get; set; }

        /// <inheritdoc />
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Any other state yields one result keyed to UserAccountState, and because it is
            // checked before the ids it always comes first in the results.
            if (UserAccountState != UserAccountStateDto.Active && UserAccountState != UserAccountStateDto.Inactive)
            {
                yield return new ValidationResult("UserAccountState has a wrong value.", new[] { nameof(UserAccountState) });
            }

            // Every id is checked even after an earlier failure, and an empty id still goes on to
            // UserIdNotationValidator.
            foreach (var userId in UserIds)
            {
                if (string.IsNullOrEmpty(userId))
                {
                    yield return new ValidationResult("UserId is empty string", new[] { nameof(UserIds) });
                }

                if (!UserIdNotationValidator.IsValid(userId))
                {
                    yield return new ValidationResult($"Value '{userId}' is not valid for userId", new[] { nameof(UserIds) });
                }
            }
        }
    }
}
