using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace Morph.Server.Dto.V1.CustomApiServer.Endpoints
{
    /// <summary>
    /// Defines the project and methods an endpoint is handled by.
    /// </summary>
    public sealed class CustomEndpointHandlerDto : IValidatableObject
    {
        /// <summary>
        /// Gets or sets path to a project which should be executed.
        /// </summary>
        [MaxLength(1000)]
        [JsonProperty("projectPath")]
        public string ProjectPath { get; set; }

        /// <summary>
        /// Defines methods that the endpoint is handling according to its project.
        /// </summary>
        [JsonProperty("methods")]
        public EndpointMethodDto[] Methods { get; set; }

        /// <summary>
        /// Validates the instance.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Null or empty is skipped. MaxLength still caps the path at 1000 characters. A rooted
            // path such as "/p" or "C:\p" is rejected.
            if (!string.IsNullOrEmpty(ProjectPath) && Path.IsPathRooted(ProjectPath))
            {
                yield return new ValidationResult("The project path is expected to be relative.", new[] { nameof(ProjectPath) });
            }
        }
    }
}
