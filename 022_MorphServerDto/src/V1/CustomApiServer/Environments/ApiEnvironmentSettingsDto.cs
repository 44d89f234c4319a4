using Morph.Server.Dto.Validators;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.CustomApiServer.Environments
{
    /// <summary>
    /// Environment settings. Represent a set of properties shared by a set of API endpoints.
    /// </summary>
    public sealed class ApiEnvironmentSettingsDto
    {
        /// <summary>
        /// Gets or sets base path relative to [morphEndPoint]/APIs.
        /// </summary>
        [MaxLength(100)]
        [Required]
        [MinLength(1)]
        [RegularExpression("^[a-zA-Z\\-0-9]+$", ErrorMessage = "Only latin characters and dashes are allowed.")]
        public string BaseUrlPath { get; set; }

        /// <summary>
        /// Gets or sets the fully qualified path to server workflows/ 
        /// </summary>
        [Required]
        [MaxLength(1000)]
        [MinLength(1)]
        [FullyQualifiedPathRequired]
        public string EnvironmentFilesPath { get; set; }

        /// <summary>
        /// Options defining how server errors are handled.
        /// </summary>
        [Required]
        public ErrorHandlingOptionsDto ServerErrorHandlingOptions { get; set; }

        /// <summary>
        /// Options controlling whether the request samples.
        /// </summary>
        [Required]
        public RequestSamplesDto RequestSamples { get; set; }

        /// <summary>
        /// Options specifying whether end point editing features are enabled. Includes explorer with file operations, health tab etc.
        /// </summary>
        [Required]
        public EndpointEditingDto EndpointEditing { get; set; }

        /// <summary>
        /// Gets or sets the authentication settings
        /// </summary>
        [Required]
        public AuthenticationDto Authentication { get; set; }

        /// <summary>
        /// Options related to proxy servers, i.e. support for X-Forwarded-For etc.
        /// </summary>
        [Required]
        public ApiProxyOptionsDto ProxyOptions { get; set; }
    }
}
