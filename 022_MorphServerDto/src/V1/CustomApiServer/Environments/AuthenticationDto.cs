using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.CustomApiServer.Environments
{
    /// <summary>
    /// Wrapping the configuration around the api authentication
    /// </summary>
    public sealed class AuthenticationDto : IValidatableObject
    {
        /// <summary>
        /// The authentication mode - none or api keys
        /// </summary>
        public AuthenticationModeDto AuthenticationMode { get; set; }

        /// <summary>
        /// In case of api keys authentication mode this defines where to look for the api key - in request header or in url. Null in any other case
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ApiKeyLocationDto? ApiKeyLocation { get; set; }

        /// <summary>
        /// In case of api keys authentication mode this defines the name of the request header 
        /// or the name of the url parameter where to look for the api key
        /// </summary>
        [MaxLength(100)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ApiKeyPropertyName { get; set; }

        /// <summary>
        /// Validates the instance.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // The key settings are checked only in ApiKeys mode. Other modes never produce errors
            // here.
            if (AuthenticationMode == AuthenticationModeDto.ApiKeys)
            {
                // A null or unknown location adds no error, so the name is checked only for header
                // or url parameter.
                if (ApiKeyLocation == ApiKeyLocationDto.RequestHeader)
                {
                    // Whitespace-only names count as missing. MaxLength(100) still applies
                    // separately.
                    if (string.IsNullOrWhiteSpace(ApiKeyPropertyName))
                    {
                        yield return new ValidationResult($"Header name required", new[] { nameof(ApiKeyPropertyName) });
                    }
                }
                else if (ApiKeyLocation == ApiKeyLocationDto.UrlParameter)
                {
                    // Same rule as for headers, with a different message.
                    if (string.IsNullOrWhiteSpace(ApiKeyPropertyName))
                    {
                        yield return new ValidationResult($"Url parameter name required", new[] { nameof(ApiKeyPropertyName) });
                    }
                }
            }
        }
    }
}
