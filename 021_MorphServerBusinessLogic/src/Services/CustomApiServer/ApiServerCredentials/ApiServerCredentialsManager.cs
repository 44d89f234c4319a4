/*
 * Manages one space's API credentials, keeping an in-memory ApiServerCredentialsCollection that
 * mirrors what the vault stores under the space name. Reload replaces the collection from the
 * vault. Creation and removal write to the vault first and then swap in a new collection, and both
 * are serialized by a single-slot semaphore. Reads and key verification use whichever collection
 * reference is current without locking, which works because collections are not modified in place.
 * Successful verifications stamp a last-used time in memory, and SaveUsageStatsAsync later writes
 * those times to the vault.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts.Encryption;
using Morph.FSContracts;
using Morph.Server.FSLogic.ActionsJournal;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiServerAuthentication;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiServerCredentials
{
    public class ApiServerCredentialsManager : IApiServerCredentialsManager
    {
        private readonly string _spaceName;
        private readonly IApiServerCredentialsVault _apiServerCredentialsVault;
        private readonly IApiServerCredentialDataGenerator _apiServerCredentialDataGenerator;
        private readonly IApiServerCredentialVerifier _apiServerCredentialVerifier;
        /// <summary>
        /// Replaced wholesale rather than mutated, so lock-free readers see either the old or the
        /// new complete collection.
        /// </summary>
        private ApiServerCredentialsCollection _credentialsCollection;
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        public ApiServerCredentialsManager(
            string spaceName,
            IApiServerCredentialsVault apiServerCredentialsVault,
            IApiServerCredentialDataGenerator apiServerCredentialDataGenerator,
            IApiServerCredentialVerifier apiServerCredentialVerifier)
        {
            _spaceName = spaceName ?? throw new ArgumentNullException(nameof(spaceName));
            _apiServerCredentialsVault = apiServerCredentialsVault;
            _apiServerCredentialDataGenerator = apiServerCredentialDataGenerator;
            _apiServerCredentialVerifier = apiServerCredentialVerifier;
            _credentialsCollection = new ApiServerCredentialsCollection(new ApiServerCredential[0]);
        }

        /// <summary>
        /// Sorted by Name with the default comparer, since the collection's own order is not
        /// meaningful.
        /// </summary>
        public ApiServerCredential[] GetAll() =>
            _credentialsCollection.GetAll().OrderBy(x => x.Name).ToArray();

        public void Reload()
        {
            // Does not take _lock; the service calls it on a freshly built manager.
            var apiServerCredentialsCollection = new ApiServerCredentialsCollection(
                this._apiServerCredentialsVault.ReadAllApiServerCredentials(this._spaceName)
                .Select(ApiServerCredential.FromContainer)
            );

            this._credentialsCollection = apiServerCredentialsCollection;
        }

        public async Task<(ApiServerCredential, ApiServerCredentialRawData)> CreateNewAsync(
            InitiatorContext initiatorContext, string keyName, string keyNotes, CancellationToken cancellationToken)
        {
            if (keyName == null)
            {
                throw new ArgumentNullException(nameof(keyName));
            }

            // Trimming happens before the empty check and the duplicate check, so "  api " is
            // stored as "api".
            keyName = keyName.Trim();
            if (string.IsNullOrEmpty(keyName))
            {
                throw new Exception("Key name is empty");
            }

            keyNotes = keyNotes?.Trim();

            await _lock.WaitAsync(cancellationToken);
            try
            {
                // Checked inside the lock so two concurrent creations with the same name cannot
                // both pass; case is ignored, so "Api" blocks "api".
                if (_credentialsCollection.GetAll().Any(x =>
                        string.Equals(x.Name, keyName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    throw new Exception("Credential \"" + keyName + "\" already exists");
                }

                string initiatorDetail = InitiatorSectionSerializer.Serialize(initiatorContext).InitiatorDetail;

                var rawCredential = this._apiServerCredentialDataGenerator.GenerateNew();

                var cr = new ApiServerCredential(
                    ApiCredentialId.GenerateNew(),
                    keyName,
                    keyNotes.SomeIfNotNullOrEmptyString(),
                    rawCredential.CredentialData,
                    new ApiServerCredentialDocumentInfoEditor(initiatorDetail.SomeIfNotNullOrEmptyString(), DateTime.UtcNow),
                    FSharpOption<ApiServerCredentialDocumentInfoEditor>.None,
                    new ApiServerCredentialMutableData(FSharpOption<DateTime>.None));

                var container = cr.ToContainer();

                // Saved to the vault before memory is updated: if saving throws, the in-memory
                // collection stays unchanged.
                this._apiServerCredentialsVault.SaveApiServerCredential(_spaceName, cr.Id.AsString(), container);

                this._credentialsCollection = this._credentialsCollection.Add(cr);

                // rawCredential carries the plaintext secret; the stored credential holds only the
                // hint and the hash.
                return (cr, rawCredential);
            }
            finally
            {
                _lock.Release();
            }
        }

        public async Task RemoveAsync(ApiCredentialId credentialId, CancellationToken cancellationToken)
        {
            if (credentialId == null)
                throw new ArgumentNullException(nameof(credentialId));


            await _lock.WaitAsync(cancellationToken);
            try
            {
                // The vault deletion comes first, so if it fails the credential stays in memory;
                // removing an unknown id from the collection changes nothing.
                this._apiServerCredentialsVault.DeleteApiServerCredential(_spaceName, credentialId.AsString());
                this._credentialsCollection = this._credentialsCollection.Remove(credentialId);
            }
            finally
            {
                _lock.Release();
            }
        }

        public bool TryApplyCredentialKey(
            string rawValue,
            FSharpOption<string> keyName,
            out ApiServerCredential serverCredential)
        {
            // Verification is delegated to the verifier against the current collection, and the
            // key name option is passed through unchanged.
            if (this._apiServerCredentialVerifier.TryVerifyRawValue(this._credentialsCollection, rawValue, keyName,
                    out serverCredential))
            {
                // Only the in-memory last-used time changes here; it reaches the vault on the next
                // SaveUsageStatsAsync.
                serverCredential.MutableData.SetLastUsed(DateTime.UtcNow);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs synchronously despite the Task signature; credentials with no LastUsed are skipped,
        /// while used ones are rewritten on every call.
        /// </summary>
        public Task SaveUsageStatsAsync(CancellationToken cancellationToken)
        {
            var creds = _credentialsCollection.GetAll();
            foreach (var credential in creds)
            {
                credential.MutableData.LastUsed.MatchSome(lastUsed =>
                {
                    _apiServerCredentialsVault.UpdateLastUsed(_spaceName, credential.Id.AsString(), lastUsed);
                });
            }

            return Task.CompletedTask;
        }
    }
}
