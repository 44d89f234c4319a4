using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels
{
    /// <summary>
    /// Defines HTTP request model for deleting an endpoint
    /// </summary>
    public interface IDeleteEndpointRequest<TId>
    {
        TId Id { get; }
        /// <summary>
        /// Version condition for optimistic concurrency on delete.
        /// </summary>
        DocumentVersionMatchCondition RowVersion { get; }
    }
}
