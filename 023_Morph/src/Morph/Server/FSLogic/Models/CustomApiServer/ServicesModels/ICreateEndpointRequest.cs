using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels
{
    /// <summary>
    /// Defines HTTP request model for creating an endpoint
    /// </summary>
    public interface ICreateEndpointRequest
    {
        /// <summary>
        /// Every field is optional here, unlike the plain fields of IUpdateEndpointRequest.
        /// </summary>
        FSharpOption<string> EndpointName { get; }
        FSharpOption<string> UrlPath { get; }
        FSharpOption<CustomApiEndpointToggle> State { get; }
    }
}
