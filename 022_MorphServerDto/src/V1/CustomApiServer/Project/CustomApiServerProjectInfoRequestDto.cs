using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace Morph.Server.Dto.V1.CustomApiServer.Project
{
    /// <summary>
    /// Request to get the custom api server project info.
    /// </summary>
    public class CustomApiServerProjectInfoRequestDto : IValidatableObject
    {
        /// <summary>
        /// Path to project relative to workflows folder.
        /// </summary>
        [Required]
        [MinLength(1)]
        [MaxLength(1000)]
        public string ProjectRelativePath { get; set; }

        /// <summary>
        /// The ID of the endpoint to load the project in context of. This is required by the Designer to apply security model to sources
        /// from whitelisted folders. If null or not observable - the access will be denied.
        /// </summary>
        [MinLength(1)]
        [MaxLength(1000)]
        public string? EndpointId { get; set; }

        /// <summary>
        /// Validates the instance.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Null or empty is left to Required and MinLength. A rooted path such as "/a" or
            // "C:\a" is rejected.
            if (!string.IsNullOrEmpty(ProjectRelativePath) && Path.IsPathRooted(ProjectRelativePath))
            {
                yield return new ValidationResult("The project path is expected to be relative.", new[] { nameof(ProjectRelativePath) });
            }
        }
    }
}
