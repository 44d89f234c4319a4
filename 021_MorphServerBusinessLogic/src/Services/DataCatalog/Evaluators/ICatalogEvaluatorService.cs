/*
 * Declares the catalog evaluation entry points for a space: one evaluates a catalog entity with
 * parameter overrides.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Boards;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators
{
    public interface ICatalogEvaluatorService
    {
        Task<CatalogEvaluatedEntity> EvaluateAsync(
            IServerSpace space, 
            CatalogEntity entity,
            CatalogEvaluateAssetParameter[] overrideParameters,
            CancellationToken token);

        /// <summary>
        /// The other evaluates a board section, and both produce a CatalogEvaluatedEntity.
        /// </summary>
        Task<CatalogEvaluatedEntity> EvaluateSectionAsync (
            IServerSpace space,
            BoardSection section,
            CancellationToken token);
    }
}
