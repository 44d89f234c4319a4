/*
 * Links one API endpoint to the other endpoint definitions that share its project or its URL path.
 * The constructor requires the id and swaps null arrays for empty ones, so both array properties
 * are never null when built through it.
 */
using System;

using Morph.Server.FSLogic;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    [Serializable]
    public class ApiEndpointCrossLinks
    {
        internal ApiServerEndpointDefinition[] sameURLPathEndpoints;
        internal ApiServerEndpointDefinition[] sameProjectEndpoints;
        internal ApiEndpointId endpointId;

        /// <summary>
        /// The argument order is project endpoints before URL-path endpoints; both are the same
        /// array type, so swapped arguments still compile.
        /// </summary>
        public ApiEndpointCrossLinks(ApiEndpointId endpointId, ApiServerEndpointDefinition[] sameProjectEndpoints, ApiServerEndpointDefinition[] sameURLPathEndpoints)
        {
            // A null id throws ArgumentNullException, so Empty(null) throws too.
            this.endpointId = endpointId ?? throw new ArgumentNullException(nameof(endpointId));
            // For example, new ApiEndpointCrossLinks(id, null, null) ends up equal in content to
            // Empty(id): two empty arrays.
            this.sameProjectEndpoints = sameProjectEndpoints ?? Array.Empty<ApiServerEndpointDefinition>();
            this.sameURLPathEndpoints = sameURLPathEndpoints ?? Array.Empty<ApiServerEndpointDefinition>();
        }

        /// <summary>
        /// No other endpoint shares the project or the URL path and method.
        /// </summary>
        public static ApiEndpointCrossLinks Empty(ApiEndpointId endpointId) =>
            new ApiEndpointCrossLinks(endpointId, Array.Empty<ApiServerEndpointDefinition>(), Array.Empty<ApiServerEndpointDefinition>());

        public ApiEndpointId EndpointId => this.endpointId;

        public ApiServerEndpointDefinition[] SameProjectEndpoints => this.sameProjectEndpoints;

        public ApiServerEndpointDefinition[] SameURLPathEndpoints => this.sameURLPathEndpoints;
    }
}
