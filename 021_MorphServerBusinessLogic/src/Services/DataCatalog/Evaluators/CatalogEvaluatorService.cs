/*
 * Turns a catalog asset or a board section into a CatalogEvaluatedEntity by dispatching to one of
 * four typed evaluators, then stamping the asset's full path on the result. Direct asset
 * evaluation picks the evaluator from the runtime type of the entity's result detail and uses its
 * non-embedded path with the caller's override parameters. Board sections are first resolved to a
 * catalog entry through the space's repository and use the embedded path with no overrides.
 * Missing assets and unsupported types surface as ApiBadRequestException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Boards;
using Morph.Server.BusinessLogic.Boards.Tableau;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;

namespace Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators
{
    public class CatalogEvaluatorService : ICatalogEvaluatorService
    {
        /// <summary>
        /// Used only by EvaluateSectionAsync, to reach the space's catalog repository and look up
        /// the entry a section points to.
        /// </summary>
        private readonly ISpaceCatalogServicesOrchestrator _catalogOrchestrator;
        private readonly ICatalogEntityEvaluator<CatalogTableauAssetResult> _tableauEvaluator;
        private readonly ICatalogEntityEvaluator<CatalogPowerBiAssetResult> _powerBiEvaluator;
        private readonly ICatalogEntityEvaluator<CatalogStaticServerFileResult> _staticFileEvaluator;
        private readonly ICatalogEntityEvaluator<CatalogFolderResult> _folderEvaluator;

        public CatalogEvaluatorService(
            ICatalogEntityEvaluator<CatalogTableauAssetResult> tableauEvaluator,
            ICatalogEntityEvaluator<CatalogPowerBiAssetResult> powerBiEvaluator,
            ICatalogEntityEvaluator<CatalogStaticServerFileResult> staticFileEvaluator,
            ICatalogEntityEvaluator<CatalogFolderResult> folderEvaluator,
            ISpaceCatalogServicesOrchestrator catalogOrchestrator)
        {
            _tableauEvaluator = tableauEvaluator;
            _powerBiEvaluator = powerBiEvaluator;
            _staticFileEvaluator = staticFileEvaluator;
            _folderEvaluator = folderEvaluator;
            _catalogOrchestrator = catalogOrchestrator;
        }

        /// <summary>
        /// Non-embedded evaluation of a catalog entry; overrideParameters go unchanged to the
        /// chosen evaluator, which decides whether it uses them.
        /// </summary>
        public async Task<CatalogEvaluatedEntity> EvaluateAsync(
            IServerSpace space, CatalogEntity entity, CatalogEvaluateAssetParameter[] overrideParameters, 
            CancellationToken token)
        {
            CatalogEvaluatedEntity evaluatedEntity = null;

            // The null-conditional means a null entity and an entity with no result detail both
            // reach the null case, so both report "Asset is not found" rather than a
            // NullReferenceException.
            switch (entity?.ResultDetail)
            {
                case CatalogTableauAssetResult tableauResult:
                    evaluatedEntity = await _tableauEvaluator.EvaluateAsync(
                        space, entity, tableauResult, overrideParameters, token);
                    break;
                case CatalogPowerBiAssetResult powerBiResult:
                    evaluatedEntity = await _powerBiEvaluator.EvaluateAsync(
                        space, entity, powerBiResult, overrideParameters, token);
                    break;
                case CatalogStaticServerFileResult fileResult:
                    evaluatedEntity = await _staticFileEvaluator.EvaluateAsync(
                        space, entity, fileResult, overrideParameters, token);
                    break;
                case CatalogFolderResult folderResult:
                    evaluatedEntity = await _folderEvaluator.EvaluateAsync(
                        space, entity, folderResult, overrideParameters, token);
                    break;
                case null:
                    throw new ApiBadRequestException("Asset is not found");
                // Any other result-detail type, including one added later without a matching case
                // here, is rejected as a bad request.
                default:
                    throw new ApiBadRequestException("Asset is of type that cannot be evaluated");
            }
            
            // An evaluator may return null; then no path is stamped and null goes back to the
            // caller.
            if (evaluatedEntity != null)
            {
                evaluatedEntity.AssetFullPath = entity.FullPath;
            }

            return evaluatedEntity;
        }

        /// <summary>
        /// Evaluates a board section as embedded content; only TableauSection is handled, and every
        /// other section type is rejected as a bad request.
        /// </summary>
        public async Task<CatalogEvaluatedEntity> EvaluateSectionAsync(IServerSpace space, BoardSection section, CancellationToken token)
        {
            switch (section)
            {
                case TableauSection tableauSection:
                    //Parameter overrides not supported
                    Guid? itemId = tableauSection.CatalogItemId;
                    // A section that has not been linked to a catalog item yet has a null
                    // CatalogItemId, which is reported rather than looked up.
                    if (itemId == null)
                        throw new ApiBadRequestException("Section is not associated with any asset yet");

                    var repository = _catalogOrchestrator.GetRepository(space);
                    // A section can still point to an id whose catalog entry has since
                    // disappeared, so a null lookup result is its own error case.
                    var entity = repository.Get(itemId.Value);
                    if (entity == null)
                        throw new ApiBadRequestException("Section is associated with an asset that is not found");

                    // The linked entry must still hold a Tableau result; if it now holds a
                    // different asset type, it cannot feed a Tableau section.
                    if (!(entity.ResultDetail is CatalogTableauAssetResult result))
                        throw new ApiBadRequestException("Section is of type that cannot be evaluated");

                    // The empty collection expression passes no overrides, and the section's item
                    // id becomes the Id of the embedded result.
                    CatalogEvaluatedEntity evaluated = await _tableauEvaluator.EvaluateEmbeddedAsync(space, 
                        itemId.Value, result, [], token);
                    evaluated.AssetFullPath = entity.FullPath;
                    return evaluated;
                default:
                    throw new ApiBadRequestException("Section is of type that cannot be evaluated");
            }
        }
    }
}
