/*
 * Runs the Data Catalog feature for each server space on top of BaseSpaceFeatureOrchestrator,
 * which calls the overrides here. Those overrides supply the pieces that depend on the catalog:
 * the new module, the enabled check, how a repository is built, the license limit and its
 * messages, and the state-change events. Callers get the per-space CatalogRepository, and the
 * boards, issues and querybook repositories taken from it, through GetRepository. GetRepository
 * returns a repository only when the feature state is Operating or Reloading.
 */
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Boards.Repository;
using Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;
using Morph.Server.BusinessLogic.Services.SpaceTasks;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.BusinessLogic.Services;

public sealed class SpaceCatalogServicesOrchestrator : BaseSpaceFeatureOrchestrator<DataCatalogFeatureConfiguration, CatalogRepositoryModule, Catalog.CatalogRepository>, ISpaceCatalogServicesOrchestrator
{
    private readonly ICatalogPlatformService _catalogPlatformService;

    /// <summary>
    /// The repository lives in a "catalog" folder under the space root, so a root of /data/s1 gives
    /// /data/s1/catalog.
    /// </summary>
    private static string GetCatalogRepoPath(IServerSpace space) => Path.Combine(space.SpaceRootFolder, "catalog");

    public SpaceCatalogServicesOrchestrator(ICatalogPlatformService catalogPlatformService, ISpacesService spacesService, IEventBusPipe<SpaceCatalogServicesOrchestrator> pipe) : base(spacesService, pipe, SpaceFeatureType.DataCatalog)
    {
        _catalogPlatformService = catalogPlatformService;
    }

    /// <summary>
    /// Each new module starts in the Initializing state, so GetRepository rejects it until its
    /// state changes.
    /// </summary>
    protected override CatalogRepositoryModule newFeatureModule_Initialized(IServerSpace space)
    {
        return new CatalogRepositoryModule(space.Name, SpaceFeatureState<Catalog.CatalogRepository>.Initializing);
    }

    protected override bool IsFeatureEnabled(ServerSpaceFeatures valueSpaceFeatures)
    {
        return valueSpaceFeatures.DataCatalog.IsEnabled;
    }

    protected override Task<Catalog.CatalogRepository> CreateAndInitializeFeatureModelAsync(IServerSpace serverSpace)
    {
        Catalog.CatalogRepository repo = new Catalog.CatalogRepository(GetCatalogRepoPath(serverSpace), serverSpace.SpaceSettings);
        // This List call with arguments null, 0 and 1 runs during creation, so any exception it
        // raises comes out of this method.
        repo.List(null, 0, 1);
        repo.UpdateSpaceSettings(serverSpace.SpaceSettings);
        return Task.FromResult(repo);
    }

    public BoardsRepository GetBoardsRepository(IServerSpace serverSpace)
    {
        return GetRepository(serverSpace).GetBoardsRepository();
    }

    public IssuesRepository GetIssuesRepository(IServerSpace serverSpace)
    {
        return GetRepository(serverSpace).GetIssuesRepository();
    }

    public Morph.Server.BusinessLogic.Querybooks.Repository.QuerybookRepository GetQuerybookRepository(IServerSpace serverSpace)
    {
        return GetRepository(serverSpace).GetQuerybookRepository();
    }

    public Catalog.CatalogRepository GetRepository(IServerSpace serverSpace)
    {
        // GetForSpace gives an optional module; a space with no module fails here.
        var repo = GetForSpace(serverSpace);
        if (repo.IsNone()) throw new Exception("Catalog is disabled or not properly initialized");
        Catalog.CatalogRepository repository;

        var state = repo.Value.FeatureState;
        if (state.IsDisabled) throw new Exception("Catalog is disabled");
        // Disabled and Initializing are checked first, each with its own message, so the switch
        // below handles only the remaining states.
        if (state.IsInitializing) throw new Exception("Catalog is initializing");

        switch (state)
        {
            case SpaceFeatureState<Catalog.CatalogRepository>.Operating operating:
                repository = operating.Item;
                break;
            case SpaceFeatureState<Catalog.CatalogRepository>.Reloading reloading:
                repository = reloading.Item;
                break;
            case SpaceFeatureState<Catalog.CatalogRepository>.NotLicensed notLicensed:
                // For NotLicensed, only the last reason text becomes the message.
                throw new Exception(notLicensed.reason.Last());
            case SpaceFeatureState<Catalog.CatalogRepository>.ConfigurationError error:
                throw error.Item;
            case SpaceFeatureState<Catalog.CatalogRepository>.FatalLoadError error:
                throw error.Item;
            default:
                throw new NotSupportedException();
        }

        // The space's current settings are applied on every lookup. The repository returned is the
        // one UpdateSpaceSettings gives back.
        return repository.UpdateSpaceSettings(serverSpace.SpaceSettings);
    }

    /// <summary>
    /// Returns an empty array when the request fits the license. With licensedCount 0, only the
    /// "doesn't allow" message is added. With licensedCount 1 and requestedCount 3, the message
    /// says "one space". With 2 it says "2 spaces". When licensedCount is at or above
    /// UnlimitedSpacesConstant, the list stays empty.
    /// </summary>
    protected override string[] GetLicenseErrors(int licensedCount, int requestedCount)
    {
        if (requestedCount <= licensedCount) return new string[] { };

        List<string> errorList = new List<string>(2);
        if (licensedCount == 0) errorList.Add("Your license doesn't allow Catalog.");

        if (licensedCount > 0 && licensedCount < _catalogPlatformService.UnlimitedSpacesConstant && requestedCount > licensedCount)
        {
            var p2 = licensedCount == 1 ? "one space" : $"{licensedCount} spaces";
            var msg = $"Your current Server licenses permits the Catalog only on {p2}. Please disable the Catalog in all spaces except one.";
            errorList.Add(msg);
        }

        return errorList.ToArray();
    }

    protected override int GetMaxLicensedSpacesCount()
    {
        return _catalogPlatformService.MaxCatalogServerSpaces;
    }

    /// <summary>
    /// Builds the event for a batch of state changes; a single change is wrapped by
    /// CreateChangedSingleEvent below.
    /// </summary>
    protected override EventBase CreateChangedMultiEvent(SpaceFeatureStateChangedData<Catalog.CatalogRepository>[] change)
    {
        if (change is null) throw new ArgumentNullException(nameof(change));
        return new DataCatalogSpaceFeatureMultiStateChanged(change);
    }

    /// <summary>
    /// The parameter is nullable but null is rejected, so every event carries a change.
    /// </summary>
    protected override EventBase CreateChangedSingleEvent(SpaceFeatureStateChangedData<Catalog.CatalogRepository>? change)
    {
        if (change is null) throw new ArgumentNullException(nameof(change));
        return new DataCatalogSpaceFeatureStateChanged(change);
    }
}
