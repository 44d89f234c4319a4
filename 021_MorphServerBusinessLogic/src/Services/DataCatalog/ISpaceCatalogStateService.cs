using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.DataCatalog
{
    public interface ISpaceCatalogStateService
    {
        /// <summary>
        /// Fills computed state values into the given entities in place of a returned list.
        /// </summary>
        Task FetchStateValues(IEnumerable<CatalogEntity> entities, IServerSpace serverSpace, CancellationToken token);

        /// <summary>
        /// Reads the state item's current computed value by catalog item id.
        /// </summary>
        Task<CatalogEntityComputedState> GetStateValue(IServerSpace space, Guid entityId, CancellationToken token);

        /// <summary>
        /// Runs a raw shared-memory key through the given state rules, so it is possible to preview
        /// the state value a sharedMemoryKey-backed state will materialize.
        /// </summary>
        Task<CatalogEntityComputedState> GetSharedMemoryAsStateValue(IServerSpace space, String sharedMemoryKey, CatalogStateRule[] rules, CancellationToken token);
    
        /// <summary>
        /// Creates a catalog state entity from the request and returns it.
        /// </summary>
        Task<CatalogEntity> CreateStateEntity(IServerSpace space, CreateStateEntityRequest request, CancellationToken token);

        /// <summary>
        /// Computes the state the template would show without saving it as an entity.
        /// </summary>
        Task<CatalogEntityComputedState> PreviewStateEntity(IServerSpace space, CatalogEntity template, CancellationToken token);

        /// <summary>
        /// An update replaces the entity definition, while a patch changes only the fields sent.
        /// </summary>
        Task<CatalogEntity> UpdateStateEntity(IServerSpace space, UpdateStateEntityRequest request, CancellationToken token);

        Task<CatalogEntity> PatchStateEntity(IServerSpace space, PatchStateEntityRequest request, CancellationToken token);

        /// <summary>
        /// Returns the shared-memory key a given state item reads. For sysId-backed states this
        /// is computed from the entity's composite key. For states with sharedMemoryKey format it
        /// is the verbatim key stored on the definition.
        /// </summary>
        Task<String> ResolveSharedMemoryKey(IServerSpace space, Guid? catalogItemId, CancellationToken token);

        /// <summary>
        /// Sets (or creates) the shared-memory entry backing a given state item.
        /// </summary>
        /// <param name="space"></param>
        /// <param name="entityId">catalog item Id (sysId)</param>
        /// <param name="value">state label value within the semantic vocabulary of the item or its meaning</param>
        /// <param name="initiatorContext"></param>
        /// <param name="token"></param>
        Task<CatalogEntityComputedState> SetStateValue(
            IServerSpace space,
            Guid entityId,
            String value,
            InitiatorContext initiatorContext,
            CancellationToken token);

        /// <summary>
        /// Maps each state name to its meaning; the names are string keys.
        /// </summary>
        Task<IReadOnlyDictionary<string, CatalogStateMeaning>> GetMeanings (IServerSpace space, CancellationToken token);
    }
}
