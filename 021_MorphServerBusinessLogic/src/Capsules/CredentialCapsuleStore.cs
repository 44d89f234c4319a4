/*
 * Reads, writes and removes the encrypted per-user credential capsules kept in a repository for
 * each space. Get decodes a stored record into the capsule type of the connector's router. It
 * returns metadata without a typed capsule when the schema version differs or decryption fails.
 * Upsert encrypts the capsule and stamps it with the router's schema version and the connector's
 * auth-shape fingerprint. The projection service then compares these to decide whether the capsule
 * is stale. Delete also removes the mutable state tied to that connector and user.
 */
using System;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Capsules
{
    /// <summary>
    /// Production implementation of <see cref="ICredentialCapsuleStore"/>.
    /// </summary>
    public sealed class CredentialCapsuleStore : ICredentialCapsuleStore
    {
        private readonly ICapsuleRepositoryProvider repositoryProvider;
        private readonly ICapsulePayloadCodec codec;
        private readonly ICapsuleRouterRegistry routerRegistry;

        public CredentialCapsuleStore(
            ICapsuleRepositoryProvider repositoryProvider,
            ICapsulePayloadCodec codec,
            ICapsuleRouterRegistry registry)
        {
            this.repositoryProvider = repositoryProvider;
            this.codec = codec;
            this.routerRegistry = registry;
        }

        /// <summary>
        /// Possible results: null when no record exists or no router is registered; metadata with a
        /// null TypedCapsule on a schema mismatch or decrypt failure; otherwise the decrypted
        /// capsule. userAccountId is passed to the repository without a null check.
        /// </summary>
        public StoredCapsule Get(IServerSpace space, DataConnectorBase sharedConnector, string userAccountId)
        {
            if (space == null) throw new ArgumentNullException(nameof(space));
            if (sharedConnector == null) throw new ArgumentNullException(nameof(sharedConnector));

            var repository = repositoryProvider.GetRepository(space);
            var record = repository.Get(sharedConnector.Id, userAccountId);
            if (record == null) return null;

            // Here a missing router makes even an existing record look absent. The projection
            // service checks for a router before calling Get, so it does not reach this branch.
            if (!routerRegistry.TryGet(sharedConnector.GetType(), out var router) || router == null)
            {
                // No router yet -> nothing to deserialize into; surface as null (treated as AuthorizationRequired
                // by callers).
                return null;
            }

            // Schema-version gate: on mismatch return the record without a typed capsule.
            if (!string.Equals(record.CapsuleSchemaVersion, router.CapsuleSchemaVersion, StringComparison.Ordinal))
            {
                return new StoredCapsule
                {
                    TypedCapsule = null,
                    CapsuleSchemaVersion = record.CapsuleSchemaVersion,
                    AuthShapeFingerprint = record.AuthShapeFingerprint,
                    RowVersion = record.RowVersion,
                    CreatedUtc = record.CreatedUtc,
                    UpdatedUtc = record.UpdatedUtc
                };
            }

            // Decryption receives the space name and the router's capsule type as the target type.
            object typed;
            try
            {
                typed = codec.Decrypt(space.Name, record.EncryptedPayload, router.CapsuleType);
            }
            catch
            {
                // Decrypt failure; fail soft -> return the record without a typed capsule.
                typed = null;
            }

            return new StoredCapsule
            {
                TypedCapsule = typed,
                CapsuleSchemaVersion = record.CapsuleSchemaVersion,
                AuthShapeFingerprint = record.AuthShapeFingerprint,
                RowVersion = record.RowVersion,
                CreatedUtc = record.CreatedUtc,
                UpdatedUtc = record.UpdatedUtc
            };
        }

        /// <summary>
        /// The router is given by the caller rather than looked up, so the record is stamped with
        /// that router's schema version and fingerprint.
        /// </summary>
        public StoredCapsule Upsert(IServerSpace space, DataConnectorBase sharedConnector, string userAccountId, object typedCapsule, IDataConnectorCapsuleRouter router)
        {
            if (space == null) throw new ArgumentNullException(nameof(space));
            if (sharedConnector == null) throw new ArgumentNullException(nameof(sharedConnector));
            if (typedCapsule == null) throw new ArgumentNullException(nameof(typedCapsule));
            if (router == null) throw new ArgumentNullException(nameof(router));
            // The types must match exactly, so a subclass of the router's capsule type is rejected
            // as well.
            if (typedCapsule.GetType() != router.CapsuleType)
            {
                throw new InvalidOperationException(
                    $"Typed capsule {typedCapsule.GetType().FullName} does not match router capsule type {router.CapsuleType.FullName}");
            }

            var repository = repositoryProvider.GetRepository(space);
            var encrypted = codec.Encrypt(space.Name, typedCapsule, router.CapsuleType);
            var fingerprint = router.ComputeAuthShapeFingerprint(sharedConnector);

            // RowVersion and the timestamps are left unset here. The values returned below come
            // from the record the repository sends back.
            var record = new CredentialCapsuleRecord
            {
                ConnectorId = sharedConnector.Id,
                UserAccountId = userAccountId,
                CapsuleSchemaVersion = router.CapsuleSchemaVersion,
                AuthShapeFingerprint = fingerprint,
                EncryptedPayload = encrypted
            };

            var persisted = repository.Upsert(record);
            // The caller's own capsule object is returned as TypedCapsule, not a value decrypted
            // from what was stored.
            return new StoredCapsule
            {
                TypedCapsule = typedCapsule,
                CapsuleSchemaVersion = persisted.CapsuleSchemaVersion,
                AuthShapeFingerprint = persisted.AuthShapeFingerprint,
                RowVersion = persisted.RowVersion,
                CreatedUtc = persisted.CreatedUtc,
                UpdatedUtc = persisted.UpdatedUtc
            };
        }

        public void Delete(IServerSpace space, Guid connectorId, string userAccountId)
        {
            var repository = repositoryProvider.GetRepository(space);
            repository.Delete(connectorId, userAccountId);
            // Cascade: per-(connector,user) capsule deletion also drops any associated mutable state.
            repository.DeleteAllMutableStatesForConnectorUser(connectorId, userAccountId);
        }

        /// <summary>
        /// Only the repository's connector-wide delete is called; unlike Delete, no mutable-state
        /// delete is called here.
        /// </summary>
        public void DeleteAllForConnector(IServerSpace space, Guid connectorId)
        {
            repositoryProvider.GetRepository(space).DeleteAllForConnector(connectorId);
        }

        public void DeleteAllForUser(IServerSpace space, string userAccountId)
        {
            repositoryProvider.GetRepository(space).DeleteAllForUser(userAccountId);
        }
    }
}
