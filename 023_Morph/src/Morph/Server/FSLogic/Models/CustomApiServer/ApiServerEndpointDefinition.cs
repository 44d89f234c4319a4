using System;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// The id, name and URL path of an API server endpoint (an F# record: structural equality).
    /// </summary>
    [Serializable]
    public sealed class ApiServerEndpointDefinition : IEquatable<ApiServerEndpointDefinition>
    {
        public ApiServerEndpointDefinition(ApiEndpointId endpointId, string endpointName, string urlPath)
        {
            this.EndpointId = endpointId;
            this.EndpointName = endpointName;
            this.UrlPath = urlPath;
        }

        public ApiEndpointId EndpointId { get; }

        public string EndpointName { get; }

        /// <summary>The name as duplicate checks compare it (ApiServerEndpointHelper.NormalizeName).</summary>
        public string EndpointNameNormalized => ApiServerEndpointHelper.NormalizeName(this.EndpointName);

        public string UrlPath { get; }

        public string urlPath => this.UrlPath;

        public bool Equals(ApiServerEndpointDefinition other) =>
            other is not null && Equals(this.EndpointId, other.EndpointId)
            && string.Equals(this.EndpointName, other.EndpointName, StringComparison.Ordinal)
            && string.Equals(this.UrlPath, other.UrlPath, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as ApiServerEndpointDefinition);

        public override int GetHashCode() => HashCode.Combine(this.EndpointId, this.EndpointName, this.UrlPath);
    }
}
