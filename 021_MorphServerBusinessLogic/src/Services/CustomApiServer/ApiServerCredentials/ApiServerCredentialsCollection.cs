/*
 * Holds API server credentials indexed by their Base64 hash and is never changed after
 * construction. Add and Remove build a fresh collection from GetAll plus or minus one item,
 * leaving the original untouched. A lookup finds a candidate by the Base64 string, then confirms
 * it by comparing the raw hash bytes with CryptoUtil.ConstantTimeArrayEquals.
 */
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiServerAuthentication;
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Util;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiServerCredentials
{
    public class ApiServerCredentialsCollection
    {
        private Dictionary<string, ApiServerCredential> _serverCredentials;

        public ApiServerCredentialsCollection(IEnumerable<ApiServerCredential> credentials)
        {
            if (credentials == null)
            {
                throw new ArgumentNullException(nameof(credentials));
            }
            // ToDictionary throws ArgumentException when two credentials share a hash, so
            // duplicates are rejected here, including those arriving through Add.
            _serverCredentials = credentials.ToDictionary(apiCredential =>
                apiCredential.CredentialData.HashedBase64);
        }

        public ApiServerCredentialsCollection Add(ApiServerCredential credential)
        {
            if (credential == null)
                throw new ArgumentNullException(nameof(credential));

            var newCollection = new List<ApiServerCredential>(GetAll());
            newCollection.Add(credential);

            return new ApiServerCredentialsCollection(newCollection);
        }

        public ApiServerCredentialsCollection Remove(ApiCredentialId apiCredentialId)
        {
            if (apiCredentialId == null)
                throw new ArgumentNullException(nameof(apiCredentialId));

            // Credentials whose Id does not equal the given id are kept; an unknown id yields an
            // equal copy.
            return new ApiServerCredentialsCollection(GetAll().Where(x => !x.Id.Equals(apiCredentialId)));
        }

        public bool TryGetByHash(ApiCredentialHash hash, out ApiServerCredential apiServerCredential)
        {
            if (hash == null)
                throw new ArgumentNullException(nameof(hash));

            apiServerCredential = null;
            if (_serverCredentials.TryGetValue(hash.Base64Hash, out var serverCredential))
            {
                if (CryptoUtil.ConstantTimeArrayEquals(serverCredential.CredentialData.HashedBytes, hash.ByteArrayHash))
                {
                    apiServerCredential = serverCredential;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The order follows dictionary enumeration; callers needing a stable order sort it, as the
        /// manager does by name.
        /// </summary>
        public ApiServerCredential[] GetAll() => _serverCredentials.Select(x => x.Value).ToArray();
    }
}
