/*
 * Saves, creates and deletes connectors whose credentials can be held per user, as a shared
 * connector row in the space plus a per-user credential capsule. Each public method finds or
 * deserializes the connector and branches on its credential scope. For per-user connectors it
 * resolves the user from the initiator context and checks save tokens where a row already exists.
 * It then asks the type's registered router to split or materialize the edit, authorizes each
 * changed portion, and writes through the shared-connectors service and the capsule store. Apart
 * from null-argument checks, failures come back as CapsuleSaveResult outcomes, and
 * AppliedDiffKinds tells the caller which portions were actually written.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.CSContracts.Logging;
using Morph.DataDrivers.RepositoryProviders.Model;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Capsules
{
    /// <summary>
    /// Save orchestration for project-config edits to a PerUser connector.
    /// The shared connector and the per-user capsule are stored separately
    /// — this service coordinates them:
    ///   1. splits the edited connector by ownership
    ///   2. upserts the capsule first
    ///   3. updates the shared connector only when its portion changed and the
    ///      user is authorized for that level
    /// </summary>
    public sealed class CredentialCapsuleWriteService : ICredentialCapsuleWriteService
    {
        /// <summary>
        /// Source of shared connector rows. The public methods read it with GetList and look the
        /// connector up by Id; writes go through CreateConnector and UpdateConnector.
        /// </summary>
        private readonly ISpaceSharedConnectorsService _sharedConnectorsService;
        /// <summary>
        /// Maps a connector's runtime type to the router that splits edits, materializes form
        /// values and reports the UI profile key. A PerUser type with no entry is reported as a
        /// validation error, not thrown.
        /// </summary>
        private readonly ICapsuleRouterRegistry _routerRegistry;
        /// <summary>
        /// Capsule storage keyed by space, connector and user account id. Get returns null when the
        /// user has no capsule yet; Upsert returns the stored record with its new RowVersion.
        /// </summary>
        private readonly ICredentialCapsuleStore _capsuleStore;
        /// <summary>
        /// Evaluates the connector CRUD operations against a SpaceResource built from the target
        /// space.
        /// </summary>
        private readonly IAuthorizationService _authorizationService;


        /// <summary>
        /// The injected services are the only state, so each call works from a fresh read of the
        /// shared list and capsule store.
        /// </summary>
        public CredentialCapsuleWriteService(
            ISpaceSharedConnectorsService sharedConnectorsService,
            ICapsuleRouterRegistry routerRegistry,
            ICredentialCapsuleStore capsuleStore,
            IAuthorizationService authorizationService)
        {
            _sharedConnectorsService = sharedConnectorsService;
            _routerRegistry = routerRegistry;
            _capsuleStore = capsuleStore;
            _authorizationService = authorizationService;
        }


        /// <summary>
        /// Edits an existing connector, checking in this order: lookup, shared token, XML, scope,
        /// router, user, capsule token, split, permissions. Only after all of these does it write
        /// the capsule and then the shared row. For example, a split with DiffKinds = Capsule |
        /// BaseSettings needs AuthorizePerUser and ConfigureBaseSettings and writes both. A split
        /// with only Capsule leaves the shared row untouched and returns the stored row.
        /// </summary>
        public async Task<CapsuleSaveResult> SaveConnectorAsync(IServerSpace space, CapsuleSaveRequest request, InitiatorContext initiatorContext, CancellationToken cancellationToken)
        {
            if (space == null) throw new ArgumentNullException(nameof(space));
            if (request == null) throw new ArgumentNullException(nameof(request));
            if (initiatorContext == null) throw new ArgumentNullException(nameof(initiatorContext));

            // The whole shared list is read and searched by Id. A failed read becomes
            // ValidationError, using the service's message when it has one.
            var listResult = _sharedConnectorsService.GetList(space);
            if (!listResult.IsOk)
            {
                return new CapsuleSaveResult
                {
                    Outcome = CapsuleSaveOutcome.ValidationError,
                    ErrorMessage = listResult.ErrorValue?.Message ?? "Failed to read shared connectors",
                };
            }

            // An unknown id ends the call as NotFound before any token or XML is looked at.
            var currentShared = listResult.ResultValue.Items.FirstOrDefault(x => x.Id == request.ConnectorId);
            if (currentShared == null)
            {
                return new CapsuleSaveResult { Outcome = CapsuleSaveOutcome.NotFound, ErrorMessage = $"Connector {request.ConnectorId} not found" };
            }

            // Optimistic concurrency over the shared row.
            if (!ConnectorSaveTokenCodec.MatchesShared(request.SharedSaveToken, currentShared.LastUpdated))
            {
                // A stale shared token stops the save before anything is deserialized or written,
                // for both PerUser and non-PerUser connectors.
                return new CapsuleSaveResult
                {
                    Outcome = CapsuleSaveOutcome.Conflict,
                    ErrorMessage = "The connector was modified by someone else. Reload and try again.",
                };
            }

            // Both deserializations share one try, so a bad stored row and a bad posted XML both
            // surface as ValidationError carrying the exception text.
            DataConnectorBase currentBase;
            DataConnectorBase edited;
            try
            {
                currentBase = CredentialCapsuleProjectionService.DeserializeConnector(currentShared);
                // The posted XML is wrapped with the stored id, user name, name, class and project
                // version, so only the XML body comes from the client.
                edited = DeserializeEdited(currentShared, request.EditedXmlValue);
            }
            catch (Exception ex)
            {
                return new CapsuleSaveResult { Outcome = CapsuleSaveOutcome.ValidationError, ErrorMessage = $"Invalid connector XML: {ex.Message}" };
            }

            // Non-PerUser connectors are stored whole — existing shared path.
            if (currentBase.ConnectorCredentialScope != ConnectorCredentialScope.PerUser)
            {
                // Non-PerUser connectors skip the router, user and capsule-token checks entirely
                // and are written whole from the posted XML.
                return await SaveSharedAsync(space, currentShared, request, initiatorContext, cancellationToken);
            }

            // TryGet succeeding with a null router is treated the same as no registration.
            if (!_routerRegistry.TryGet(currentBase.GetType(), out var router) || router == null)
            {
                return new CapsuleSaveResult
                {
                    Outcome = CapsuleSaveOutcome.ValidationError,
                    ErrorMessage = $"Connector type {currentBase.GetType().Name} is declared PerUser but has no registered capsule router",
                };
            }

            // Service-identity callers and contexts without a user account id are refused, because
            // the capsule must belong to a concrete user.
            var resolutionScope = CredentialResolutionScope.FromInitiatorContext(initiatorContext);
            if (resolutionScope.Kind == CredentialResolutionScopeKind.AmbientServiceIdentity
                || string.IsNullOrEmpty(resolutionScope.UserAccountId))
            {
                return new CapsuleSaveResult
                {
                    Outcome = CapsuleSaveOutcome.AuthorizationRequired,
                    ErrorMessage = "Saving a per-user connector requires an authenticated user context.",
                };
            }
            var userAccountId = resolutionScope.UserAccountId;

            // The capsule is user-bound: always resolve it by the AUTHENTICATED
            // user's id (never a client-supplied UserAccountId).
            var existingCapsule = _capsuleStore.Get(space, currentBase, userAccountId);
            // The capsule token is compared with the stored RowVersion, or with null when this
            // user has no capsule yet, so first saves and updates go through the same check.
            if (!ConnectorSaveTokenCodec.MatchesCapsule(request.CapsuleSaveToken, existingCapsule?.RowVersion))
            {
                return new CapsuleSaveResult
                {
                    Outcome = CapsuleSaveOutcome.Conflict,
                    ErrorMessage = "Your connector credentials were changed in another session. Re-authorize and try again.",
                };
            }
            // The router compares the edit with the stored connector and the user's current
            // capsule. DiffKinds flags the changed portions; UpdatedCapsule and
            // UpdatedSharedConnector carry the values to write.
            var split = router.SplitForSave(currentBase, existingCapsule?.TypedCapsule, edited);

            // Every changed portion is authorized before any write, so lacking one permission
            // blocks the whole save, including the capsule part.
            var authError = await AuthorizeSplitSaveAsync(space, initiatorContext, split.DiffKinds, cancellationToken);
            if (authError != null)
            {
                return authError;
            }

            long? newCapsuleRowVersion = null;
            // The capsule is written only when the split flags it and supplies a value; otherwise
            // newCapsuleRowVersion stays null in the result.
            if (split.DiffKinds.HasFlag(CapsuleDiffKinds.Capsule) && split.UpdatedCapsule != null)
            {
                try
                {
                    var stored = _capsuleStore.Upsert(space, currentBase, userAccountId, split.UpdatedCapsule, router);
                    newCapsuleRowVersion = stored.RowVersion;
                }
                catch (Exception x)
                {
                    // The shared row has not been touched yet, so a failed upsert leaves both
                    // stores as they were before the call.
                    Loggers.WebConsole.Error(x, "Capsule upsert failed for connector {id} user {user}", request.ConnectorId, userAccountId);
                    return new CapsuleSaveResult { Outcome = CapsuleSaveOutcome.ValidationError, ErrorMessage = $"Connector credentials save failed: {x.Message}" };
                }
            }

            SharedConnector finalShared;
            // Either base settings or shared authorization changes require rewriting the shared
            // row from the router's shared portion.
            if ((split.DiffKinds & (CapsuleDiffKinds.BaseSettings | CapsuleDiffKinds.SharedAuthorization)) != CapsuleDiffKinds.None)
            {
                // The request carries the stored LastUpdated as the version being replaced.
                var updateRequest = BuildUpdateRequest(request.ConnectorId, currentShared, split.UpdatedSharedConnector, initiatorContext, request.WritePasswordHash);
                var updateResult = _sharedConnectorsService.UpdateConnector(space, updateRequest, initiatorContext);
                if (!updateResult.IsOk)
                {
                    // The capsule was committed already — surface the partial-save state.
                    return new CapsuleSaveResult
                    {
                        Outcome = CapsuleSaveOutcome.ValidationError,
                        ErrorMessage = updateResult.ErrorValue?.Message ?? "Shared connector update failed",
                        UpdatedCapsuleRowVersion = newCapsuleRowVersion,
                        AppliedDiffKinds = split.DiffKinds & CapsuleDiffKinds.Capsule,
                    };
                }
                // The row returned by the service replaces the one read at the start, so the
                // caller gets its new LastUpdated.
                finalShared = updateResult.ResultValue;
            }
            else
            {
                // Nothing shared changed, so the row read at the start is returned unchanged.
                finalShared = currentShared;
            }

            // AppliedDiffKinds echoes the split's flags.
            return new CapsuleSaveResult
            {
                Outcome = CapsuleSaveOutcome.Success,
                UpdatedSharedConnector = finalShared,
                UpdatedCapsuleRowVersion = newCapsuleRowVersion,
                AppliedDiffKinds = split.DiffKinds,
            };
        }


        /// <summary>
        /// Creates a connector from posted XML; no save tokens are involved because no row exists
        /// yet. CreateConnector permission is required for every type. Non-PerUser connectors are
        /// created whole. PerUser connectors are split against a blank instance, authorized per
        /// portion, and written shared row first, then capsule.
        /// </summary>
        public async Task<CapsuleSaveResult> CreateConnectorAsync(IServerSpace space, CapsuleCreateRequest request, InitiatorContext initiatorContext, CancellationToken cancellationToken)
        {
            if (space == null) throw new ArgumentNullException(nameof(space));
            if (request == null) throw new ArgumentNullException(nameof(request));
            if (initiatorContext == null) throw new ArgumentNullException(nameof(initiatorContext));

            DataConnectorBase edited;
            try
            {
                // A missing ConnectorData or XML is passed on as an empty string, so the
                // deserializer decides whether that is valid.
                edited = DeserializeFromXml(request.ConnectorId, request.ConnectorData?.XmlValue);
            }
            catch (Exception ex)
            {
                return new CapsuleSaveResult { Outcome = CapsuleSaveOutcome.ValidationError, ErrorMessage = $"Invalid connector XML: {ex.Message}" };
            }

            // The create permission is checked after parsing but before the scope branch, so it
            // gates both the shared-only and the per-user path.
            var createAuthz = await _authorizationService.AuthorizeAsync(initiatorContext, new Morph.Server.FSLogic.Authorization.Resources.SpaceResource(space), SpaceSharedConnectorsCrudOperations.CreateConnector, cancellationToken);
            if (!createAuthz.Succeeded)
            {
                return Forbidden("Creating a new connector is forbidden for current space.");
            }

            if (edited.ConnectorCredentialScope != ConnectorCredentialScope.PerUser)
            {
                // Non-PerUser creation skips the router and per-portion checks; CreateConnector
                // permission is the only one required.
                return CreateSharedOnly(space, edited, request, initiatorContext);
            }

            if (!_routerRegistry.TryGet(edited.GetType(), out var router) || router == null)
            {
                return new CapsuleSaveResult
                {
                    Outcome = CapsuleSaveOutcome.ValidationError,
                    ErrorMessage = $"Connector type {edited.GetType().Name} is declared PerUser but has no registered capsule router",
                };
            }

            var resolutionScope = CredentialResolutionScope.FromInitiatorContext(initiatorContext);
            // Stricter than the edit paths: the scope kind must be ForUser, not merely something
            // other than the ambient service identity.
            if (resolutionScope.Kind != CredentialResolutionScopeKind.ForUser || string.IsNullOrEmpty(resolutionScope.UserAccountId))
            {
                return new CapsuleSaveResult
                {
                    Outcome = CapsuleSaveOutcome.AuthorizationRequired,
                    ErrorMessage = "Login as a real user to create a per-user connector",
                };
            }
            var userAccountId = resolutionScope.UserAccountId;

            // Fresh (skeleton) connector of the posted type serves as the base
            // for the split.
            var skeleton = DataConnectorBase.Create(edited.GetType().Name, request.ConnectorId);
            // The skeleton is forced to PerUser so it matches the posted connector's scope before
            // splitting.
            skeleton.ConnectorCredentialScope = ConnectorCredentialScope.PerUser;

            // No existing capsule is passed because a new connector has none for this user.
            var split = router.SplitForSave(skeleton, null, edited);

            var authError = await AuthorizeSplitSaveAsync(space, initiatorContext, split.DiffKinds, cancellationToken);
            if (authError != null)
            {
                return authError;
            }

            // Shared portion first; the capsule is upserted after the shared
            // row exists.
            SharedConnector createdShared;
            // Both a failed result and a thrown exception from the shared create end the call
            // before any capsule write, so nothing is stored.
            try
            {
                // Only the router's shared portion is serialized into the new row; class and
                // project version come from the posted data when present.
                var createRequest = BuildCreateRequest(request.ConnectorId, split.UpdatedSharedConnector, request.ConnectorData, request.UserName, request.WritePasswordHash);
                var createResult = _sharedConnectorsService.CreateConnector(space, createRequest, initiatorContext);
                if (!createResult.IsOk)
                {
                    return new CapsuleSaveResult { Outcome = CapsuleSaveOutcome.ValidationError, ErrorMessage = createResult.ErrorValue?.Message ?? "Shared connector create failed" };
                }
                createdShared = createResult.ResultValue;
            }
            catch (Exception ex)
            {
                return new CapsuleSaveResult { Outcome = CapsuleSaveOutcome.ValidationError, ErrorMessage = ex.Message };
            }

            long? newCapsuleRowVersion = null;
            if (split.DiffKinds.HasFlag(CapsuleDiffKinds.Capsule) && split.UpdatedCapsule != null)
            {
                try
                {
                    // The capsule is keyed through the router's shared portion, which carries the
                    // id requested for the new connector.
                    var stored = _capsuleStore.Upsert(space, split.UpdatedSharedConnector, userAccountId, split.UpdatedCapsule, router);
                    newCapsuleRowVersion = stored.RowVersion;
                }
                catch (Exception x)
                {
                    // The shared row already exists here. The result returns it and removes the
                    // Capsule flag, e.g. BaseSettings | Capsule becomes BaseSettings, so the
                    // caller can see the create was partial.
                    Loggers.WebConsole.Error(x, "Capsule upsert failed after create for connector {id} user {user}", request.ConnectorId, userAccountId);
                    return new CapsuleSaveResult
                    {
                        Outcome = CapsuleSaveOutcome.ValidationError,
                        ErrorMessage = $"Capsule save failed: {x.Message}",
                        UpdatedSharedConnector = createdShared,
                        AppliedDiffKinds = split.DiffKinds & ~CapsuleDiffKinds.Capsule,
                    };
                }
            }

            return new CapsuleSaveResult
            {
                Outcome = CapsuleSaveOutcome.Success,
                UpdatedSharedConnector = createdShared,
                UpdatedCapsuleRowVersion = newCapsuleRowVersion,
                AppliedDiffKinds = split.DiffKinds,
            };
        }


        /// <summary>
        /// Capsule-by-form save: materializes the capsule from the posted form
        /// values and upserts it for the current user. Only form-shaped UI
        /// profiles are accepted.
        /// </summary>
        public async Task<CapsuleSaveResult> SaveCapsuleByWebFormAsync(IServerSpace space, CapsuleByFormSaveRequest request, InitiatorContext initiatorContext, CancellationToken cancellationToken)
        {
            // Same lookup and deserialization as the edit path, but no shared token is checked
            // because the shared row is never written here.
            if (space == null) throw new ArgumentNullException(nameof(space));
            if (request == null) throw new ArgumentNullException(nameof(request));
            if (initiatorContext == null) throw new ArgumentNullException(nameof(initiatorContext));

            var listResult = _sharedConnectorsService.GetList(space);
            if (!listResult.IsOk)
            {
                return new CapsuleSaveResult
                {
                    Outcome = CapsuleSaveOutcome.ValidationError,
                    ErrorMessage = listResult.ErrorValue?.Message ?? "Failed to read shared connectors",
                };
            }

            var currentShared = listResult.ResultValue.Items.FirstOrDefault(x => x.Id == request.ConnectorId);
            if (currentShared == null)
            {
                return new CapsuleSaveResult { Outcome = CapsuleSaveOutcome.NotFound, ErrorMessage = $"Connector {request.ConnectorId} not found" };
            }

            DataConnectorBase currentBase;
            try
            {
                currentBase = CredentialCapsuleProjectionService.DeserializeConnector(currentShared);
            }
            catch (Exception ex)
            {
                return new CapsuleSaveResult { Outcome = CapsuleSaveOutcome.ValidationError, ErrorMessage = $"Invalid connector XML: {ex.Message}" };
            }

            // Form saves only make sense where a capsule exists, so shared-scope connectors are
            // rejected outright.
            if (currentBase.ConnectorCredentialScope != ConnectorCredentialScope.PerUser)
            {
                return new CapsuleSaveResult { Outcome = CapsuleSaveOutcome.ValidationError, ErrorMessage = "Capsule-by-form save is only valid for PerUser connectors." };
            }

            if (!_routerRegistry.TryGet(currentBase.GetType(), out var router) || router == null)
            {
                return new CapsuleSaveResult
                {
                    Outcome = CapsuleSaveOutcome.ValidationError,
                    ErrorMessage = $"Connector type {currentBase.GetType().Name} is declared PerUser but has no registered capsule router",
                };
            }

            // Cross-check the client-claimed profile key against what the
            // connector type actually renders.
            var activeProfileKey = router.GetUiProfileKey(currentBase);
            // The comparison is ordinal, so keys differing only in case are rejected.
            if (!string.Equals(request.UiProfileKey, activeProfileKey, System.StringComparison.Ordinal))
            {
                return new CapsuleSaveResult
                {
                    Outcome = CapsuleSaveOutcome.ValidationError,
                    ErrorMessage = $"Profile key mismatch: client claims '{request.UiProfileKey}' but the connector's active profile is '{activeProfileKey}'",
                };
            }

            // The profile must be known and form-shaped. Profiles that are not form-shaped, or
            // keys not in KnownUiProfiles, cannot be saved through this path.
            CapsuleUiProfile profile = default;
            if (!KnownUiProfiles.TryFind(activeProfileKey, out profile) || !profile.IsFormShaped)
            {
                return new CapsuleSaveResult
                {
                    Outcome = CapsuleSaveOutcome.ValidationError,
                    ErrorMessage = $"Profile '{activeProfileKey}' is not form-shaped — capsule cannot be authorized through the web form.",
                };
            }

            var resolutionScope = CredentialResolutionScope.FromInitiatorContext(initiatorContext);
            if (resolutionScope.Kind == CredentialResolutionScopeKind.AmbientServiceIdentity
                || string.IsNullOrEmpty(resolutionScope.UserAccountId))
            {
                return new CapsuleSaveResult
                {
                    Outcome = CapsuleSaveOutcome.AuthorizationRequired,
                    ErrorMessage = "Saving a per-user connector requires an authenticated user context.",
                };
            }
            var userAccountId = resolutionScope.UserAccountId;

            // The capsule is fetched by the authenticated user's id. A missing capsule yields a
            // null RowVersion for the token check, just as in the edit path.
            var existingCapsule = _capsuleStore.Get(space, currentBase, userAccountId);
            if (!ConnectorSaveTokenCodec.MatchesCapsule(request.CapsuleSaveToken, existingCapsule?.RowVersion))
            {
                return new CapsuleSaveResult
                {
                    Outcome = CapsuleSaveOutcome.Conflict,
                    ErrorMessage = "Your connector credentials were changed in another session. Re-authorize and try again.",
                };
            }

            // Only the Capsule flag is passed, so AuthorizePerUser is the one permission required.
            var authError = await AuthorizeSplitSaveAsync(space, initiatorContext, CapsuleDiffKinds.Capsule, cancellationToken);
            if (authError != null)
            {
                return authError;
            }

            object materialized;
            try
            {
                // The router builds the capsule object from the form values, receiving the
                // existing capsule if there is one. Only argument and invalid-operation exceptions
                // become ValidationError here; other exceptions propagate to the caller.
                materialized = router.MaterializeFromForm(currentBase, request.Values, existingCapsule?.TypedCapsule);
            }
            catch (ArgumentException ex)
            {
                return new CapsuleSaveResult { Outcome = CapsuleSaveOutcome.ValidationError, ErrorMessage = $"Invalid form payload: {ex.Message}" };
            }
            catch (InvalidOperationException ex)
            {
                return new CapsuleSaveResult { Outcome = CapsuleSaveOutcome.ValidationError, ErrorMessage = $"Form materialization failed: {ex.Message}" };
            }

            // The upsert always runs on this path, so the resulting row version is never null on
            // success.
            long newCapsuleRowVersion;
            try
            {
                var stored = _capsuleStore.Upsert(space, currentBase, userAccountId, materialized, router);
                newCapsuleRowVersion = stored.RowVersion;
            }
            catch (Exception x)
            {
                Loggers.WebConsole.Error(x, "Capsule-by-form upsert failed for connector {id} user {user}", request.ConnectorId, userAccountId);
                return new CapsuleSaveResult { Outcome = CapsuleSaveOutcome.ValidationError, ErrorMessage = $"Connector credentials save failed: {x.Message}" };
            }

            // The shared row is returned as read, since a form save changes only the capsule.
            return new CapsuleSaveResult
            {
                Outcome = CapsuleSaveOutcome.Success,
                UpdatedSharedConnector = currentShared,
                UpdatedCapsuleRowVersion = newCapsuleRowVersion,
                AppliedDiffKinds = CapsuleDiffKinds.Capsule,
            };
        }


        /// <summary>
        /// Removes the calling user's capsule for a PerUser connector. No save token or router is
        /// needed, and the shared row stays as it is.
        /// </summary>
        public async Task<CapsuleSaveResult> DeleteCapsuleAsync(IServerSpace space, Guid connectorId, InitiatorContext initiatorContext, CancellationToken cancellationToken)
        {
            if (space == null) throw new ArgumentNullException(nameof(space));
            if (initiatorContext == null) throw new ArgumentNullException(nameof(initiatorContext));

            var listResult = _sharedConnectorsService.GetList(space);
            if (!listResult.IsOk)
            {
                return new CapsuleSaveResult
                {
                    Outcome = CapsuleSaveOutcome.ValidationError,
                    ErrorMessage = listResult.ErrorValue?.Message ?? "Failed to read shared connectors",
                };
            }

            var currentShared = listResult.ResultValue.Items.FirstOrDefault(x => x.Id == connectorId);
            if (currentShared == null)
            {
                return new CapsuleSaveResult { Outcome = CapsuleSaveOutcome.NotFound, ErrorMessage = $"Connector {connectorId} not found" };
            }

            DataConnectorBase currentBase;
            try
            {
                currentBase = CredentialCapsuleProjectionService.DeserializeConnector(currentShared);
            }
            catch (Exception ex)
            {
                return new CapsuleSaveResult { Outcome = CapsuleSaveOutcome.ValidationError, ErrorMessage = $"Invalid connector XML: {ex.Message}" };
            }

            // Deletion is limited to PerUser connectors even though the store call only needs the
            // connector id and user.
            if (currentBase.ConnectorCredentialScope != ConnectorCredentialScope.PerUser)
            {
                return new CapsuleSaveResult { Outcome = CapsuleSaveOutcome.ValidationError, ErrorMessage = "Capsule deletion is only valid for PerUser connectors." };
            }

            var resolutionScope = CredentialResolutionScope.FromInitiatorContext(initiatorContext);
            if (resolutionScope.Kind == CredentialResolutionScopeKind.AmbientServiceIdentity
                || string.IsNullOrEmpty(resolutionScope.UserAccountId))
            {
                return new CapsuleSaveResult
                {
                    Outcome = CapsuleSaveOutcome.AuthorizationRequired,
                    ErrorMessage = "Deleting a per-user capsule requires an authenticated user context.",
                };
            }
            var userAccountId = resolutionScope.UserAccountId;

            // As with form saves, only AuthorizePerUser is required.
            var authError = await AuthorizeSplitSaveAsync(space, initiatorContext, CapsuleDiffKinds.Capsule, cancellationToken);
            if (authError != null)
            {
                return authError;
            }

            try
            {
                // The delete is keyed by the id argument and the authenticated user, so only that
                // user's capsule is targeted.
                _capsuleStore.Delete(space, connectorId, userAccountId);
            }
            catch (Exception x)
            {
                Loggers.WebConsole.Error(x, "Capsule delete failed for connector {id} user {user}", connectorId, userAccountId);
                return new CapsuleSaveResult { Outcome = CapsuleSaveOutcome.ValidationError, ErrorMessage = $"Capsule deletion failed: {x.Message}" };
            }

            // A null row version tells the caller that no capsule remains for this user.
            return new CapsuleSaveResult
            {
                Outcome = CapsuleSaveOutcome.Success,
                UpdatedSharedConnector = currentShared,
                UpdatedCapsuleRowVersion = null,
                AppliedDiffKinds = CapsuleDiffKinds.Capsule,
            };
        }


        /// <summary>
        /// Creates a non-PerUser connector whole from the edited connector. Both a failed result
        /// and an exception become ValidationError; success reports only BaseSettings as applied.
        /// </summary>
        private CapsuleSaveResult CreateSharedOnly(IServerSpace space, DataConnectorBase edited, CapsuleCreateRequest request, InitiatorContext initiatorContext)
        {
            try
            {
                var createRequest = BuildCreateRequest(request.ConnectorId, edited, request.ConnectorData, request.UserName, request.WritePasswordHash);
                var createResult = _sharedConnectorsService.CreateConnector(space, createRequest, initiatorContext);
                if (!createResult.IsOk)
                {
                    return new CapsuleSaveResult { Outcome = CapsuleSaveOutcome.ValidationError, ErrorMessage = createResult.ErrorValue?.Message ?? "Shared connector create failed" };
                }
                return new CapsuleSaveResult
                {
                    Outcome = CapsuleSaveOutcome.Success,
                    UpdatedSharedConnector = createResult.ResultValue,
                    AppliedDiffKinds = CapsuleDiffKinds.BaseSettings,
                };
            }
            catch (Exception ex)
            {
                return new CapsuleSaveResult { Outcome = CapsuleSaveOutcome.ValidationError, ErrorMessage = ex.Message };
            }
        }


        /// <summary>
        /// Updates a non-PerUser connector from the posted XML as is. Either ConfigureBaseSettings
        /// or AuthorizePerSpace is enough here, whereas per-user splits need the matching operation
        /// per portion.
        /// </summary>
        private async Task<CapsuleSaveResult> SaveSharedAsync(IServerSpace space, SharedConnector currentShared, CapsuleSaveRequest request, InitiatorContext initiatorContext, CancellationToken cancellationToken)
        {
            var sharedAnyAuthorized = await AuthorizeAnyAsync(space, initiatorContext, cancellationToken,
                SpaceSharedConnectorsCrudOperations.ConfigureBaseSettings,
                SpaceSharedConnectorsCrudOperations.AuthorizePerSpace);

            if (!sharedAnyAuthorized)
            {
                return new CapsuleSaveResult { Outcome = CapsuleSaveOutcome.AuthorizationRequired, ErrorMessage = "Updating shared connector is forbidden for current space" };
            }

            // The stored row's name, class and project version are kept; only the XML body comes
            // from the client.
            var updateRequest = BuildUpdateRequestFromXml(request.ConnectorId, currentShared, request.EditedXmlValue, initiatorContext, request.WritePasswordHash);
            var updateResult = _sharedConnectorsService.UpdateConnector(space, updateRequest, initiatorContext);
            if (!updateResult.IsOk)
            {
                return new CapsuleSaveResult { Outcome = CapsuleSaveOutcome.ValidationError, ErrorMessage = updateResult.ErrorValue?.Message ?? "Shared connector update failed" };
            }

            return new CapsuleSaveResult
            {
                Outcome = CapsuleSaveOutcome.Success,
                UpdatedSharedConnector = updateResult.ResultValue,
                AppliedDiffKinds = CapsuleDiffKinds.BaseSettings,
            };
        }


        /// <summary>
        /// True when the principal satisfies ANY of the given operation sets.
        /// </summary>
        private async Task<bool> AuthorizeAnyAsync(IServerSpace space, InitiatorContext initiatorContext, CancellationToken cancellationToken, params System.Collections.Generic.IEnumerable<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement>[] operations)
        {
            // Operations are tried one at a time and the loop stops at the first success, so later
            // ones are not evaluated. An empty list returns false.
            var resource = new Morph.Server.FSLogic.Authorization.Resources.SpaceResource(space);
            foreach (var operation in operations)
            {
                var authorize = await _authorizationService.AuthorizeAsync(initiatorContext, resource, operation, cancellationToken);
                if (authorize.Succeeded) return true;
            }
            return false;
        }


        /// <summary>
        /// Requires, per changed portion, the matching authorization operation
        /// (ConfigureBaseSettings, AuthorizePerSpace, AuthorizePerUser).
        /// </summary>
        private async Task<CapsuleSaveResult> AuthorizeSplitSaveAsync(IServerSpace space, InitiatorContext initiatorContext, CapsuleDiffKinds diffKinds, CancellationToken cancellationToken)
        {
            // Checks run in a fixed order: base settings, then shared authorization, then capsule.
            // The first denial is returned, and null means every flagged portion passed. For
            // example, BaseSettings | Capsule with AuthorizePerUser denied returns the per-user
            // message after ConfigureBaseSettings succeeds. With CapsuleDiffKinds.None, nothing is
            // called and null comes back.
            var resource = new Morph.Server.FSLogic.Authorization.Resources.SpaceResource(space);

            if ((diffKinds & CapsuleDiffKinds.BaseSettings) != CapsuleDiffKinds.None)
            {
                var authz = await _authorizationService.AuthorizeAsync(initiatorContext, resource, SpaceSharedConnectorsCrudOperations.ConfigureBaseSettings, cancellationToken);
                if (!authz.Succeeded) return Forbidden("You don't have permission to change base connector settings.");
            }

            if ((diffKinds & CapsuleDiffKinds.SharedAuthorization) != CapsuleDiffKinds.None)
            {
                var authz = await _authorizationService.AuthorizeAsync(initiatorContext, resource, SpaceSharedConnectorsCrudOperations.AuthorizePerSpace, cancellationToken);
                if (!authz.Succeeded) return Forbidden("You don't have permission to change shared authorization settings.");
            }

            if (diffKinds.HasFlag(CapsuleDiffKinds.Capsule))
            {
                var authz = await _authorizationService.AuthorizeAsync(initiatorContext, resource, SpaceSharedConnectorsCrudOperations.AuthorizePerUser, cancellationToken);
                if (!authz.Succeeded) return Forbidden("You don't have permission to authorize this connector for yourself.");
            }

            return null;
        }


        /// <summary>
        /// Denials use the AuthorizationRequired outcome, the same one used when no user context is
        /// present.
        /// </summary>
        private static CapsuleSaveResult Forbidden(string message)
        {
            return new CapsuleSaveResult { Outcome = CapsuleSaveOutcome.AuthorizationRequired, ErrorMessage = message };
        }


        /// <summary>
        /// Rebuilds a SharedConnector around the edited XML using the stored metadata, so the
        /// posted XML is deserialized under the stored class and project version.
        /// </summary>
        private static DataConnectorBase DeserializeEdited(SharedConnector currentShared, string editedXmlValue)
        {
            var posted = new SharedConnector
            {
                Id = currentShared.Id,
                LastUpdated = currentShared.LastUpdated,
                UserName = currentShared.UserName,
                ConnectorData = new SerializedConnectorData
                {
                    Name = currentShared.ConnectorData.Name,
                    Class = currentShared.ConnectorData.Class,
                    ProjectVersion = currentShared.ConnectorData.ProjectVersion,
                    XmlValue = editedXmlValue ?? "",
                },
            };
            return CredentialCapsuleProjectionService.DeserializeConnector(posted);
        }


        /// <summary>
        /// Build a typed connector of the posted type from raw XML — used on
        /// the create path.
        /// </summary>
        private static DataConnectorBase DeserializeFromXml(Guid connectorId, string xmlValue)
        {
            // Name, class and project version are left unset, so deserialization has only the id
            // and the posted XML to go on.
            var posted = new SharedConnector
            {
                Id = connectorId,
                ConnectorData = new SerializedConnectorData { XmlValue = xmlValue ?? "" },
            };
            return CredentialCapsuleProjectionService.DeserializeConnector(posted);
        }


        private static SharedConnectorCreateRequest BuildCreateRequest(Guid connectorId, DataConnectorBase sharedPortion, SerializedConnectorData postedData, string userName, string writePasswordHash)
        {
            // The class falls back to the runtime type name when no posted data exists, and the
            // project version falls back to 0.
            var xml = CredentialCapsuleProjectionService.SerializeConnector(sharedPortion);
            var data = new SerializedConnectorData
            {
                Name = sharedPortion.Name,
                Class = postedData?.Class ?? sharedPortion.GetType().Name,
                ProjectVersion = postedData?.ProjectVersion ?? 0,
                XmlValue = xml,
            };
            // A null user name is sent as an empty string.
            return new SharedConnectorCreateRequest(data, userName ?? "", ToFsOption(writePasswordHash), connectorId);
        }


        private static SharedConnectorUpdateRequest BuildUpdateRequest(Guid recordId, SharedConnector currentShared, DataConnectorBase updatedSharedConnector, InitiatorContext initiatorContext, string writePasswordHash)
        {
            // The name comes from the updated shared portion, while class and project version are
            // kept from the stored row.
            var xml = CredentialCapsuleProjectionService.SerializeConnector(updatedSharedConnector);
            var data = new SerializedConnectorData
            {
                Name = updatedSharedConnector.Name,
                Class = currentShared.ConnectorData.Class,
                ProjectVersion = currentShared.ConnectorData.ProjectVersion,
                XmlValue = xml,
            };
            // The updating user's name is taken from the initiator identity, or an empty string
            // when there is none.
            var userName = initiatorContext.UserIdentity?.UserName?.ToString() ?? "";
            // The stored LastUpdated is passed along as the version being replaced.
            return new SharedConnectorUpdateRequest(data, userName, currentShared.LastUpdated, ToFsOption(writePasswordHash), recordId);
        }


        private static SharedConnectorUpdateRequest BuildUpdateRequestFromXml(Guid recordId, SharedConnector currentShared, string editedXmlValue, InitiatorContext initiatorContext, string writePasswordHash)
        {
            var data = new SerializedConnectorData
            {
                Name = currentShared.ConnectorData.Name,
                Class = currentShared.ConnectorData.Class,
                ProjectVersion = currentShared.ConnectorData.ProjectVersion,
                XmlValue = editedXmlValue ?? "",
            };
            // The user name is taken the same way as in BuildUpdateRequest.
            var userName = initiatorContext.UserIdentity?.UserName?.ToString() ?? "";
            return new SharedConnectorUpdateRequest(data, userName, currentShared.LastUpdated, ToFsOption(writePasswordHash), recordId);
        }


        /// <summary>
        /// Converts to an F# option for the shared-connectors requests. Both null and "" become
        /// None and "abc" becomes Some("abc"), so an empty hash is never sent as a value.
        /// </summary>
        private static Microsoft.FSharp.Core.FSharpOption<string> ToFsOption(string value)
        {
            return string.IsNullOrEmpty(value)
                ? Microsoft.FSharp.Core.FSharpOption<string>.None
                : Microsoft.FSharp.Core.FSharpOption<string>.Some(value);
        }
    }
}
