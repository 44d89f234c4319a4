using Morph.Server.Dto.V1.Spaces;
using Newtonsoft.Json;
using System;

namespace Morph.Server.Dto.V1.CustomApiServer.Environments
{
    /// <summary>
    /// Represents an environment in the custom API server. An environment is a set of settings with shared properties and base folder from which the relevant endpoints are deployed.
    /// </summary>
    public sealed class ApiEnvironmentDto
    {
        /// <summary>
        /// Gets environment settings.
        /// </summary>
        [JsonProperty("settings")]
        public ApiEnvironmentSettingsDto Settings { get; }

        /// <summary>
        /// Gets set of spaces whitelisted additionally to the base folder. These will be available for reading and workflow sources if custom project is overspecified.
        /// </summary>
        [JsonProperty("baseFolderSharing")]
        public BaseFolderSharingDto[] BaseFolderSharing { get; } = new BaseFolderSharingDto[0];

        /// <summary>
        /// Gets state.
        /// </summary>
        [JsonProperty("state")]
        public SpaceFeatureStateDto State { get; }


        /// <summary>
        /// Gets allowance to http methods.
        /// </summary>
        [JsonProperty("httpMethodsAllowance")]
        public HttpMethodAllowanceCollectionDto HttpMethodsAllowance { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiEnvironmentDto" /> class.
        /// </summary>
        /// <param name="settings">Environment settings.</param>
        /// <param name="baseFolderSharing">Set of spaces that will be shared additionally to the base folder. </param>
        /// <param name="state">Run-time state details.</param>
        /// <param name="httpMethodsAllowance">Allowance regarding http methods.</param>
        public ApiEnvironmentDto(ApiEnvironmentSettingsDto settings, BaseFolderSharingDto[] baseFolderSharing, SpaceFeatureStateDto state, HttpMethodAllowanceCollectionDto httpMethodsAllowance)
        {
            // All four arguments are required. Passing null for baseFolderSharing throws rather
            // than falling back to the empty-array initializer.
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            BaseFolderSharing = baseFolderSharing ?? throw new ArgumentNullException(nameof(baseFolderSharing));
            State = state ?? throw new ArgumentNullException(nameof(state));
            HttpMethodsAllowance = httpMethodsAllowance ?? throw new ArgumentNullException(nameof(httpMethodsAllowance));
        }
    }
}
