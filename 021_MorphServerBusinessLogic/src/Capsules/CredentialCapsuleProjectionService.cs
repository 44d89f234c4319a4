/*
 * Builds, for one caller, the view of a space's shared connectors in which per-user credentials
 * are merged in. Each public overload reduces to a list or single-item core method. These fetch
 * the whole shared list, then send each connector through ProjectOne. ProjectOne deserializes the
 * connector's XML and picks a router by the connector's runtime type. It looks up the caller's
 * stored capsule and lets the router write the capsule's credentials into a clone. The result
 * carries status, editor mode, save tokens and a runtime-availability summary for the caller's UI
 * or job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.DataDrivers.RepositoryProviders.Model;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Authorization.DiscoveryEvaluator;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using SharedConnectorsGetListResponse = Morph.DataDrivers.ExtendedMorphSdk.Model.SharedConnectorsGetListResponse;

namespace Morph.Server.BusinessLogic.Capsules
{
    /// <summary>
    /// Production implementation of <see cref="ICredentialCapsuleProjectionService"/>.
    /// Reads shared connectors via the existing <see cref="ISpaceSharedConnectorsService"/>, looks up any
    /// per-user capsule via the <see cref="ICredentialCapsuleStore"/> and projects the typed credentials
    /// back into the connector via the registered <see cref="IDataConnectorCapsuleRouter"/>.
    /// </summary>
    public sealed class CredentialCapsuleProjectionService : ICredentialCapsuleProjectionService
    {
        /// <summary>
        /// Injected collaborators. The router registry is used here only to look up a router per
        /// connector type, and the capsule store only to read capsules.
        /// </summary>
        private readonly ISpaceSharedConnectorsService sharedConnectorsService;
        private readonly ICapsuleRouterRegistry routerRegistry;
        private readonly ICredentialCapsuleStore capsuleStore;

        public CredentialCapsuleProjectionService(
            ISpaceSharedConnectorsService sharedConnectorsService,
            ICapsuleRouterRegistry routerRegistry,
            ICredentialCapsuleStore capsuleStore)
        {
            this.sharedConnectorsService = sharedConnectorsService;
            this.routerRegistry = routerRegistry;
            this.capsuleStore = capsuleStore;
        }

        /// <summary>
        /// Permission flags with every right false. The overloads that take only a
        /// CredentialResolutionScope use them, so their results never grant edit or authorize
        /// rights.
        /// </summary>
        private static readonly SharedConnectorsEditorPermissionFlags NoEditFlags =
            new SharedConnectorsEditorPermissionFlags(false, false, false);

        public ProjectedSharedConnectorCollection GetProjectedConnectors(
            IServerSpace space, InitiatorContext initiatorContext)
        {
            // Both the resolution scope and the editor flags come from the same initiator context,
            // so the capsule lookup and the edit rights refer to the same caller.
            var resolutionScope = CredentialResolutionScope.FromInitiatorContext(initiatorContext);
            var flags = SharedConnectorsClientPermissionsDiscoveryEvaluator.EvaluateEditorFlags(initiatorContext, space);
            return GetProjectedConnectorsCore(space, resolutionScope, flags);
        }

        public ProjectedSharedConnectorCollection GetProjectedConnectors(
            IServerSpace space, CredentialResolutionScope resolutionScope)
        {
            // No initiator is available here, so the NoEditFlags are passed. Shared connectors
            // then get ReadOnly mode, and so do per-user ones once they reach the final
            // projection.
            return GetProjectedConnectorsCore(space, resolutionScope, NoEditFlags);
        }

        public ProjectedSharedConnector GetProjectedConnector(
            IServerSpace space, Guid connectorId, InitiatorContext initiatorContext)
        {
            var resolutionScope = CredentialResolutionScope.FromInitiatorContext(initiatorContext);
            var flags = SharedConnectorsClientPermissionsDiscoveryEvaluator.EvaluateEditorFlags(initiatorContext, space);
            return GetProjectedConnectorCore(space, connectorId, resolutionScope, flags);
        }

        public ProjectedSharedConnector GetProjectedConnector(
            IServerSpace space, Guid connectorId, CredentialResolutionScope resolutionScope)
        {
            return GetProjectedConnectorCore(space, connectorId, resolutionScope, NoEditFlags);
        }

        /// <summary>
        /// Projects every shared connector in the space, keeping the list order. A failure from the
        /// shared-connector service is rethrown by UnwrapOrThrow instead of producing a partial
        /// list.
        /// </summary>
        private ProjectedSharedConnectorCollection GetProjectedConnectorsCore(
            IServerSpace space, CredentialResolutionScope resolutionScope, SharedConnectorsEditorPermissionFlags flags)
        {
            if (space == null) throw new ArgumentNullException(nameof(space));
            if (resolutionScope == null) throw new ArgumentNullException(nameof(resolutionScope));

            var rawList = UnwrapOrThrow(sharedConnectorsService.GetList(space));
            // Sized to the raw item count because exactly one projection is added per raw item;
            // ProjectOne never skips an item.
            var projected = new List<ProjectedSharedConnector>(rawList.Items.Count);
            foreach (var shared in rawList.Items)
            {
                projected.Add(ProjectOne(space, shared, resolutionScope, flags));
            }

            // IsWritePasswordRequired is passed through from the raw list unchanged, since
            // projection does not affect it.
            return new ProjectedSharedConnectorCollection
            {
                Items = projected,
                IsWritePasswordRequired = rawList.IsWritePasswordRequired
            };
        }

        /// <summary>
        /// Loads the full list and filters it in memory, so a single lookup costs the same service
        /// call as the list form.
        /// </summary>
        private ProjectedSharedConnector GetProjectedConnectorCore(
            IServerSpace space, Guid connectorId, CredentialResolutionScope resolutionScope, SharedConnectorsEditorPermissionFlags flags)
        {
            if (space == null) throw new ArgumentNullException(nameof(space));
            if (resolutionScope == null) throw new ArgumentNullException(nameof(resolutionScope));

            var rawList = UnwrapOrThrow(sharedConnectorsService.GetList(space));
            var shared = rawList.Items.FirstOrDefault(x => x.Id == connectorId);
            // An id that is not in the space gives null rather than an exception, so callers must
            // check the result.
            if (shared == null) return null;
            return ProjectOne(space, shared, resolutionScope, flags);
        }

        /// <summary>
        /// Chooses one of four outcomes in order: XML that cannot be read, a shared-credential
        /// connector, a per-user connector with no router, or a full per-user projection. Only the
        /// last one contacts the capsule store.
        /// </summary>
        private ProjectedSharedConnector ProjectOne(
            IServerSpace space,
            SharedConnector shared,
            CredentialResolutionScope resolutionScope,
            SharedConnectorsEditorPermissionFlags flags)
        {
            DataConnectorBase deserialized;
            try
            {
                deserialized = DeserializeConnector(shared);
            }
            catch
            {
                return new ProjectedSharedConnector
                {
                    Original = shared,
                    ProjectedConnector = null,
                    ProjectedConnectorXml = shared.ConnectorData.XmlValue,
                    CredentialScope = ConnectorCredentialScope.Shared,
                    CapsuleStatus = CapsuleStatus.NotApplicable,
                    EditorMode = ConnectorEditorMode.ReadOnly,
                    MutableStateMode = CapsuleMutableStateMode.Stateless,
                    SharedSaveToken = ConnectorSaveTokenCodec.BuildShared(shared.LastUpdated),
                    RuntimeCredentialStatus = null
                };
            }

            // Connectors not marked PerUser need no capsule. The stored XML is returned as it is,
            // and editing depends only on base and per-space rights, because per-user
            // authorization has no meaning here.
            if (deserialized.ConnectorCredentialScope != ConnectorCredentialScope.PerUser)
            {
                return new ProjectedSharedConnector
                {
                    Original = shared,
                    ProjectedConnector = deserialized,
                    ProjectedConnectorXml = shared.ConnectorData.XmlValue,
                    CredentialScope = ConnectorCredentialScope.Shared,
                    CapsuleStatus = CapsuleStatus.NotApplicable,
                    EditorMode = ComputeEditorMode(flags.CanEditBase, flags.CanAuthorizePerSpace, false),
                    CanEditBase = flags.CanEditBase,
                    CanAuthorizePerSpace = flags.CanAuthorizePerSpace,
                    MutableStateMode = CapsuleMutableStateMode.Stateless,
                    SharedSaveToken = ConnectorSaveTokenCodec.BuildShared(shared.LastUpdated),
                    RuntimeCredentialStatus = RuntimeConnectorCredentialStatus.Shared(deserialized)
                };
            }

            // A per-user connector type with no registered router cannot be projected. It is
            // reported as Stale and ReadOnly, and the raw XML is still returned.
            if (!routerRegistry.TryGet(deserialized.GetType(), out var router) || router == null)
            {
                return new ProjectedSharedConnector
                {
                    Original = shared,
                    ProjectedConnector = deserialized,
                    ProjectedConnectorXml = shared.ConnectorData.XmlValue,
                    CredentialScope = ConnectorCredentialScope.PerUser,
                    CapsuleStatus = CapsuleStatus.Stale,
                    EditorMode = ConnectorEditorMode.ReadOnly,
                    MutableStateMode = default(CapsuleMutableStateMode),
                    SharedSaveToken = ConnectorSaveTokenCodec.BuildShared(shared.LastUpdated),
                    RuntimeCredentialStatus = BuildRuntimeStatus(deserialized, ConnectorCredentialScope.PerUser, CapsuleStatus.Stale, resolutionScope)
                };
            }

            // The defaults describe a caller who has no capsule yet: nothing resolved, status
            // AuthorizationRequired.
            StoredCapsule storedCapsule = null;
            var resolved = false;
            var capsuleStatus = CapsuleStatus.AuthorizationRequired;
            var expectedFingerprint = router.ComputeAuthShapeFingerprint(deserialized);

            // A capsule is looked up only for a user scope that has a non-empty account id. A
            // system-job scope, for example, keeps AuthorizationRequired, which BuildRuntimeStatus
            // then reports as NotAvailableForJobScope.
            if (resolutionScope.Kind == CredentialResolutionScopeKind.ForUser
                && !string.IsNullOrEmpty(resolutionScope.UserAccountId))
            {
                storedCapsule = capsuleStore.Get(space, deserialized, resolutionScope.UserAccountId);
                if (storedCapsule != null)
                {
                    var schemaMatches = string.Equals(storedCapsule.CapsuleSchemaVersion, router.CapsuleSchemaVersion, StringComparison.Ordinal);
                    var fingerprintMatches = string.Equals(storedCapsule.AuthShapeFingerprint, expectedFingerprint, StringComparison.Ordinal);
                    // A capsule counts as usable only if its schema version and auth-shape
                    // fingerprint both match the current router and connector, and it was
                    // decrypted. The store leaves TypedCapsule null on a schema mismatch or a
                    // decrypt failure, so both of those cases land here as Stale.
                    if (!schemaMatches || !fingerprintMatches || storedCapsule.TypedCapsule == null)
                    {
                        capsuleStatus = CapsuleStatus.Stale;
                    }
                    else
                    {
                        resolved = true;
                        capsuleStatus = CapsuleStatus.Resolved;
                    }
                }
            }

            // The router writes into a clone, so the deserialized connector stays unmodified. The
            // UI profile key and mutable-state mode below are read from that unmodified copy.
            var projectedConnector = deserialized.Clone();
            // The router still receives a capsule even when it is stale. The resolved flag tells
            // it whether the capsule's credentials may be used.
            router.Project(projectedConnector, storedCapsule?.TypedCapsule, resolved);

            var projectedXml = SerializeConnector(projectedConnector);

            IReadOnlyDictionary<string, string> formValues = null;
            CapsuleUiProfile profileForExtract = default;
            // Form values are extracted only when a capsule resolved and the router's UI profile
            // key names a known profile that is form-shaped. In every other case CapsuleFormValues
            // stays null.
            if (resolved && KnownUiProfiles.TryFind(router.GetUiProfileKey(projectedConnector), out profileForExtract) && profileForExtract.IsFormShaped)
            {
                formValues = router.ExtractFormValues(projectedConnector);
            }

            return new ProjectedSharedConnector
            {
                Original = shared,
                ProjectedConnector = projectedConnector,
                ProjectedConnectorXml = projectedXml,
                CredentialScope = ConnectorCredentialScope.PerUser,
                CapsuleStatus = capsuleStatus,
                EditorMode = ComputeEditorMode(flags.CanEditBase, flags.CanAuthorizePerSpace, flags.CanAuthorizePerUser),
                CanEditBase = flags.CanEditBase,
                CanAuthorizePerSpace = flags.CanAuthorizePerSpace,
                CanAuthorizePerUser = flags.CanAuthorizePerUser,
                CapsuleUiProfileKey = router.GetUiProfileKey(deserialized),
                MutableStateMode = router.GetMutableStateMode(deserialized),
                SharedSaveToken = ConnectorSaveTokenCodec.BuildShared(shared.LastUpdated),
                CapsuleSaveToken = storedCapsule != null ? ConnectorSaveTokenCodec.BuildCapsule(storedCapsule.RowVersion) : null,
                RuntimeCredentialStatus = BuildRuntimeStatus(projectedConnector, ConnectorCredentialScope.PerUser, capsuleStatus, resolutionScope),
                CapsuleFormValues = formValues
            };
        }

        /// <summary>
        /// Reduces the projection to the credential availability seen at run time. For example, a
        /// per-user connector with status AuthorizationRequired under a SystemJob scope gives
        /// NotAvailableForJobScope, while the same status under a user scope gives NotAuthorized.
        /// </summary>
        internal static RuntimeConnectorCredentialStatus BuildRuntimeStatus(
            DataConnectorBase connector,
            ConnectorCredentialScope credentialScope,
            CapsuleStatus capsuleStatus,
            CredentialResolutionScope resolutionScope)
        {
            // A null connector gives a null status, which matches the null RuntimeCredentialStatus
            // of the unreadable-XML branch.
            if (connector == null) return null;

            if (credentialScope != ConnectorCredentialScope.PerUser)
            {
                return RuntimeConnectorCredentialStatus.Shared(connector);
            }

            RuntimeConnectorCredentialAvailability availability;
            switch (capsuleStatus)
            {
                case CapsuleStatus.Resolved:
                    availability = RuntimeConnectorCredentialAvailability.UserCredentialResolved;
                    break;
                case CapsuleStatus.Stale:
                    availability = RuntimeConnectorCredentialAvailability.Stale;
                    break;
                case CapsuleStatus.AuthorizationRequired:
                    availability = resolutionScope.Kind == CredentialResolutionScopeKind.SystemJob
                        ? RuntimeConnectorCredentialAvailability.NotAvailableForJobScope
                        : RuntimeConnectorCredentialAvailability.NotAuthorized;
                    break;
                case CapsuleStatus.NotApplicable:
                    availability = RuntimeConnectorCredentialAvailability.Unknown;
                    break;
                default:
                    availability = RuntimeConnectorCredentialAvailability.Unknown;
                    break;
            }

            return new RuntimeConnectorCredentialStatus
            {
                ConnectorId = connector.Id,
                ConnectorName = connector.Name,
                Availability = availability
            };
        }

        /// <summary>
        /// The root element name selects the connector type, and the instance is created with the
        /// shared connector's id. It then reads its own settings from that root. An unknown root
        /// name throws, and ProjectOne turns that into its read-only fallback.
        /// </summary>
        internal static DataConnectorBase DeserializeConnector(SharedConnector shared)
        {
            var doc = System.Xml.Linq.XDocument.Parse(shared.ConnectorData.XmlValue ?? string.Empty);
            var rootName = doc.Root.Name.ToString();
            DataConnectorBase instance = null;
            if (DataConnectorBase.CanCreate(rootName))
            {
                instance = DataConnectorBase.Create(rootName, shared.Id);
            }
            if (instance == null)
            {
                throw new InvalidOperationException(
                    $"Shared connector id={shared.Id} has unrecognized type {rootName}");
            }
            instance.Read(doc.Root);
            return instance;
        }

        internal static string SerializeConnector(DataConnectorBase connector)
        {
            // The root element is named after the connector's runtime class. DisableFormatting
            // makes the XML a single line with no indentation.
            var xml = connector.Save(connector.GetType().Name);
            return xml.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Base edit or per-space authorize rights outrank per-user rights. For example, (false,
        /// false, true) gives CapsuleOnly, (true, false, false) gives FullConnector, and all false
        /// gives ReadOnly.
        /// </summary>
        internal static ConnectorEditorMode ComputeEditorMode(
            bool canEditBase,
            bool canAuthorizePerSpace,
            bool canAuthorizePerUser)
        {
            if (canEditBase || canAuthorizePerSpace) return ConnectorEditorMode.FullConnector;
            if (canAuthorizePerUser) return ConnectorEditorMode.CapsuleOnly;
            return ConnectorEditorMode.ReadOnly;
        }

        /// <summary>
        /// Converts the F# result from the shared-connector service into the C# style of
        /// throw-or-return, throwing the stored error exception on failure.
        /// </summary>
        private static SharedConnectorsGetListResponse UnwrapOrThrow(Microsoft.FSharp.Core.FSharpResult<SharedConnectorsGetListResponse, Exception> result)
        {
            if (!result.IsOk)
            {
                throw result.ErrorValue;
            }
            return result.ResultValue;
        }
    }
}
