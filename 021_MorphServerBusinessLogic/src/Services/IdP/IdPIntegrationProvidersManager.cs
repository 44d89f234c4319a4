/*
 * Keeps the registry of identity provider integrations keyed by IdPId, built by Initialize from
 * the injected static providers plus one factory-created provider for each stored credential set
 * whose id is not already taken. Lookups fetch a provider by id and expected type, user and group
 * resolution wrap provider failures into connection exceptions, and enumeration sorts providers
 * for display. Add, update and remove check their preconditions, take a lock, check again, persist
 * the credentials, publish events for update and removal, and then swap in a new dictionary.
 * Initialize must run first, because _providers stays null until it does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;
using Microsoft.FSharp.Core;
using Morph.FSContracts;


namespace Morph.Server.BusinessLogic.Services.IdP;

public class IdPIntegrationProvidersManager : IIdPIntegrationProvidersManager,
    IIdPDefinitionResolver
{
    public IdPIntegrationProvidersManager(
        IIdPProvidersFactory idPProvidersFactory,
        IIdPCredentialsManager credentialsManager,
        IEnumerable<IIdPIntegration> staticProviders,
        IEventBusPipe<IdPIntegrationProvidersManager> eventBusPipe)
    {
        this._idPProvidersFactory = idPProvidersFactory;
        this._credentialsManager = credentialsManager;
        this._staticProviders = staticProviders;
        this._eventBusPipe = eventBusPipe;
    }

    #region Implementation of IIdPIntegrationProvidersManager

    /// <summary>
    /// Static providers are inserted first, so a stored credential with the same id is skipped and
    /// the static provider wins. A duplicate id among the static providers, or among the stored
    /// credentials, makes Dictionary.Add throw. The map is built in a local and published with a
    /// single assignment.
    /// </summary>
    public void Initialize()
    {
        var providers = new Dictionary<IdPId, IIdPIntegration>();

        foreach (var staticProvider in this._staticProviders)
        {
            providers.Add(staticProvider.IdPIdDefinition.IdPId, staticProvider);
        }


        var configurableProviders = this._credentialsManager.GetAllCredentials()
            .Where(x => !(providers.ContainsKey(x.IdPId)))
            .Select(credentials => this._idPProvidersFactory.CreateProvider(credentials));
        foreach (var provider in configurableProviders)
        {
            providers.Add(provider.IdPIdDefinition.IdPId, provider);
        }

        this._providers = providers;
    }

    #endregion

    #region Implementation of IIdPDefinitionResolver

    /// <summary>
    /// Yields None both when the id is absent and when the registered provider is not a TIdP. For
    /// example, asking for ActiveDirectorySeamlessIdP on an id that holds some other provider type
    /// gives None instead of throwing.
    /// </summary>
    public FSharpOption<TIdP> TryGetFor<TIdP>(IdPId idPId)
    {
        if (idPId is null)
        {
            throw new ArgumentNullException(nameof(idPId));
        }

        return this._providers.TryGetValue(idPId, out var o) && o is TIdP t
               ? FSharpOption<TIdP>.Some(t)
               : FSharpOption<TIdP>.None;
    }

    #endregion

    #region Implementation of IIdPIntegrationProvider

    /// <summary>
    /// Uses the same match as TryGetFor, but IdPMissingException is thrown both for an unknown id
    /// and for a type mismatch.
    /// </summary>
    public TIdP GetFor<TIdP>(IdPId idPId)
    {
        if (idPId is null)
        {
            throw new ArgumentNullException(nameof(idPId));
        }

        return this._providers.TryGetValue(idPId, out var o) && o is TIdP t
               ? t
               : throw new IdPMissingException();
    }

    public async Task<IdPExtUser> ResolveUserAsync(IdPId idPId, string fullyQualifiedName, CancellationToken cancellationToken)
    {
        // This call sits outside the try block, so IdPMissingException reaches the caller as is
        // instead of being wrapped as a connection error.
        var provider = this.GetFor<IIdPIntegration>(idPId);
        FSharpOption<IdPExtUser> optUser;
        try
        {
            optUser = await provider.ResolveUserOptionAsync(fullyQualifiedName, cancellationToken).ConfigureAwait(false);

            // When the rescue-login provider finds nothing, the AD seamless provider is tried as
            // well, but only if it is registered and reports itself configured.
            if (optUser.IsNone() && provider is RescueLoginAuthenticationIdP)
            {
                var adSeamlessIdP = this.TryGetFor<ActiveDirectorySeamlessIdP>(WellKnownIdPId.ADSeamless);
                if (adSeamlessIdP.IsSome() && adSeamlessIdP.Value.IsConfigured)
                {
                    optUser = await adSeamlessIdP.Value.ResolveUserOptionAsync(fullyQualifiedName, cancellationToken);
                }
            }
        }
        catch (Exception e)
        {
            // Every exception from either lookup, including cancellation, is rethrown as
            // IdPConnectionException with the original exception as its inner exception.
            throw new IdPConnectionException(e.Message, e);
        }

        // The not-found error names the provider requested by id, even when the AD fallback was
        // also searched.
        return optUser.IsNone()
            ? throw new ExternalSystemUserIdentityNotResolved($"User with identity '{fullyQualifiedName}' not found in the '{provider.IdPIdDefinition.DisplayName}' provider", fullyQualifiedName, provider.IdPIdDefinition)
            : optUser.Value;
    }

    public async Task<IdPExtGroup> ResolveGroupAsync(IdPId idPId, string fullyQualifiedName, CancellationToken cancellationToken)
    {
        var provider = this.GetFor<IIdPIntegration>(idPId);
        FSharpOption<IdPExtGroup> optGroup;
        try
        {
            optGroup = await provider.ResolveGroupOptionAsync(fullyQualifiedName, cancellationToken).ConfigureAwait(false);
        }
        catch (AdDistributionGroupNotSupported)
        {
            // AdDistributionGroupNotSupported is rethrown unchanged so callers can tell it apart;
            // every other failure becomes IdPConnectionException.
            throw;
        }
        catch (Exception e)
        {
            throw new IdPConnectionException(e.Message, e);
        }

        return optGroup.IsNone()
            ? throw new ExternalSystemGroupIdentityNotResolved( $"Group with identity '{fullyQualifiedName}' not found in the '{provider.IdPIdDefinition.DisplayName}' provider", fullyQualifiedName, provider.IdPIdDefinition)
            : optGroup.Value;
    }

    public IEnumerable<IIdPIntegration> EnumerateExternal(bool enabledOnly)
    {
        // Returns the same ordering as EnumerateExternalAndInternal, minus the entry with the
        // internal provider id.
        return this.EnumerateExternalAndInternal(enabledOnly)
            .Where(x => !x.IdPIdDefinition.IdPId.Equals(WellKnownIdPId.IntIdPId));
    }

    public IEnumerable<IIdPIntegration> EnumerateExternalAndInternal(bool enabledOnly)
    {
        return this._providers
            .Where(x => enabledOnly ? x.Value.IsEnabled : true)
            .Select(x => x.Value)
            .OrderBy(x => !(x is IConfigurableIdPIntegration configurableProvider && !configurableProvider.CanBeDeleted))
            .ThenBy(x => x.IdPIdDefinition.DisplayName);
    }

    public IIdPIntegration[] GetResolvingSupportedProviders()
    {
        // Keeps enabled providers that can resolve users, groups or both, and copies them into an
        // array snapshot sorted by display name.
        return this._providers
            .Where(x => x.Value.IsEnabled && (x.Value.CanResolveGroup || x.Value.CanResolveUser))
            .Select(x => x.Value)
            .OrderBy(x => x.IdPIdDefinition.DisplayName)
            .ToArray();
    }

    #endregion

    #region Implementation of IIdPInfo

    public IIdPIntegration AddProvider(IIdPCredentials credentials)
    {
        // The check runs once without the lock to fail fast, and again under the lock because
        // another writer may have added the same id or name in between.
        this.checkCanAddProvider(credentials);
        lock (this._lock)
        {
            this.checkCanAddProvider(credentials);
            // The provider is created before the credentials are stored, so a factory failure
            // leaves storage unchanged.
            var provider = this._idPProvidersFactory.CreateProvider(credentials);
            this._credentialsManager.UpsertCredentials(credentials);

            // Copy-and-replace: readers still enumerating the old dictionary are unaffected. The
            // initializer's Add cannot hit a duplicate here, because the check above rejected
            // existing ids.
            this._providers = new Dictionary<IdPId, IIdPIntegration>(this._providers)
            {
                { credentials.IdPId, provider }
            };
            return provider;
        }
    }

    public IIdPIntegration UpdateProvider(InitiatorContext initiatorContext, IIdPCredentials credentials)
    {
        this.checkCanUpdateProvider(credentials);
        lock (this._lock)
        {
            this.checkCanUpdateProvider(credentials);
            // The previous credentials are captured for the change event and are null when the
            // existing provider is not configurable.
            var prevCredentialsOption = this.TryGetFor<IConfigurableIdPIntegration>(credentials.IdPId);
            var prevCredentials = prevCredentialsOption.IsSome() ? prevCredentialsOption.Value.Credentials : null;
            // The last authentication result is carried over to the new instance, so an update
            // does not reset its status.
            var provider = this._idPProvidersFactory.CreateProvider(credentials, this.GetLastResult(credentials.IdPId));
            this._credentialsManager.UpsertCredentials(credentials);
            this._eventBusPipe.EnqueueEvent(new IdPCredentialsChangedEvent(initiatorContext,
                credentials.IdPId,
                prevCredentials,
                credentials));
            // The indexer overwrites the existing entry, which checkCanUpdateProvider guaranteed
            // exists.
            this._providers = new Dictionary<IdPId, IIdPIntegration>(this._providers)
            {
                [credentials.IdPId] = provider
            };
            return provider;
        }
    }

    public void RemoveProvider(InitiatorContext initiatorContext, IdPId idPId)
    {
        this.checkCanRemoveProvider(idPId);
        lock (this._lock)
        {
            this.checkCanRemoveProvider(idPId);
            // Stored credentials are deleted first, then the map is rebuilt without the id, and
            // only then is the deletion event enqueued.
            this._credentialsManager.RemoveCredentials(idPId);
            this._providers = this._providers
                .Where(p => !p.Key.Equals(idPId))
                .ToDictionary(p => p.Key, p => p.Value);
            this._eventBusPipe.EnqueueEvent(new IdPDeletedEvent(initiatorContext, idPId));
        }
    }

    #region Name checkers

    /// <summary>
    /// Name checks ignore case under the invariant culture, so "Corp" and "CORP" conflict.
    /// </summary>
    private static readonly StringComparer NameComparer = StringComparer.InvariantCultureIgnoreCase;
    private static readonly HashSet<string> NonAddableNames = WellKnownIdPName.GetNonAddableNames()
        .ToHashSet(NameComparer);
    private static readonly HashSet<string> NonUpdatableNames = WellKnownIdPName.GetNonUpdatableNames()
        .ToHashSet(NameComparer);

    #endregion

    private IdPAuthenticationResult GetLastResult(IdPId idPId)
    {
        // Returns IdPAuthenticationResult.None when the id is unknown or the provider is not
        // configurable.
        return (this._providers.GetValueOrDefault(idPId) as IConfigurableIdPIntegration)?.LastResult
               ?? IdPAuthenticationResult.None;
    }

    #region Checkers

    private void checkCanAddProvider(IIdPCredentials credentials)
    {
        if (this._providers.ContainsKey(credentials.IdPId))
        {
            // The AD seamless id gets its own message, because a second provider with that id is
            // never possible.
            throw credentials.IdPId.Equals(WellKnownIdPId.ADSeamless)
                ? new IdPIdConflictException("Only one AD provider can be used.")
                : new IdPIdConflictException();
        }

        // The name is compared against the display names of every registered provider, static ones
        // included.
        if (this._providers.Values.Any(x => NameComparer.Equals(x.IdPIdDefinition.DisplayName, credentials.Name)))
        {
            throw new IdPNameConflictException();
        }

        if (NonAddableNames.Contains(credentials.Name))
        {
            throw new IdPNameConflictException("The chosen provider name is not allowed.");
        }
    }

    private void checkCanUpdateProvider(IIdPCredentials credentials)
    {
        if (!this._providers.ContainsKey(credentials.IdPId))
        {
            throw new IdPMissingException();
        }


        // The provider being updated is excluded, so saving it under its current name is allowed.
        if (this._providers.Values.Any(x => NameComparer.Equals(x.IdPIdDefinition.DisplayName, credentials.Name)
                                            && !x.IdPIdDefinition.IdPId.Equals(credentials.IdPId)))
        {
            throw new IdPNameConflictException();
        }


        if (NonUpdatableNames.Contains(credentials.Name))
        {
            throw new IdPNameConflictException("The chosen provider name is not allowed.");
        }
    }

    private void checkCanRemoveProvider(IdPId idPId)
    {
        if (!this._providers.TryGetValue(idPId, out var provider))
        {
            throw new IdPMissingException();
        }

        // Only configurable providers with CanBeDeleted set to true pass; any non-configurable
        // provider is always rejected.
        if (provider is not IConfigurableIdPIntegration { CanBeDeleted: true })
        {
            throw new IdPCannotBeDeletedException();
        }
    }

    #endregion
    #region Implementation of IIdPDefinitionResolver

    public IdPIdDefinition GetDefinitionOrFallbackValue(IdPId idPId)
    {
        if (idPId is null)
        {
            throw new ArgumentNullException(nameof(idPId));
        }

        var option = this.TryGetFor<IIdPIntegration>(idPId);
        // An unknown id still yields a definition, with IdPType.Unknown and the id embedded in its
        // display text, so callers can always show something.
        return option.IsSome()
            ? option.Value.IdPIdDefinition
            : new IdPIdDefinition(idPId, IdPType.Unknown, $"<Unknown identity provider {idPId.AsString()}>");
    }

    public FSharpOption<IdPIdDefinition> GetDefinition(IdPId idPId)
    {
        if (idPId is null)
        {
            throw new ArgumentNullException(nameof(idPId));
        }

        var option = this.TryGetFor<IIdPIntegration>(idPId);
        return option.IsSome()
            ? option.Value.IdPIdDefinition.SomeIfNotNull()
            : FSharpOption<IdPIdDefinition>.None;
    }

    #endregion

    #endregion
    #region Implementation of IIdPErrorReporter

    public void OnProviderError(IdPId idPId, Exception error)
    {
        // Unknown ids and non-configurable providers are ignored; only the exception message is
        // recorded.
        if (this._providers.TryGetValue(idPId, out var provider))
        {
            if (provider is IConfigurableIdPIntegration configurableProvider)
            {
                configurableProvider.UpdateLastResult(IdPAuthenticationResult.Error(error.Message));
            }
        }
    }

    public void OnProviderSuccess(IdPId idPId)
    {
        if (this._providers.TryGetValue(idPId, out var provider))
        {
            if (provider is IConfigurableIdPIntegration configurableProvider)
            {
                // Success is stamped with the current UTC time.
                configurableProvider.UpdateLastResult(IdPAuthenticationResult.Success(DateTime.UtcNow));
            }
        }
    }

    #endregion

    private readonly IIdPProvidersFactory _idPProvidersFactory;
    private readonly IIdPCredentialsManager _credentialsManager;
    private readonly IEnumerable<IIdPIntegration> _staticProviders;
    private readonly IEventBusPipe<IdPIntegrationProvidersManager> _eventBusPipe;

    /// <summary>
    /// Never mutated after publication: each change assigns a new dictionary, so lock-free readers
    /// always see a complete map.
    /// </summary>
    private Dictionary<IdPId, IIdPIntegration> _providers;
    /// <summary>
    /// Serializes only the writers (add, update, remove); lookups and enumeration never take this
    /// lock.
    /// </summary>
    private readonly object _lock = new object();
}
