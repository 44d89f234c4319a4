/*
 * Keeps one file-system trigger per watched file in a space and passes its change notifications on
 * to any number of handler subscriptions. SubscribeToFileChangesAsync gets or creates a
 * notification coordinator for the space. It then gets or creates the physical subscription, whose
 * trigger is pushed to that coordinator, and attaches a virtual subscription that carries the
 * caller's handler. Three dictionaries hold the shared state: coordinators by normalized space
 * name, physical subscriptions by trigger id, and a text key built from space and path mapped to
 * that trigger id. One semaphore serializes subscribing, releasing and space removal, while
 * InvokeNotificationAsync reads the dictionaries without it and runs the handlers for a trigger
 * id.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;
using Morph.Server.FSLogic.Triggers;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.FSLogic.Interfaces;
using Morph.FSContracts;

namespace Morph.Server.BusinessLogic.Services.FileMonitorService
{
    public class FileMonitorService : IFileMonitorService, IFileMonitorServiceManager
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly ISpacesService _spacesService;

        /// <summary>
        /// A gate with a count of one is not reentrant, so only the public methods take it; the
        /// private helpers GetOrAddCoordinator, GetOrAddPhySubscription and InternalRelease assume
        /// the caller already holds it.
        /// </summary>
        private SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Cоответствие между идентификатором проекта и координатором событий
        /// </summary>
        private ConcurrentDictionary<string, ISpaceServiceNotificationCoordinator>
            _spaceNotificationCoordinators = new ConcurrentDictionary<string, ISpaceServiceNotificationCoordinator>();

        /// <summary>
        /// Keyed by the trigger id generated for each physical subscription; a
        /// VirtualFileChangesSubscription finds its parent here through its PhyId.
        /// </summary>
        private ConcurrentDictionary<CompositeTriggerSourceId, PhyFileChangesSubscription> _phySubscriptions =
            new ConcurrentDictionary<CompositeTriggerSourceId, PhyFileChangesSubscription>();

        /// <summary>
        /// Maps the key from BuildPhySubscriptionId to a trigger id, so a second subscriber to the
        /// same space and file reuses the existing trigger instead of pushing another one.
        /// </summary>
        private ConcurrentDictionary<string, CompositeTriggerSourceId> _phySubscriptionsMaps =
            new ConcurrentDictionary<string, CompositeTriggerSourceId>();

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <param name="spacesService"></param>
        public FileMonitorService(IServiceProvider serviceProvider, ISpacesService spacesService)
        {
            _serviceProvider = serviceProvider;
            _spacesService = spacesService;
        }

        public string BuildPhySubscriptionId(string spaceName, string filePath)
        {
            if (spaceName == null)
            {
                throw new ArgumentNullException(nameof(spaceName));
            }

            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            // Both parts are normalized before they are joined with '|', so two spellings that
            // normalize to the same space and path give the same key and share one physical
            // subscription.
            var phySubscriptionId =
                $"{SpaceBaseHelper.NormalizeName(spaceName)}|{SpaceBaseHelper.NormalizeName(filePath)}";
            return phySubscriptionId;
        }

        /// <summary>
        /// Добавить или получить подписку на файл
        /// </summary>
        /// <param name="coordinator"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private async Task<PhyFileChangesSubscription> GetOrAddPhySubscription(
            ISpaceServiceNotificationCoordinator coordinator,
            string filePath)
        {
            var phySubscriptionId = BuildPhySubscriptionId(coordinator.ServerSpace.Name, filePath);
            // If the key is mapped but its trigger id is no longer in _phySubscriptions, the
            // lookup falls through, a new subscription is created, and the map entry is
            // overwritten further down.
            if (_phySubscriptionsMaps.TryGetValue(phySubscriptionId, out var phyId))
            {
                if (_phySubscriptions.TryGetValue(phyId, out var existingSubscription))
                {
                    return existingSubscription;
                }
            }

            // Each creation gets a fresh id, so subscribing again after a full release pushes a
            // new trigger rather than reviving the old one.
            phyId = CompositeTriggerSourceId.GenerateNew(TriggerOwner.Service);
            // The path is split into listener parts: for "reports/q1.csv" the name filter gets
            // "q1", the extension filter gets ".csv", and the directory is "reports".
            var fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(filePath);
            var extension = System.IO.Path.GetExtension(filePath);

            var directoryPath = System.IO.Path.GetDirectoryName(filePath);
            var triggerConfiguration = new FileSystemListenerConfiguration(
                phyId,
                TriggerSwitch.Enabled,
                FSharpOption<string>.None,
                TaskTimeSpan.NewSeconds(3),
                new FileSystemListenerFilter(
                    new FilterOptionalStringValue(
                        (FSharpOption<string>)fileNameWithoutExtension,
                        true),
                    new FilterStringArrayValue(
                        new string[]{extension},
                        true),
                    new FilterOptionalUInt64Value(FSharpOption<ulong>.None,false),
                    new FilterOptionalUInt64Value(FSharpOption<ulong>.None,false)
                ),
                DocumentVersion.GenerateNew(),
                FileEventsNotifySource.FileChanges,
                directoryPath
            );

            // The trigger is pushed before anything is recorded, so if the push throws, neither
            // dictionary changes and the next subscribe tries again.
            await coordinator.PushTrigger(triggerConfiguration,
                CancellationToken.None);
            var phySubscription = new PhyFileChangesSubscription(
                phyId,
                phySubscriptionId,
                coordinator.ServerSpace.Name,
                filePath,
                triggerConfiguration,
                this
            );
            // TryAdd cannot collide here because the id was generated just above.
            _phySubscriptions.TryAdd(phySubscription.PhyId, phySubscription);
            _phySubscriptionsMaps[phySubscriptionId] = phySubscription.PhyId;
            return phySubscription;
        }

        /// <summary>
        /// Добавить или получить координатор событий
        /// </summary>
        /// <param name="spaceName"></param>
        /// <returns></returns>
        private async Task<ISpaceServiceNotificationCoordinator> GetOrAddCoordinator(string spaceName)
        {
            // Normalizing here keeps coordinator keys consistent even though some callers pass a
            // name that is already normalized.
            var normalizedSpaceName = SpaceBaseHelper.NormalizeName(spaceName);
            ISpaceServiceNotificationCoordinator? coordinator;
            if (!_spaceNotificationCoordinators.TryGetValue(normalizedSpaceName, out coordinator))
            {
                var serverSpace = _spacesService.GetSpace(normalizedSpaceName);

                coordinator = _serviceProvider.GetRequiredService<ISpaceServiceNotificationCoordinator>();

                // The coordinator is stored only after InitializeAsync succeeds, so a failed
                // initialization leaves no entry, but a failure in StartProcessingAsync leaves the
                // initialized coordinator stored.
                await coordinator.InitializeAsync(serverSpace, new TriggersDataStore());
                _spaceNotificationCoordinators[normalizedSpaceName] = coordinator;
                await coordinator.StartProcessingAsync();
            }

            return coordinator;
        }

        public async Task<IDisposable> SubscribeToFileChangesAsync
        (
            string spaceName,
            string filePath,
            Func<VirtualFileChangesSubscription, Task> onFileModifiedHandler,
            CancellationToken token = default)
        {
            if (spaceName == null)
            {
                throw new ArgumentNullException(nameof(spaceName));
            }

            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            // The token only cancels the wait for the gate; since this wait is outside the try,
            // cancellation and the null checks surface unwrapped, while failures during setup come
            // out as InvalidOperationException.
            await _semaphoreSlim.WaitAsync(token).ConfigureAwait(false);
            try
            {
                var normalizedSpaceName = SpaceBaseHelper.NormalizeName(spaceName);
                var coordinator = await GetOrAddCoordinator(normalizedSpaceName);
                var phySubscription = await GetOrAddPhySubscription(coordinator, filePath);
                // Every call returns a new virtual subscription, even for a file already watched;
                // disposing it releases only that handler.
                return phySubscription.AddVirtual(onFileModifiedHandler);
            }
            catch (Exception e)
            {
                throw new InvalidOperationException(
                    $"Failed to subscribe to file changes for space '{spaceName}' and file '{filePath}'", e);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Drops the whole physical subscription and its trigger, however many virtual
        /// subscriptions are still attached.
        /// </summary>
        public async Task ReleaseAsync(PhyFileChangesSubscription phyFileChangesSubscription)
        {
            await _semaphoreSlim.WaitAsync().ConfigureAwait(false);
            try
            {
                await InternalRelease(phyFileChangesSubscription).ConfigureAwait(false);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        public void Release(PhyFileChangesSubscription phyFileChangesSubscription)
        {
            // Blocks the calling thread until the async release finishes on the thread pool.
            Task.Run(() => ReleaseAsync(phyFileChangesSubscription)).GetAwaiter().GetResult();
        }

        private async Task InternalRelease(PhyFileChangesSubscription phyFileChangesSubscription)
        {
            if (phyFileChangesSubscription == null)
            {
                throw new ArgumentNullException(nameof(phyFileChangesSubscription));
            }

            // TryRemove makes a second release of the same subscription do nothing, and the
            // trigger is removed from the coordinator only on the first one.
            if (_phySubscriptions.TryRemove(phyFileChangesSubscription.PhyId, out var subscription))
            {
                var spaceName = SpaceBaseHelper.NormalizeName(phyFileChangesSubscription.SpaceName);
                var coordinator = await GetOrAddCoordinator(spaceName);
                await coordinator.Remove(subscription.Configuration.Id);
                _phySubscriptionsMaps.TryRemove(phyFileChangesSubscription.PhySubscriptionId, out var _);
            }
        }

        /// <summary>
        /// Удалить подписку из списка
        /// </summary>
        /// <param name="virtualFileChangesSubscription"></param>
        public async Task ReleaseAsync(VirtualFileChangesSubscription virtualFileChangesSubscription)
        {
            if (virtualFileChangesSubscription == null)
            {
                throw new ArgumentNullException(nameof(virtualFileChangesSubscription));
            }

            // The null check happens before the gate, so a null argument never waits on the
            // semaphore.
            await _semaphoreSlim.WaitAsync().ConfigureAwait(false);
            try
            {
                if (_phySubscriptions.TryGetValue(virtualFileChangesSubscription.PhyId,
                        out var phyFileChangesSubscription))
                {
                    phyFileChangesSubscription.RemoveVirtual(virtualFileChangesSubscription);
                    // RefCount is the number of attached handlers: with two subscribers to one
                    // file, the first release leaves one and keeps the trigger, and the second
                    // brings it to zero and removes it.
                    if (phyFileChangesSubscription.RefCount == 0)
                    {
                        // InternalRelease is called directly because this method already holds the
                        // gate, and ReleaseAsync for the physical subscription would wait on it
                        // forever.
                        await InternalRelease(phyFileChangesSubscription).ConfigureAwait(false);
                    }
                }
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        public void Release(VirtualFileChangesSubscription virtualFileChangesSubscription)
        {
            Task.Run(() => ReleaseAsync(virtualFileChangesSubscription)).GetAwaiter().GetResult();
        }

        public FSharpOption<ITriggerCoordinator> TryGetTriggerCoordinator(string spaceName)
        {
            var normalizedSpaceName = SpaceBaseHelper.NormalizeName(spaceName);
            // Only coordinators already created by a subscription are returned; an unknown space
            // gives None and creates nothing.
            if (_spaceNotificationCoordinators.TryGetValue(
                    normalizedSpaceName,
                    out var coordinator))
                return coordinator.SomeIfNotNull<ITriggerCoordinator>();
            return FSharpOption<ITriggerCoordinator>.None;
        }

        public async Task InvokeNotificationAsync(string spaceName, CompositeTriggerSourceId phyId)
        {
            // The lookup runs without the gate, and an id with no physical subscription is
            // ignored.
            if (_phySubscriptions.TryGetValue(phyId,
                    out var phyFileChangesSubscription))
            {
                // NotifySubscriptionsAsync catches each handler's exception, so one failing
                // handler does not stop the others or reach the caller.
                await phyFileChangesSubscription.NotifySubscriptionsAsync();
            }
        }

        public async Task RemoveSpace(string spaceName)
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                // Matches the stored space name exactly, without normalizing the argument, and
                // removing entries while enumerating is allowed by ConcurrentDictionary.
                foreach (var item in _phySubscriptions
                             .Where(x =>
                                 x.Value.SpaceName == spaceName)
                        )
                {
                    // Each removed subscription also loses its text-key entry, so a later
                    // subscribe to that file builds a new subscription.
                    if (_phySubscriptions.TryRemove(item.Key, out var phyFileChangesSubscription))
                    {
                        _phySubscriptionsMaps.TryRemove(phyFileChangesSubscription.PhySubscriptionId, out var _);
                    }
                }
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }
    }
}
