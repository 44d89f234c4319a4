/*
 * Declares evaluation of a catalog entity in a space, generic over the entity result type.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators
{
    /// <summary>
    /// The in modifier makes the evaluator contravariant in its result type, which is constrained
    /// to CatalogEntityResult.
    /// </summary>
    public interface ICatalogEntityEvaluator<in TEntityResult>
        where TEntityResult : CatalogEntityResult
    {
        /// <summary>
        /// Override parameters are passed alongside the entity and the entity result, with
        /// cancellation.
        /// </summary>
        Task<CatalogEvaluatedEntity> EvaluateAsync(
            IServerSpace space, 
            CatalogEntity entity,
            TEntityResult assetResult,
            CatalogEvaluateAssetParameter[] overrideParameters,
            CancellationToken token);

        /// <summary>
        /// The embedded variant takes a Guid item id instead of a full CatalogEntity, and its other
        /// inputs match EvaluateAsync.
        /// </summary>
        Task<CatalogEvaluatedEntity> EvaluateEmbeddedAsync(
            IServerSpace space, 
            Guid itemId,
            TEntityResult assetResult,
            CatalogEvaluateAssetParameter[] overrideParameters,
            CancellationToken token);
    }
}
