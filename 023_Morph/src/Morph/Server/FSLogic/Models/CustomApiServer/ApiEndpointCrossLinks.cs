using System;

using Morph.Server.FSLogic;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    [Serializable]
    public class ApiEndpointCrossLinks
    {
        /// <summary>
        /// Other endpoints that share this URL path or this project, for the endpoint in
        /// endpointId.
        /// </summary>
        internal ApiServerEndpointDefinition[] sameURLPathEndpoints;
        internal ApiServerEndpointDefinition[] sameProjectEndpoints;
        internal ApiEndpointId endpointId;
    }
}
