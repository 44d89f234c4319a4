using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels
{
    /// <summary>
    /// Defines HTTP request model for updating an endpoint
    /// </summary>
    public interface IUpdateEndpointRequest<TId>
    {
        TId Id { get; }
        string EndpointName { get; }
        string UrlPath { get; }
        CustomApiEndpointToggle State { get; }
        /// <summary>
        /// The version condition guards against overwriting a concurrent change to the endpoint.
        /// </summary>
        DocumentVersionMatchCondition RowVersion { get; }
    }
}
