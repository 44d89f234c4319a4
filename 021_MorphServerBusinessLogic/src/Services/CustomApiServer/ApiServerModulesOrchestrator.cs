/*
 * Keeps one custom API server module per space and recomputes every module's state whenever that
 * set changes. Lookups read the current collection without locking, while each mutating entry
 * point takes a one-slot semaphore, builds a new collection and passes it to ApplyCollection.
 * ApplyCollection assigns cross links, turns base-URL clashes into configuration errors, hands out
 * the licensed number of operating slots in order, then swaps in the collection and publishes
 * state-change events measured against the previous collection.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Platform;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    public partial class ApiServerModulesOrchestrator:IApiServerModulesOrchestrator, IApiServerRoutedModules
    {

        private readonly IApiServerModulesLoader _serverModulesLoader;
        private readonly IApiModulesCrossLinkFinder _apiModulesCrossLinkFinder;
        private readonly IApiServerPlatformService _apiServerPlatformService;
        private readonly IEventBusPipe<ApiServerModulesOrchestrator> _eventBusPipe;
        /// <summary>
        /// Serializes every mutating call. ApplyCollection does not take it, so it must only run
        /// while the caller holds it; SemaphoreSlim is not re-entrant, so a public mutator called
        /// from inside another would deadlock.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

        /// <summary>
        /// The current snapshot. This class reassigns it with a whole new collection rather than
        /// editing it, so readers outside the semaphore see either the old set or the new one.
        /// </summary>
        private ApiServerModulesImmutableCollection _imCollection = new ApiServerModulesImmutableCollection();

        public ApiServerModulesOrchestrator(IApiServerModulesLoader serverModulesLoader, IApiModulesCrossLinkFinder apiModulesCrossLinkFinder, IApiServerPlatformService apiServerPlatformService, IEventBusPipe<ApiServerModulesOrchestrator> eventBusPipe)
        {
            _serverModulesLoader = serverModulesLoader;
            _apiModulesCrossLinkFinder = apiModulesCrossLinkFinder;
            _apiServerPlatformService = apiServerPlatformService;
            _eventBusPipe = eventBusPipe;
        }

        public FSharpOption<ApiServerModule> GetFor(IServerSpace serverSpace)
        {
            if (serverSpace == null)
            {
                throw new ArgumentNullException(nameof(serverSpace));
            }
            return _imCollection.TryGetBySpaceName(serverSpace.NameNormalized);
        }

        public FSharpOption<ApiServerModule> GetFor(string spaceName)
        {
            if (spaceName == null)
            {
                throw new ArgumentNullException(nameof(spaceName));
            }
            // The name is normalized first so a display-form name finds the same module as the
            // IServerSpace overload, which uses NameNormalized.
            return _imCollection.TryGetBySpaceName(SpaceBaseHelper.NormalizeName(spaceName));
        }

        public async Task InitAsync()
        {
            await _semaphoreSlim.WaitAsync().ConfigureAwait(false);
            try
            {
                // Clearing first makes ApplyCollection compare against an empty previous set
                // instead of whatever was loaded before; readers see no modules until loading
                // finishes.
                _imCollection = new ApiServerModulesImmutableCollection();

                var c = new ApiServerModulesImmutableCollection(await _serverModulesLoader.LoadAll().ConfigureAwait(false));

                await ApplyCollection(c);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        public async Task RefreshStatesAsync()
        {
            await _semaphoreSlim.WaitAsync().ConfigureAwait(false);
            try
            {
                // Reapplies the same collection, re-running cross-link, clash and licence checks
                // on the existing modules without reloading them.
                await ApplyCollection(_imCollection);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        private async Task ApplyCollection(ApiServerModulesImmutableCollection collection)
        {
            // Previous states are captured before any SetStateAsync call, because the new
            // collection can hold the very same module instances (RefreshStatesAsync passes the
            // current one). ToDictionary throws if two modules share a space name.
            var prevDict = _imCollection
                .GetAll()
                .ToDictionary(x => x.SpaceName, x => x.State);

            var allItems = collection.GetAll();
            var foundCrossLinks = _apiModulesCrossLinkFinder.FindCrossLinks(allItems);

            // Only the first operating module is moved to the front so it is first to claim a
            // licence slot; the rest keep their order. Example: [A notLicensed, B operating, C]
            // becomes [B, A, C], and with one slot B stays operating.
            var firstModuleWithReload = allItems.FirstOrDefault(x => x.State.IsOperating);
            if (allItems.Any() && firstModuleWithReload != null)
            {
                var idx = Array.IndexOf(allItems, firstModuleWithReload);
                (allItems[0], allItems[idx]) = (allItems[idx], allItems[0]);
            }

            // Countdown of licence slots. Modules skipped for a fatal load error or marked for a
            // URL clash do not consume one.
            var licensesLeft = _apiServerPlatformService.MaxCustomApiServerSpaces;
            foreach (var item in allItems)
            {
                // Modules without an entry get empty links, so SetCrossLinks runs for every module
                // and replaces earlier links, including on fatal ones.
                var links = foundCrossLinks.TryGetValueOption(item.SpaceName)
                    .DefaultValue(ApiServerEnvironmentCrossLinks.Empty(item.SpaceName));

                item.SetCrossLinks(links);

                // Если ошибка загрузки и она фатальная - нет sense обновлять состояние
                if (item.State.IsFatalLoadError)
                {
                    continue;
                }

                // The error text lists the spaces reported as sharing the base URL, e.g. "Base URL
                // intersected with space(s): a, b".
                if (links.SameBaseUrl.Any())
                {
                    await item.SetStateAsync(SpaceFeatureState<object>.NewConfigurationError(
                        new ApiServerUrlIntersectionException(
                            $"Base URL intersected with space(s): {string.Join(", ", links.SameBaseUrl)}", null)));
                }
                else
                {
                    // Example with a limit of 2 and three healthy modules: the first two become
                    // Operating, the third NotLicensed with a message naming 2 spaces.
                    if (licensesLeft > 0)
                    {
                        licensesLeft--;

                        await item.SetStateAsync(SpaceFeatureState<object>.NewOperating(null));
                    }
                    else
                    {
                        // Separates an exhausted limit from a licence with zero slots, which gets
                        // a message without a count.
                        if (_apiServerPlatformService.MaxCustomApiServerSpaces != 0)
                        {
                            await item.SetStateAsync(SpaceFeatureState<object>.NewNotLicensed(new[]
                            {
                                $"Your license doesn't allow custom API in more than {_apiServerPlatformService.MaxCustomApiServerSpaces} " +
                                $"space(s)."
                            }));
                        }
                        else
                        {
                            await item.SetStateAsync(SpaceFeatureState<object>.NewNotLicensed(new[]
                            {
                                $"Your license doesn't allow custom API."
                            }));
                        }
                    }
                }
            }

            // Assigned after states are set, so a newly built collection reaches lock-free readers
            // with its states already decided.
            _imCollection = collection;

            // Events come from comparing the captured previous states with the final states of the
            // items just processed.
            var events = EnumerateStateChangedEvents(prevDict, allItems);

            TriggerStateChanged(events);
        }

        /// <summary>
        /// Throws on null; an empty array publishes nothing.
        /// </summary>
        protected virtual void TriggerStateChanged(SpaceFeatureStateChangedData<object>[] changes)
        {
            if (changes == null)
            {
                throw new ArgumentNullException(nameof(changes));
            }

            if(changes.Length == 0)
            {
                return;
            }

            _eventBusPipe.EnqueueEvent(new ApiServerSpaceFeatureMultiStateChanged(changes));

            // However, we also send sending an event for each module separately
            for(int i=0; i < changes.Length; i++)
            {
                _eventBusPipe.EnqueueEvent(new ApiServerSpaceFeatureStateChanged(changes[i]));
            }
        }

        public async Task<ApiServerModule> UpdateConfigurationAsync(InitiatorContext initiatorContext, IServerSpace space, UpdateEnvironmentRequest request)
        {
            await _semaphoreSlim.WaitAsync().ConfigureAwait(false);
            try
            {
                // GetFor does not take the semaphore, so calling it here while holding it is fine.
                var currentApiModule = GetFor(space);
                if (OptionExt.IsNone(currentApiModule))
                {
                    throw new Exception("Api module not found");
                }

                // A second configuration update is refused while the module is already reloading.
                if (currentApiModule.Value.State.IsReloading)
                {
                    throw new Exception("Api module is reloading");
                }

                // Saved so the catch block can put the module back into its state before the
                // reload.
                var prevState = currentApiModule.Value.State;
                try
                {
                    await currentApiModule.Value.SetStateAsync(SpaceFeatureState<object>.NewReloading(null));

                    var updatedModule = await _serverModulesLoader
                        .ApplyNewConfigurationAsync(space, currentApiModule.Value, request)
                        .ConfigureAwait(false);

                    // The updated module replaces the old one under its space name, and its state
                    // is then recomputed like every other module's.
                    await ApplyCollection(_imCollection.AddOrUpdate(updatedModule));

                    // The event carries the old module's settings and endpoints next to the
                    // updated module, so consumers can compare before and after.
                    _eventBusPipe.EnqueueEvent(new CustomApiServerEnvironmentChangedEvent(
                        initiatorContext, 
                        space, updatedModule, 
                        currentApiModule.Value.Environment.Settings,
                        currentApiModule.Value.Endpoints, 
                        currentApiModule.Value.ODataEndpoints));

                    return updatedModule;
                }
                catch (Exception)
                {
                    // Restores the saved state on the original module and reapplies the current
                    // collection so states and events are recomputed, then rethrows the original
                    // exception.
                    await currentApiModule.Value.SetStateAsync(prevState);
                    await ApplyCollection(_imCollection);
                    throw;
                }
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }
        
        public async Task RestartAsync(IServerSpace space)
        {
            await _semaphoreSlim.WaitAsync().ConfigureAwait(false);
            try
            {
                _eventBusPipe.LogInfo($"Restarting Api server for space '{space.Name}'");

                // Nothing is assigned until ApplyCollection runs, so if loading throws, the
                // current collection stays as it was.
                var collection =  _imCollection.TryRemove(space.NameNormalized);

                var module = await _serverModulesLoader
                    .LoadExistingOrCreateDefaultAsync(space)
                    .ConfigureAwait(false);

                // The freshly loaded module goes into the collection that has the old module
                // removed, replacing that space's module instance.
                await ApplyCollection(collection.AddOrUpdate(module));

            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        public async Task TurnOnOffConfiguration(IServerSpace space, ApiServerFeatureConfiguration apiServerFeatureConfiguration)
        {
            await _semaphoreSlim.WaitAsync().ConfigureAwait(false);
            try
            {
                if (space == null)
                {
                    throw new ArgumentNullException(nameof(space));
                }

                if (apiServerFeatureConfiguration == null)
                {
                    throw new ArgumentNullException(nameof(apiServerFeatureConfiguration));
                }

                // Disabling removes the module; the log line appears only when one was present,
                // though the collection is reapplied either way.
                if (apiServerFeatureConfiguration.Switch.IsDisabled)
                {
                    if (OptionExt.IsSome(_imCollection.TryGetBySpaceName(space.NameNormalized)))
                    {
                        _eventBusPipe.LogInfo($"Turning off APIServer for space '{space.Name}'");
                    }
                    await ApplyCollection(_imCollection.TryRemove(space.NameNormalized));

                    return;
                }

                // Enabling loads a module only when none exists; an already present module is left
                // untouched.
                if (OptionExt.IsNone(GetFor(space)))
                {
                    _eventBusPipe.LogInfo($"Turning on APIServer for space '{space.Name}'");
                    var module = await _serverModulesLoader
                        .LoadExistingOrCreateDefaultAsync(space);

                    await ApplyCollection(_imCollection.AddOrUpdate(module));
                }
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        public async Task<ApiServerModule> ReplaceModuleAsync(IServerSpace space, ApiServerModule apiServerModule)
        {
            // Arguments are checked before waiting on the semaphore, so invalid calls never hold
            // it.
            if (space == null)
            {
                throw new ArgumentNullException(nameof(space));
            }

            if (apiServerModule == null)
            {
                throw new ArgumentNullException(nameof(apiServerModule));
            }

            await _semaphoreSlim.WaitAsync();
            try
            {
                // Adds the module or overwrites the one under the same space name, then recomputes
                // all states.
                await ApplyCollection(_imCollection.AddOrUpdate(apiServerModule));

                return apiServerModule;
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        public bool TryFindRunnableModule(string webApiUrl, out ApiServerModule apiServerModule)
        {
            // Reads the current snapshot without the semaphore, so it may see the collection from
            // just before or just after a concurrent change.
            return _imCollection.TryFindRunnableModule(webApiUrl, out apiServerModule);
        }
    }
}
