using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.MutableStates;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.DataCatalog
{
    public interface ISpaceCatalogMetricService
    {
        /// <summary>
        /// Fills computed metric values into the given entities in place of a returned list.
        /// </summary>
        Task FetchMetricValues (IEnumerable<CatalogEntity> entities, IServerSpace serverSpace, CancellationToken token);

        /// <summary>
        /// Pages through shared-memory keys with the given prefix; offset skips records and limit
        /// caps the page size.
        /// </summary>
        Task<List<SharedMemoryListRecord>> ListKeys(IServerSpace space, string keyStartsWith, Int32 offset, Int32 limit, CancellationToken token);

        /// <summary>
        /// Creates a catalog metric entity from the request and returns it.
        /// </summary>
        Task<CatalogEntity> CreateMetricEntity(IServerSpace space, CreateMetricEntityRequest request, CancellationToken token);

        /// <summary>
        /// Computes the value the template would show without saving it as an entity.
        /// </summary>
        Task<CatalogEntityComputedMetric> PreviewMetricEntity(IServerSpace space, CatalogEntity itemTemplate, CancellationToken token);

        /// <summary>
        /// An update replaces the entity definition, while a patch changes only the fields sent.
        /// </summary>
        Task<CatalogEntity> UpdateMetricEntity(IServerSpace space, UpdateMetricEntityRequest request, CancellationToken token);

        Task<CatalogEntity> PatchMetricEntity(IServerSpace space, PatchMetricEntityRequest request, CancellationToken token);

        /// <summary>
        /// Sets the in-memory shared-memory cell that backs a given metric to the given value.
        /// </summary>
        /// <param name="space"></param>
        /// <param name="entityId">catalog item Id (sysId)</param>
        /// <param name="value">new value; 'null' is valid for uncalculated / unknown metrics</param>
        /// <param name="initiatorContext"></param>
        /// <param name="token"></param>
        Task<CatalogEntityComputedMetric> SetMetricValue(IServerSpace space, Guid entityId, Decimal? value, InitiatorContext initiatorContext, CancellationToken token);
        
        /// <summary>
        /// Reads the metric's current computed value by catalog item id.
        /// </summary>
        Task<CatalogEntityComputedMetric> GetMetricValue(IServerSpace space, Guid id, CancellationToken token);

        /// <summary>
        /// Adds a delta to the in-memory shared-memory cell that backs a given metric and
        /// returns the new stored value.
        /// </summary>
        Task<CatalogEntityComputedMetric> IncrementMetricValue(IServerSpace space, Guid entityId, Decimal? value, InitiatorContext initiatorContext, CancellationToken token);

        /// <summary>
        /// Runs given raw shared-memory key through the given metric format, so it is possible to
        /// preview how a freeform sharedMemoryKey metric will materialize.
        /// </summary>
        Task<CatalogEntityComputedMetric> GetSharedMemoryAsMetricValue(IServerSpace space, string sharedMemoryKey, CatalogMetricFormat formatDefinition, CancellationToken token);

        /// <summary>
        /// Returns the shared-memory key a given metric reads/writes. For sysId-backed metrics this is
        /// computed from the entity's composite key. For metrics with sharedMemoryKey format it is the
        /// verbatim key stored on the definition.
        /// </summary>
        Task<String> ResolveSharedMemoryKey(IServerSpace space, Guid? catalogItemId, CancellationToken token);
    }
}
