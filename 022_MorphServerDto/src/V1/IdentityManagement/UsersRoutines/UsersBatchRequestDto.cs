/*
 * Carries user ids for a multi-account operation. Attributes require 1 to 100 entries, and
 * Validate adds a per-id check that each id is non-empty and passes UserIdNotationValidator.
 */
using System.Collections.Generic;
using Morph.Server.Dto.Validators;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.IdentityManagement.UsersRoutines
{
    /// <summary>
    /// Represents an arbitrary request for operations with multiple user accounts.
    /// </summary>
    public class UsersBatchRequestDto : IValidatableObject
    {
        /// <summary>
        /// Selected object properties. 
        /// </summary>
        [Required]
        [MinLength(1)]
        [MaxLength(100)]
        public string[] UserIds { get; set; }

        /// <summary>
        /// Results are yielded lazily, one per failing check, so the caller sees every problem only
        /// after enumerating to the end.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Neither check stops the loop, so one id can add two results and several bad ids each
            // add their own.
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
