/*
 * Keeps one feature module per server space and moves each through states such as Initializing,
 * Reloading, Operating, NotLicensed, Disabled and the error states, based on the space's feature
 * settings and a licence limit. RestartAsync, TurnOnOffConfiguration, InitAsync and
 * RefreshStatesAsync each take the semaphore, then pass a module list to ApplyCollectionAsync.
 * That method records the prior states, lets RebuildCollectionStatesAsync reprocess every module
 * and drop modules whose space is gone, then swaps in the new collection and publishes change
 * events. Readers such as GetForSpace read the current collection without taking the lock.
 */
using Morph.FSContracts;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;

namespace Morph.Server.BusinessLogic.Services.SpaceTasks;

public abstract partial class BaseSpaceFeatureOrchestrator<TFeatureConfiguration, TFeatureModule, TFeatureModel>
    where TFeatureConfiguration : FeatureConfigurationBase
    where TFeatureModule : ISpaceFeatureModule<TFeatureModel>
{
    protected readonly ISpacesService SpacesService;
    protected readonly SpaceFeatureType SpaceFeatureType;
    /// <summary>
    /// Admits one caller at a time, so the four mutating entry points never rebuild the collection
    /// concurrently.
    /// </summary>
    protected readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Replaced as a whole in ApplyCollectionAsync rather than edited in place, so lock-free
    /// readers see either the old collection or the new one.
    /// </summary>
    protected ImmutableDictionaryCollection<TFeatureModule> _imCollection = new();

    protected BaseSpaceFeatureOrchestrator(ISpacesService spacesService, IEventBusPipe pipe, SpaceFeatureType spaceFeatureType)
    {
        Pipe = pipe;
        SpacesService = spacesService;
        SpaceFeatureType = spaceFeatureType ?? throw new ArgumentNullException(nameof(spaceFeatureType));
    }

    public async Task RestartAsync(IServerSpace space, TFeatureConfiguration configuration)
    {
        await _semaphoreSlim.WaitAsync().ConfigureAwait(false);
        try
        {
            // Captured before the state changes below; this method never adds or removes modules,
            // it only re-runs the existing set.
            ImmutableDictionaryCollection<TFeatureModule> collection = _imCollection;

            // When the configuration switch is off, no state is touched here, and the rebuild
            // alone decides the outcome from the space's own feature flags.
            if (configuration.Switch.IsEnabled)
            {
                var maybeOldModule = _imCollection.TryGetBySpaceName(space.Name);
                if (OptionExt.IsSome(maybeOldModule))
                {
                    if (maybeOldModule.Value.FeatureState is SpaceFeatureState<TFeatureModel>.Operating state)
                    {
                        await maybeOldModule.Value.SetStateAsync(SpaceFeatureState<TFeatureModel>.NewReloading(state.Item));
                    }
                    else
                    {
                        // A module in any state other than Operating is reset to Initializing, so
                        // ProcessItemAsync will build its model again.
                        await maybeOldModule.Value.SetStateAsync(SpaceFeatureState<TFeatureModel>.Initializing);
                    }
                }
            }

            var complexCollection = new List<TFeatureModule>(collection.GetAll());

            await ApplyCollectionAsync(complexCollection);
        }
        finally
        {
            _semaphoreSlim.Release();
        }
    }

    public async Task TurnOnOffConfiguration(IServerSpace space, TFeatureConfiguration configuration)
    {
        await _semaphoreSlim.WaitAsync().ConfigureAwait(false);
        try
        {
            ImmutableDictionaryCollection<TFeatureModule> collection = _imCollection;

            if (configuration.Switch.IsEnabled)
            {
                // An Operating module is marked Reloading before it is replaced, so the old
                // model's holder sees the change.
                var maybeOldModule = _imCollection.TryGetBySpaceName(space.Name);
                if (OptionExt.IsSome(maybeOldModule))
                {
                    if (maybeOldModule.Value.FeatureState is SpaceFeatureState<TFeatureModel>.Operating state)
                    {
                        await maybeOldModule.Value.SetStateAsync(SpaceFeatureState<TFeatureModel>.NewReloading(state.Item));
                    }
                }

                // Puts a new module from newFeatureModule_Initialized in place of any module for
                // this space, and the rebuild then initializes it. When the switch is off, the
                // unchanged snapshot from above is used.
                collection = _imCollection.AddOrUpdate(newFeatureModule_Initialized(space));
            }

            var complexCollection = new List<TFeatureModule>(collection.GetAll());

            await ApplyCollectionAsync(complexCollection);
        }
        finally
        {
            _semaphoreSlim.Release();
        }
    }

    protected async Task ApplyCollectionAsync(List<TFeatureModule> collection)
    {
        // Records states before the rebuild, because SetStateAsync changes each module's
        // FeatureState. ToDictionary throws if two modules share a name.
        var prevDict = collection
            .ToDictionary(x => x.GetName(), x => x.FeatureState);

        var modules = await RebuildCollectionStatesAsync(collection);

        // Published only after every module has been processed, so readers never see a
        // half-rebuilt collection.
        _imCollection = new ImmutableDictionaryCollection<TFeatureModule>(modules);

        var changes = EnumerateStateChangedEvents(prevDict, modules);

        TriggerStateChanged(changes);
    }

    protected async Task<List<TFeatureModule>> RebuildCollectionStatesAsync(List<TFeatureModule> collection)
    {
        int licensedCount = GetMaxLicensedSpacesCount();

        // Modules whose space TryGetSpace no longer finds are dropped here and will be missing
        // from the new collection.
        var zipped = collection
            .OrderByDescending(x => x.GetName())
            .Select(x => (module: x, space: SpacesService.TryGetSpace(x.GetName())))
            .Where(x => OptionExt.IsSome(x.space))
            .ToList();

        // Counts every existing space that has the feature enabled. The licence check compares
        // this one total with the limit, so all modules get the same licence errors.
        int requestedLicensesCount = zipped.Count(x => IsFeatureEnabled(x.space.Value.SpaceFeatures));

        // Walks the descending list from its end, so modules are processed in ascending name
        // order: names c, b, a are stored as c, b, a and handled as a, b, c.
        for (int i = zipped.Count - 1; i > -1; i--)
        {
            var (module, maybeSpace) = zipped[i];
            await ProcessItemAsync(maybeSpace.Value, module, licensedCount, requestedLicensesCount);
        }

        // Keeps the descending name order of zipped.
        return new List<TFeatureModule>(zipped.Select(x => x.module));
    }

    protected async Task ProcessItemAsync(IServerSpace space, TFeatureModule module, int licensedCount, int requestedCount)
    {
        var licenseErrors = GetLicenseErrors(licensedCount, requestedCount);
        var hasLicenseErrors = licenseErrors.Length != 0;
        // The decision uses the space's current feature flags, not the configuration passed to the
        // public methods.
        if (IsFeatureEnabled(space.SpaceFeatures))
        {
            //using license errors array detect changes after which we have to update state
            if (hasLicenseErrors &&
                module.FeatureState.IsSuccessfullyActivated())
            {
                await module
                    .SetStateAsync(SpaceFeatureState<TFeatureModel>.NewNotLicensed(licenseErrors));
            }

            // Only modules waiting for a model are (re)built. An Operating module with no licence
            // errors keeps its model, and error states other than NotLicensed stay as they are.
            if (module.FeatureState.IsInitializing ||
                module.FeatureState.IsNotLicensed ||
                module.FeatureState.IsReloading)
            {
                try
                {
                    if (!hasLicenseErrors)
                    {
                        // Builds a model only when the licence check is clean. A NotLicensed
                        // module therefore becomes Operating again on a later refresh once the
                        // licence allows it.
                        TFeatureModel state = await CreateAndInitializeFeatureModelAsync(space);

                        await module
                            .SetStateAsync(SpaceFeatureState<TFeatureModel>.NewOperating(state));
                    }
                    else
                    {
                        await module
                            .SetStateAsync(SpaceFeatureState<TFeatureModel>.NewNotLicensed(licenseErrors));
                    }
                }
                catch (FeatureConfigurationException configEx)
                {
                    // Configuration errors are stored in the state without being logged.
                    await module
                        .SetStateAsync(SpaceFeatureState<TFeatureModel>.NewConfigurationError(configEx));
                }
                catch (FeatureInitializationException loadEx)
                {
                    Pipe.LogException(loadEx, "Failed to initialize feature in space " + space.Name);

                    await module
                        .SetStateAsync(SpaceFeatureState<TFeatureModel>.NewFatalLoadError(loadEx));
                }
                catch (Exception e)
                {
                    Pipe.LogException(e, "Failed to initialize feature in space " + space.Name);

                    // Any other exception is logged and wrapped in a retryable initialization
                    // exception, so it ends up in the same FatalLoadError state.
                    await module
                        .SetStateAsync(SpaceFeatureState<TFeatureModel>.NewFatalLoadError(new GeneriсRetryableFeatureInitializationException(e.Message, e)));
                }
            }
        }
        else
        {
            // A disabled space always ends Disabled, whatever state it had.
            await module
                .SetStateAsync(SpaceFeatureState<TFeatureModel>.Disabled);
        }
    }

    protected abstract bool IsFeatureEnabled(ServerSpaceFeatures valueSpaceFeatures);

    public async Task InitAsync(CancellationToken cancellationToken)
    {
        // The cancellation token is checked only while waiting and while building modules, and is
        // not passed to ApplyCollectionAsync.
        await _semaphoreSlim.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Starts from an empty list, so any earlier modules are discarded rather than merged.
            var complexCollection = new List<TFeatureModule>();
            
            foreach (var space in SpacesService.Spaces)
            {
                cancellationToken.ThrowIfCancellationRequested();
                
                var module = newFeatureModule_Initialized(space);

                complexCollection.Add(module);
            }
            
            await ApplyCollectionAsync(complexCollection);
        }
        finally
        {
            _semaphoreSlim.Release();
        }
    }

    protected abstract TFeatureModule newFeatureModule_Initialized(IServerSpace space);

    public Microsoft.FSharp.Core.FSharpOption<TFeatureModule> GetForSpace(IServerSpace serverSpace)
    {
        return _imCollection.TryGetBySpaceName(serverSpace.Name);
    }

    public Microsoft.FSharp.Core.FSharpOption<TFeatureModule> GetForSpace(string spaceName)
    {
        return _imCollection.TryGetBySpaceName(spaceName);
    }

    /// <summary>
    /// Filters the current snapshot without taking the lock, so the result may lag behind a rebuild
    /// that is running.
    /// </summary>
    public TFeatureModule[] GetAllActiveFeatures()
    {
        return _imCollection
            .GetAll()
            .Where(x => x.FeatureState.IsSuccessfullyActivated())
            .ToArray();
    }

    /// <summary>
    /// Re-runs licence and enablement checks on the current modules without adding any, e.g. after
    /// the licence limit or space flags change.
    /// </summary>
    public async Task RefreshStatesAsync(CancellationToken none)
    {
        await _semaphoreSlim.WaitAsync(none).ConfigureAwait(false);
        try
        {
            var modules = new List<TFeatureModule>(_imCollection.GetAll());
            await ApplyCollectionAsync(modules);
        }
        finally
        {
            _semaphoreSlim.Release();
        }
    }

    protected abstract Task<TFeatureModel> CreateAndInitializeFeatureModelAsync(IServerSpace space);

    protected virtual void TriggerStateChanged(SpaceFeatureStateChangedData<TFeatureModel>[] changes)
    {
        // Nothing is published for an empty change set. Otherwise one combined event is queued
        // first, then one event per change, in array order.
        if (changes == null)
            throw new ArgumentNullException(nameof(changes));
        if (changes.Length == 0)
            return;

        Pipe.EnqueueEvent(CreateChangedMultiEvent(changes));
        for (int i = 0; i < changes.Length; i++)
        {
            Pipe.EnqueueEvent(CreateChangedSingleEvent(changes[i]));
        }
    }

    /// <summary>
    /// An empty array means the requested count is within the licence. Any entry blocks activation
    /// and becomes the NotLicensed payload.
    /// </summary>
    protected abstract string[] GetLicenseErrors(int licensedCount, int requestedCount);

    protected abstract int GetMaxLicensedSpacesCount();

    protected abstract EventBase CreateChangedMultiEvent(SpaceFeatureStateChangedData<TFeatureModel>[] change);

    protected abstract EventBase CreateChangedSingleEvent(SpaceFeatureStateChangedData<TFeatureModel> change);

    protected IEventBusPipe Pipe { get; }
}
