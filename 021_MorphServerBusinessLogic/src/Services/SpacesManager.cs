/*
 * Holds the server's current spaces collection and handles loading, reloading from a new root,
 * adding, updating, dropping and disposing it. Load and reload build a fresh collection through
 * the collection factory and fill it from a storage configuration. If that storage lacks a
 * "Default" space, they add one, then swap the new collection into the single field and enqueue
 * one SpaceAppearedEvent per space. The update overloads pass a mutating callback to the
 * collection's UpdateSpaceAsync. Two of them enqueue a SpaceConfigurationChangedEvent carrying
 * configuration snapshots from before and after the change. Only loading, reloading and disposal
 * take the semaphore; reads, updates, additions and drops act on whatever collection the field
 * holds at that moment.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Spaces;
using LocationBase = Morph.Server.FSLogic.Models.Spaces.LocationBase;
using LogLevel = Morph.Scheduler.LogLevel;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Spaces manager. 
    /// </summary>
    /// <param name="systemFolderProvider"></param>
    /// <param name="eventBusPipe"></param>
    /// <param name="spaceSharedConnectorsService"></param>
    /// <param name="serverFeaturesService"></param>
    /// <param name="initiatorContextFactory"></param>
    /// <param name="spaceStorageConfigurationFactory"></param>
    /// <param name="serverSpacesCollectionFactory"></param>
    public class SpacesManager(
        ISystemFolderProvider systemFolderProvider,
        IEventBusPipe<SpacesManager> eventBusPipe,
        ISpaceSharedConnectorsService spaceSharedConnectorsService,
        IServerFeaturesService serverFeaturesService,
        IInitiatorContextFactory initiatorContextFactory,
        ISpaceStorageConfigurationFactory spaceStorageConfigurationFactory,
        IServerSpacesCollectionFactory serverSpacesCollectionFactory)
        : ISpacesManager, IDisposable, ISpacesService
    {
        /// <summary>
        /// Name of the space that ConstructSpacesCollection adds when loaded storage does not
        /// contain it; GetDefaultSpace looks up a space by this name.
        /// </summary>
        public static readonly string DefaultSpaceName = "Default";

        /// <summary>
        /// One holder at a time, taken by LoadSpacesAsync, ReloadFromNewLocationAsync and Dispose,
        /// so two of them never swap or dispose the collection at the same time.
        /// </summary>
        private readonly SemaphoreSlim _lock = new(1, 1);

        /// <summary>
        /// Starts as a fresh collection from the factory; LoadSpacesAsync treats a collection that
        /// reports IsEmpty as not yet loaded and replaces it.
        /// </summary>
        private ServerSpacesCollection _serverSpacesCollection = serverSpacesCollectionFactory.CreateNew();
        private readonly ISpaceStorageConfigurationFactory _spaceStorageConfigurationFactory = spaceStorageConfigurationFactory;

        public async Task LoadSpacesAsync(IServerSettings serverSettings)
        {
            if (serverSettings == null) throw new ArgumentNullException(nameof(serverSettings));

            eventBusPipe.LogDebug($"loading spaces from '{systemFolderProvider.Root}'");
            
            // The first check lets calls after a successful load return without waiting on the
            // semaphore. The second check, made under the lock, stops a caller that waited from
            // loading again: with two callers at start-up, the first loads and the second finds
            // the collection filled.
            if (_serverSpacesCollection.IsEmpty)
            {
                await _lock.WaitAsync().ConfigureAwait(false);
                try
                {
                    if (_serverSpacesCollection.IsEmpty)
                    {
                        var construct = await ConstructSpacesCollection(serverSettings).ConfigureAwait(false);
                        _serverSpacesCollection = construct;
                        // Appearance events are raised here only when this call actually built and
                        // stored the collection, so a load that finds spaces already present
                        // raises none.
                        TriggerSpaceAppeared(_serverSpacesCollection.ToList());
                    }
                }
                finally
                {
                    _lock.Release();
                }
            }
        }

        /// <summary>
        /// Enqueues one SpaceAppearedEvent per space name, in the order of the given list, and does
        /// nothing else.
        /// </summary>
        private void TriggerSpaceAppeared(ReadOnlyCollection<IServerSpace> serverSpaces)
        {
            foreach (var serverSpace in serverSpaces)
            {
                eventBusPipe.EnqueueEvent(new SpaceAppearedEvent(serverSpace.Name));
            }
        }

        /// <summary>
        /// Read without the lock, so each call reflects whichever collection was last assigned to
        /// the field.
        /// </summary>
        public ReadOnlyCollection<IServerSpace> Spaces => _serverSpacesCollection.ToList();

        /// <summary>
        /// Unlike LoadSpacesAsync, this always rebuilds from storage and then disposes the
        /// previous collection.
        /// </summary>
        public async Task ReloadFromNewLocationAsync(IServerSettings serverSettings)
        {
            if (serverSettings == null) throw new ArgumentNullException(nameof(serverSettings));
            
            // The lock is held across the whole build and swap, so a concurrent LoadSpacesAsync or
            // Dispose waits for the new collection to be in place.
            await _lock.WaitAsync().ConfigureAwait(false);
            try
            {
                // The old collection is disposed only after the new build succeeds; if construction
                // throws, the field still refers to the old, undisposed collection.
                var construct = await ConstructSpacesCollection(serverSettings).ConfigureAwait(false);
                var previous = _serverSpacesCollection;
                _serverSpacesCollection = construct;
                previous.Dispose();
                // Every space in the new collection is announced as appeared, including those with
                // the same name as before, followed by a single SpacesRealoadedEvent.
                TriggerSpaceAppeared(_serverSpacesCollection.ToList());
                TriggerSpacesCollectionChanges();
            }
            finally
            {
                _lock.Release();
            }
        }

        private void TriggerSpacesCollectionChanges()
        {
            eventBusPipe.EnqueueEvent(new SpacesRealoadedEvent());
        }

        /// <summary>
        /// The null-forgiving operator hides a null result: this returns null when the current
        /// collection has no "Default" space, for example before any load.
        /// </summary>
        public IServerSpace GetDefaultSpace() => GetSpace(DefaultSpaceName)!;

        /// <summary>
        /// Turns the collection's option into the space or null; TryGetSpace below hands back the
        /// option itself instead.
        /// </summary>
        public IServerSpace? GetSpace(string spaceName) => _serverSpacesCollection
            .GetSpace(spaceName).Match(space => space, () => default(IServerSpace));

        /// <summary>
        /// Builds and fills a new collection without touching the field, so callers decide when to
        /// swap it in.
        /// </summary>
        private async Task<ServerSpacesCollection> ConstructSpacesCollection(IServerSettings serverSettings)
        {
            if (serverSettings == null) throw new ArgumentNullException(nameof(serverSettings));
            try
            {
                var spaceStorageConfiguration = _spaceStorageConfigurationFactory.Create();
                var collection = serverSpacesCollectionFactory.CreateNew();
                await collection.LoadFromAsync(spaceStorageConfiguration).ConfigureAwait(false);
                // The warning is logged only when other spaces were found. On a first start
                // against an empty root, the default space is created with just the info messages
                // from CreateDefaultSpaceAsync.
                if (!collection.ContainsSpace(DefaultSpaceName))
                {
                    if(!collection.IsEmpty)
                        eventBusPipe.LogWarn($"Space '{DefaultSpaceName}' not found.");
                    await CreateDefaultSpaceAsync(collection).ConfigureAwait(false);
                }

                return collection;
            }
            catch (Exception exception)
            {
                // The exception is logged and rethrown unchanged, so LoadSpacesAsync and
                // ReloadFromNewLocationAsync leave the field holding the collection it had before.
                eventBusPipe?.LogException(exception, "Error while construction spaces list");
                throw;
            }
        }

        /// <summary>
        /// Adds the default space to the collection passed in, not to the field, so it becomes
        /// visible only when the caller stores that collection.
        /// </summary>
        private async Task CreateDefaultSpaceAsync(ServerSpacesCollection collection)
        {
            eventBusPipe.LogInfo($"Creating space '{DefaultSpaceName}' in {collection.SpacesRootFolder}...");
            var defaultSpace = collection.BuildNew(DefaultSpaceName);
            // The public folder is "Public Folders\Default" under the root of the drive that holds
            // the common documents folder; where the system has no such folder (Linux), under the
            // system folder.
            var spacePublicFolder = Path.Combine(Path.Combine(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments)) ?? systemFolderProvider.Root, "Public Folders"), DefaultSpaceName);
            // For example, a common documents folder of C:\Users\Public\Documents gives the root
            // C:\ and the folder C:\Public Folders\Default. A failure to create it is only logged
            // as a warning; the space is still created with its folders pointing at this path.
            try
            {
                if (!Directory.Exists(spacePublicFolder))
                {
                    Directory.CreateDirectory(spacePublicFolder);
                }
            }
            catch (Exception exception)
            {
                eventBusPipe.LogMulti(LogLevel.Warning, [exception.Message, $"Unable to create folder '{spacePublicFolder}' for space 'Default'"]);
            }

            var repositoryFile = Path.Combine(defaultSpace.SpaceRootFolder, "repo.sqlite");
            // A repository is created only when none exists, so a repo.sqlite already in the
            // default space's root is reused as is. A new one gets an empty password and no
            // encryption, and is created under the system initiator context.
            if (!File.Exists(repositoryFile))
            {
                eventBusPipe.LogInfo($"No repository file. Creating one in '{repositoryFile}'...");
                spaceSharedConnectorsService.CreateConnectorsRepository(new CreateSharedRepositoryRequest(string.Empty, RepositoryEncryptionConfig.None,
                    repositoryFile, defaultSpace.NameNormalized), initiatorContextFactory.ForSystemModule<SpacesManager>());
            }

            // The same folder serves as both the public and the uploads folder of the default
            // space.
            defaultSpace.SetSpaceSettings(new ServerSpaceSetting(repositoryFile, spacePublicFolder, spacePublicFolder));
            var spaceSecurity = new ServerSpaceSecurity();
            var spaceFeatures = new ServerSpaceFeatures();
            // Data catalog, tasks and web files are all enabled here, whereas AddSpaceAsync
            // enables the data catalog only under an unlimited licence.
            spaceFeatures.SetDataCatalog(new DataCatalogFeatureConfiguration(SpaceFeatureToggle.Enabled));
            spaceFeatures.SetTasks(new TasksFeatureConfiguration(SpaceFeatureToggle.Enabled));
            spaceFeatures.SetWebFiles(new WebFilesFeatureConfiguration(SpaceFeatureToggle.Enabled));
            defaultSpace.SetSpaceFeatures(spaceFeatures);
            defaultSpace.SetSpaceSecurity(spaceSecurity);
            defaultSpace.SetNotificationsSuppression(NotificationsSuppression.NoSuppression);
            await collection.AddSpaceAsync(defaultSpace).ConfigureAwait(false);
            eventBusPipe.LogInfo($"Space '{DefaultSpaceName}' has been created.");
        }

        public async Task<IServerSpace> UpdateSpaceAsync(SpaceSaveConfigurationRequest configurationRequest)
        {
            if (configurationRequest == null) throw new ArgumentNullException(nameof(configurationRequest));
            if (string.IsNullOrWhiteSpace(configurationRequest.SpaceName)) throw new ArgumentNullException(nameof(configurationRequest.SpaceName));
            // Filled inside the callback before any change, so the event below compares the space
            // as it was with the space the update returns.
            SpaceConfigurationsData old = null;
            var updated = await _serverSpacesCollection.UpdateSpaceAsync(configurationRequest.SpaceName, configurationRequest, (space, request) =>
            {
                old = ConfigurationsOf(space);
                space.SetDescription(configurationRequest.Description);
                // Security is cloned, changed and set back rather than edited in place. The run-as
                // account is replaced only when the request carries one; otherwise the current
                // value stays.
                var spaceSecurity = space.SpaceSecurity.Clone();
                request.RunAsAccountRef.MatchSome(spaceSecurity.SetRunAsAccountRef);
                space.SetSpaceSecurity(spaceSecurity);

                // Features come from the request as a whole. The one adjustment is that an enabled
                // SFTP server without a root folder gets the space's public folder as its root.
                var spaceFeatures = configurationRequest.ServerSpaceFeatures.Clone();
                if (spaceFeatures.SftpServer.IsEnabled && spaceFeatures.SftpServer.RootFolder.IsNone())
                {
                    spaceFeatures.SetSftpServer(new SftpServerFeatureConfiguration(SpaceFeatureToggle.Enabled, space.SpaceSettings.PublicFolder.SomeIfNotNullOrEmptyString()));
                }

#pragma warning disable CS0618 // Type or member is obsolete
                space.SetSpaceFeatures(spaceFeatures);
#pragma warning restore CS0618 // Type or member is obsolete
                return Task.CompletedTask;
            }).ConfigureAwait(false);
            // The feature hubs switch the features whose setting changed (the source of the change is told by nothing).
            eventBusPipe.EnqueueEvent(new SpaceConfigurationChangedEvent(old, ConfigurationsOf(updated), DateTime.UtcNow, updated.Name, null));
            return updated;
        }

        /// <summary>
        /// Bundles a space's settings, security, features and access config into the before or
        /// after value of SpaceConfigurationChangedEvent.
        /// </summary>
        private static SpaceConfigurationsData ConfigurationsOf(IServerSpace space) =>
            new SpaceConfigurationsData(space.SpaceSettings, space.SpaceSecurity, space.SpaceFeatures, space.SpaceAccessConfig);

        public async Task<IServerSpace> UpdateSpaceAsync(SpaceUpdateRepositoryRequest generalRequest)
        {
            if (generalRequest == null) throw new ArgumentNullException(nameof(generalRequest));
            if (string.IsNullOrWhiteSpace(generalRequest.SpaceName)) throw new ArgumentNullException(nameof(generalRequest.SpaceName));
            return await _serverSpacesCollection.UpdateSpaceAsync(generalRequest.SpaceName, generalRequest, (space, request) =>
            {
                // The repository file is switched through the connectors service first; if that
                // call throws, neither the event nor the new settings below are applied.
                spaceSharedConnectorsService.ChangeRepositoryFile(
                    space,
                    new SharedConnectorChangeRepositoryRequest(request.RepositoryFilePath, request.RepositoryReadPassword),
                    initiatorContextFactory.ForSystemModule<SpacesManager>());
                // the services that keep what they read from the old file (the mutable state providers) drop it
                eventBusPipe.EnqueueEvent(new RepositoryChangedEvent(space));

                // Keeps the public and uploads folders and takes only the repository path from the
                // request.
                var spaceSetting = new ServerSpaceSetting(generalRequest.RepositoryFilePath, space.SpaceSettings.PublicFolder,
                    space.SpaceSettings.UploadsFolder);
                space.SetSpaceSettings(spaceSetting);
                return Task.CompletedTask;
            }).ConfigureAwait(false);
        }

        public async Task<IServerSpace> AddSpaceAsync(SpaceCreateRequest serviceRequest,
            InitiatorContext initiatorContext)
        {
            if (serviceRequest == null) throw new ArgumentNullException(nameof(serviceRequest));
            if (initiatorContext == null) throw new ArgumentNullException(nameof(initiatorContext));
            if (string.IsNullOrWhiteSpace(serviceRequest.SpaceName)) throw new ArgumentNullException(nameof(serviceRequest.SpaceName));
            eventBusPipe.LogInfo($"Creating a new space '{serviceRequest.SpaceName}'...");
            // Built from the current collection but not part of it until AddSpaceAsync at the end
            // of this method.
            IServerSpace newSpace = _serverSpacesCollection.BuildNew(serviceRequest.SpaceName);

            ServerSpaceSetting spaceSetting;
            switch (serviceRequest.SpaceRepositoryFileSource)
            {
                // Shares the repository file of an existing space. An unknown source name throws a
                // plain Exception before the connectors service is called or the space is stored.
                case  SpaceRepositoryFileSource.FromSpace repositoryFileSetting:
                    var spaceSource = GetSpace(repositoryFileSetting.SpaceName);
                    if (spaceSource == null)
                    {
                        throw new Exception("Space " + repositoryFileSetting.SpaceName + " not found");
                    }

                    spaceSetting = new ServerSpaceSetting(spaceSource.SpaceSettings.RepositoryFile, serviceRequest.PublicFolder, serviceRequest.UploadsFolder);
                    spaceSharedConnectorsService.UseConnectorsRepository(new UseSharedRepositoryRequest(
                                repositoryFileSetting.RepositoryEncryptionConfig, spaceSource.SpaceSettings.RepositoryFile, newSpace.NameNormalized),
                            initiatorContext);
                    break;
                // Creates a fresh repo.sqlite in the new space's root folder, using the write
                // password and encryption settings from the request.
                case SpaceRepositoryFileSource.New newRepositoryFileSetting:
                    var repositoryFile = Path.Combine(newSpace.SpaceRootFolder, "repo.sqlite");
                    eventBusPipe.LogWarn($"Creating new repository in '{repositoryFile}'...");
                    spaceSharedConnectorsService.CreateConnectorsRepository(new CreateSharedRepositoryRequest(newRepositoryFileSetting.WritePassword,
                        newRepositoryFileSetting.RepositoryEncryptionConfig, repositoryFile, newSpace.NameNormalized), initiatorContext);
                    spaceSetting = new ServerSpaceSetting(repositoryFile, serviceRequest.PublicFolder, serviceRequest.UploadsFolder);
                    break;
                // Any other source type ends the call before the space is configured or added to
                // the collection.
                default:
                    throw new NotSupportedException("Unsupported repository file source");
            }
            
            newSpace.SetSpaceSettings(spaceSetting);

            var spaceSecurity = new ServerSpaceSecurity();
            var spaceFeatures = new ServerSpaceFeatures();

            // The data catalog is enabled only when the licensed count of catalog spaces equals
            // the unlimited constant; any finite licence count, however large, leaves it disabled
            // for the new space.
            spaceFeatures.SetDataCatalog(serverFeaturesService.LicensedCatalogSpacesCount ==
                                         serverFeaturesService.FeatureUnlimitedConstant
                ? new DataCatalogFeatureConfiguration(SpaceFeatureToggle.Enabled)
                : new DataCatalogFeatureConfiguration(SpaceFeatureToggle.Disabled));

            spaceFeatures.SetTasks(new TasksFeatureConfiguration(SpaceFeatureToggle.Enabled));
            spaceFeatures.SetWebFiles(new WebFilesFeatureConfiguration(SpaceFeatureToggle.Enabled));
            newSpace.SetSpaceFeatures(spaceFeatures);

            // The run-as account comes straight from the request, and the new space starts with
            // notifications not suppressed.
            spaceSecurity.SetRunAsAccountRef(serviceRequest.RunAsAccountRef);
            newSpace.SetSpaceSecurity(spaceSecurity);
            newSpace.SetNotificationsSuppression(NotificationsSuppression.NoSuppression);
            await _serverSpacesCollection.AddSpaceAsync(newSpace).ConfigureAwait(false);
            // The feature hubs set up the features of the new space on it (as they set up the loaded ones on the core start).
            eventBusPipe.EnqueueEvent(new SpaceCreatedEvent(newSpace.Name));
            return newSpace;
        }

        public async Task<IServerSpace> UpdateSpaceAsync(SpaceSaveGeneralRequest generalRequest)
        {
            if (generalRequest == null) throw new ArgumentNullException(nameof(generalRequest));
            if (string.IsNullOrWhiteSpace(generalRequest.SpaceName)) throw new ArgumentNullException(nameof(generalRequest.SpaceName));
            return await _serverSpacesCollection.UpdateSpaceAsync(generalRequest.SpaceName, generalRequest, (space, request) =>
            {
                // Keeps the repository file and replaces the public and uploads folders, email
                // recipients and notifications suppression. On a security clone it also sets the
                // unsigned-projects allowance and the program execution flag.
                var sapceSetting = new ServerSpaceSetting(space.SpaceSettings.RepositoryFile, request.PublicFolder,
                    request.UploadsFolder);
                space.SetSpaceSettings(sapceSetting);
                space.SetEmailRecipients(generalRequest.EmailRecipients);
                space.SetNotificationsSuppression(generalRequest.NotificationsSuppression);
                var securityClone = space.SpaceSecurity.Clone();
                securityClone.SetUnsignedProjectsAllowance(request.AllowUnsignedProjects);
                securityClone.DisableProgramsExecution = request.DisableProgramsExecution;
                space.SetSpaceSecurity(securityClone);
                return Task.CompletedTask;
            }).ConfigureAwait(false);
        }

        public async Task<IServerSpace> UpdateSpaceAsync(SpaceSaveLocationsRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            if (string.IsNullOrWhiteSpace(request.SpaceName)) throw new ArgumentNullException(nameof(request.SpaceName));
            return await _serverSpacesCollection.UpdateSpaceAsync(request.SpaceName, request, (space, data) =>
            {
                // Synchronises locations by Id: entries absent from the request are removed, and
                // request entries with new Ids are added. Existing entries with a matching Id are
                // kept as they are, not replaced. For example, a space with A and B and a request
                // with B and C ends with the old B and the new C.
                var hashList = new HashSet<string>(data.Locations.Select(x => x.Id));
                // ToArray takes a copy of the entries to remove, so removing them does not alter
                // the sequence being enumerated.
                foreach (var item in space.Locations.Where(x => !hashList.Contains(x.Id)).ToArray())
                {
                    space.Locations.Remove(item);
                }

                foreach (var newItem in data.Locations)
                {
                    if (!space.Locations.Any(x => x.Id == newItem.Id))
                    {
                        space.Locations.Add(newItem);
                    }
                }

                // After saving, the space is restricted to the saved list of locations.
                space.Locations.LocationsRestrictions = LocationsRestrictions.SavedList;
                return Task.CompletedTask;
            });
        }

        public async Task<IServerSpace> UpdateSpaceAsync(SpaceSaveAccessConfigRequest accessConfigRequest)
        {
            if (accessConfigRequest == null) throw new ArgumentNullException(nameof(accessConfigRequest));
            if (string.IsNullOrWhiteSpace(accessConfigRequest.SpaceName)) throw new ArgumentNullException(nameof(accessConfigRequest.SpaceName));
            SpaceConfigurationsData old = null;
            var updated = await _serverSpacesCollection.UpdateSpaceAsync(accessConfigRequest.SpaceName,
                accessConfigRequest, (space, request) =>
                {
                    // Captured before the access config is replaced, so the event below carries
                    // the previous authentications.
                    old = ConfigurationsOf(space);
                    var spaceAuthentications = new List<SpaceAuthentication>();
                    // Anonymous access is included only when allowed; because the whole config is
                    // rebuilt, turning it off removes the entry.
                    if (request.AllowAnonymousAccess)
                    {
                        spaceAuthentications.Add(new AnonymousSpaceAuthentication(request.AllowAnonymousAccess));
                    }

                    // A non-empty password while password access is allowed creates a new password
                    // entry stamped with the current UTC time.
                    if (request.AllowPwdProtectedAccess && !string.IsNullOrEmpty(request.PwdProtectedPassword))
                    {
                        spaceAuthentications.Add(new PwdProtectedAuthentication(
                            request.PwdProtectedPassword,
                            DateTime.UtcNow,
                            request.AllowPwdProtectedAccess));
                    }
                    else
                    {
                        // Otherwise any existing password entry, enabled or not, is kept with its
                        // enabled flag set from the request. This means turning access off keeps
                        // the stored password, and turning it on without a new password reuses it.
                        // With no existing entry, nothing is added.
                        space.SpaceAccessConfig.GetInAnyState<PwdProtectedAuthentication>().MatchSome(pwdAuthentication =>
                        {
                            spaceAuthentications.Add(pwdAuthentication
                                .WithEnabled(request.AllowPwdProtectedAccess));
                        });
                    }

                    // Replaces the whole access config with the list built above.
                    var spaceAccessConfig = new ServerSpaceAccessConfig(spaceAuthentications);
                    space.SetSpaceAccessConfig(spaceAccessConfig);
                    return Task.CompletedTask;
                }).ConfigureAwait(false);
            // The space's roles follow its access settings (the Anonymous role while anonymous access is allowed).
            eventBusPipe.EnqueueEvent(new SpaceConfigurationChangedEvent(old, ConfigurationsOf(updated), DateTime.UtcNow, updated.Name, null));
            return updated;
        }


        /// <summary>
        /// Removes the space by name from the current collection without taking the lock, and tells the listeners
        /// (SpaceDisappearedEvent, SpaceDeletedEvent for those that drop what they kept for the space: its
        /// task-bound triggers, file monitors, API server data, recent sections, roles, and SpaceFinalizationEvent for
        /// the feature hubs that drop its modules); the returned task is already complete.
        /// </summary>
        public Task DropSpaceAsync(IServerSpace space)
        {
            if (space == null) throw new ArgumentNullException(nameof(space));
            _serverSpacesCollection.DropSpace(space.Name);
            eventBusPipe.EnqueueEvent(new SpaceDisappearedEvent(space.Name));
            eventBusPipe.EnqueueEvent(new SpaceDeletedEvent(space));
            eventBusPipe.EnqueueEvent(new SpaceFinalizationEvent(space));
            return Task.FromResult(0);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Waits for the semaphore synchronously so a running load or reload completes
                    // before the collection is disposed; disposedValue makes later calls do
                    // nothing.
                    _lock.Wait();
                    try
                    {
                        _serverSpacesCollection.Dispose();
                    }
                    finally
                    {
                        _lock.Release();
                    }
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Не изменяйте этот код. Разместите код очистки в методе "Dispose(bool disposing)".
            Dispose(disposing: true);
        }

        /// <summary>
        /// Try get spec space by name
        /// </summary>
        /// <param name="spaceName"></param>
        /// <returns></returns>
        public FSharpOption<IServerSpace> TryGetSpace(string spaceName) => _serverSpacesCollection.GetSpace(spaceName);

        private readonly ISystemFolderProvider _systemFolderProvider = systemFolderProvider;
        private readonly IEventBusPipe<SpacesManager> _eventBusPipe = eventBusPipe;
        private readonly ISpaceSharedConnectorsService _sharedConnectorsService = spaceSharedConnectorsService;
        private readonly IServerFeaturesService _serverFeaturesService = serverFeaturesService;
        private readonly IInitiatorContextFactory _initiatorContextFactory = initiatorContextFactory;
        private readonly IServerSpacesCollectionFactory _serverSpacesCollectionFactory = serverSpacesCollectionFactory;
        /// <summary>
        /// Set once by Dispose(bool) so the collection is disposed only on the first call.
        /// </summary>
        private bool disposedValue;
    }
}
