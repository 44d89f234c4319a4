using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;

using Morph.CSContracts.Logging;

namespace Morph.CSContracts.Encryption.Protectors
{
    /// <summary>
    /// Provides DPAPI (Data Protection API) access to all credentials...
    /// otherwise protected potentially with a master key of some sort (see KeyEncryptionKey).
    /// </summary>
    public partial class VaultProtector
    {
        readonly CredentialVault vault;
        readonly DpapiRecordProtector dpapiProvider;
        readonly MasterKeyRecordProtector masterKeyProvider;
        /// <summary>
        /// Stays null after UseMasterKeys when no key was usable and allowNoMasterKeys was true.
        /// Callers of GetActiveMasterKey must handle null.
        /// </summary>
        KeyEncryptionKey activeMasterKey;
        /// <summary>
        /// Set to true only as the last step of a successful UseMasterKeys. Any throw there leaves
        /// it false.
        /// </summary>
        bool masterKeysRead = false;

        /// <summary>
        /// ParseScopeId matches on these exact values and prefixes. Changing one makes previously
        /// issued ids fall back to LocalMachine.
        /// </summary>
        public const string Legacy_ScopeIdLocalMachine = "$LOCALMACHINE$";
        public const string ScopeIdUser = "$USER$:";
        public const string ScopeIdMasterKey = "$MASTERKEY$";


        public VaultProtector(CredentialVault vault,
                              string optionalInstanceCryptKeyBase64)
        {
            this.vault = vault;

            dpapiProvider = new DpapiRecordProtector(optionalInstanceCryptKeyBase64);
            masterKeyProvider = new MasterKeyRecordProtector(this);
        }


        #region Public properties and methods

        /// <summary>
        /// Returns the ScopeId for the provided VaultProtectionScope.
        /// For the LocalMachine scope this is <see cref="Legacy_ScopeIdLocalMachine"/>.
        /// For the CurrentUser scope it is <see cref="ScopeIdUser"/> followed by the current user's domain and name.
        /// For the MasterKey scope it is <see cref="ScopeIdMasterKey"/>.
        /// </summary>
        /// <param name="dataProtectionScope"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public string GetScopeId(VaultProtectionScope dataProtectionScope)
        {
            switch (dataProtectionScope)
            {
                case VaultProtectionScope.CurrentUser:
                    // Produces e.g. "$USER$:DOMAIN\name". ParseScopeId checks only the prefix, so
                    // an id issued for another user still parses as CurrentUser.
                    return ScopeIdUser + Environment.UserDomainName + "\\" + Environment.UserName;
                case VaultProtectionScope.LocalMachine:
                    return Legacy_ScopeIdLocalMachine;
                case VaultProtectionScope.MasterKey:
                    return ScopeIdMasterKey;
                default:
                    throw new ArgumentOutOfRangeException("dataProtectionScope", dataProtectionScope, null);
            }
        }

        /// <summary>
        /// Emits a <seealso cref="VaultProtectionScope"/> enum value for the specified scopeId (LocalMachine when unknown).
        /// An empty string input is taken to be the LocalMachine scope.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public VaultProtectionScope ParseScopeId(string input)
        {
            // Null, empty and unrecognised ids all map to LocalMachine, so parsing never throws.
            if (string.IsNullOrEmpty(input))
            {
                return VaultProtectionScope.LocalMachine;
            }
            if (input == Legacy_ScopeIdLocalMachine)
            {
                return VaultProtectionScope.LocalMachine;
            }
            if (input.StartsWith(ScopeIdMasterKey))
            {
                return VaultProtectionScope.MasterKey;
            }
            if (input.StartsWith(ScopeIdUser))
            {
                return VaultProtectionScope.CurrentUser;
            }
            return VaultProtectionScope.LocalMachine;
        }


        /// <summary>
        /// Only MasterKey uses the master-key protector. LocalMachine, CurrentUser and any other
        /// enum value go to DPAPI.
        /// </summary>
        IVaultRecordProtector SelectProtector(VaultProtectionScope dataProtectionScope)
        {
            switch (dataProtectionScope)
            {
                case VaultProtectionScope.MasterKey:
                    return masterKeyProvider;
                default:
                    return dpapiProvider;
            }
        }


        /// <summary>
        /// Protects the secret using the protector selected for the given scope.
        /// </summary>
        /// <param name="recordSecret"></param>
        /// <param name="dataProtectionScope"></param>
        /// <returns></returns>
        public ProtectedDataRecord Protect(string recordSecret, VaultProtectionScope dataProtectionScope)
        {
            var vaultDpapiProvider = SelectProtector(dataProtectionScope);

            return vaultDpapiProvider.Protect(recordSecret, dataProtectionScope);
        }


        /// <summary>
        /// Symmetric unprotection of data, see <see cref="Protect"/>.
        /// </summary>
        /// <param name="cyphertext"></param>
        /// <param name="dekBase64"></param>
        /// <param name="encryptedEntropy"></param>
        /// <param name="kekThumbprint"></param>
        /// <param name="scope"></param>
        /// <returns></returns>
        public string Unprotect(
            string cyphertext,
            string dekBase64,
            string encryptedEntropy,
            string kekThumbprint,
            VaultProtectionScope scope
        )
        {
            // Returns before a protector is chosen, so an empty value never triggers master key
            // loading through the protectors.
            if (string.IsNullOrEmpty(cyphertext))
            {
                return string.Empty;
            }

            // The record does not carry its scope. The caller must pass the same scope used at
            // Protect time, or the wrong protector is selected.
            var record = new ProtectedDataRecord()
            {
                Cyphertext = cyphertext, 
                EncryptedEntropyContainerSerialized = encryptedEntropy,
                EncryptedDekBase64 = dekBase64,
                KekThumbprint = kekThumbprint
            };

            var vaultDpapiProvider = SelectProtector(scope);

            var decrypted = vaultDpapiProvider.Unprotect(record, scope);

            return decrypted;
        }


        /// <summary>
        /// Returns the active master key
        /// </summary>
        /// <returns></returns>
        public KeyEncryptionKey GetActiveMasterKey()
        {
            // The first call may trigger vault.Touch. The result can still be null when master
            // keys were read but none became active.
            TryAssumeMasterKeysRead();
            return activeMasterKey;
        }


        /// <summary>
        /// Ensures that (full) read has occurred at least once - this may have happened earlier in the session (cached in RAM) or 
        /// a fresh read from disk may occur (due to <see cref="CredentialVault.Touch"/> call)
        /// </summary>
        void TryAssumeMasterKeysRead()
        {
            if (masterKeysRead)
            {
                return;
            }

            // Only UseMasterKeys sets the flag, so it is re-checked after Touch. If Touch returns
            // without UseMasterKeys having completed, this throws instead of handing out an unread
            // key.
            vault.Touch();

            if (!masterKeysRead)
            {
                throw new InvalidOperationException("Unexpected failed to start master key processing.");
            }
        }


        /// <summary>
        /// Gets the active master key if its thumbprint matches, otherwise null.
        /// </summary>
        /// <param name="kekThumbprint"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public KeyEncryptionKey GetMasterKey(string kekThumbprint)
        {
            TryAssumeMasterKeysRead();

            // Ordinal comparison. When both the requested thumbprint and the active key are null,
            // this counts as a match: null is returned and no warning is logged.
            var isMatch = string.Equals(kekThumbprint, activeMasterKey?.Thumbprint);
            if (!isMatch)
            {
                Loggers.Persistence.Warning("No matching master key for thumbprint '{kekThumbprint}' (null is expected if no master key is used).", kekThumbprint);
                return null;
            }


            return activeMasterKey;
        }



        /// <summary>
        /// Sets the collection of master keys that are possibly available for credentials decoding in this DPAPI Vault
        /// instance. Keys whose computed thumbprint does not match the declared one are skipped. Once one of the values of the provided
        /// collection is employed successfully, it is stored for the lifetime of the Vault instance (this assignment occurs exactly once),
        /// and subsequent credentials are protected wrt. to this master key, generating new thumbprints in the process.
        /// Finally, if the objects provided here are unprotectable by the current user (assuming a User scope), an assertion (exception) will be raised.
        /// 
        /// Note: the master keys are dependent on the user scope, and are thus only applicable for calls that use a User scope. When MachineScope are used,
        /// the master key cannot be applied and is efectively ignored as a result.
        /// </summary>
        /// <param name="masterKeys"></param>
        /// <param name="allowNoMasterKeys"></param>
        /// <exception cref="InvalidOperationException"></exception>
        public void UseMasterKeys(List<DpapiProtectedKek> masterKeys, bool allowNoMasterKeys)
        {
            // An empty list throws even when allowNoMasterKeys is true. That flag covers only
            // lists where no key could be unprotected.
            if (masterKeys.Count == 0)
            {
                Loggers.Persistence.Error("Zero non-null master keys in use by Vault - exception will be thrown.");
                throw new InvalidOperationException("The collection of possible master keys is empty. Either provide masters-keys or use entirely non-master key" + 
                                                    " dependent scopes such as LocalMachine/CurrentUser.");
            }


            var protectedMasterKeys = new List<KeyEncryptionKey>();
            foreach (var protector in masterKeys)
            {
                try
                {
                    var unprotected = protector.Unprotect();
                    // A key whose computed thumbprint differs from its declared one is skipped,
                    // not fatal. Records protected under the declared thumbprint would not find it
                    // anyway.
                    if (!string.Equals(unprotected.Thumbprint, protector.Thumbprint, StringComparison.Ordinal))
                    {
                        Loggers.Persistence.Warning("Master key '{expected}' mismatched computed/declared thumb '{reveral}'.", protector.Thumbprint, unprotected.Thumbprint);
                        continue;
                    }
                    
                    protectedMasterKeys.Add(unprotected); 
                }
                catch (Exception)
                {
                    // Any unprotect failure is swallowed here; only the count of usable keys
                    // afterwards decides success.
                    Loggers.Persistence.Debug("Master key '{thumb}' unavailable (however many multiple master keys in use are okay).", protector.Thumbprint);
                }
            }

            // Example: three keys configured, one readable → that one becomes active. Zero
            // readable without allowNoMasterKeys → throws. Two readable → throws below.
            if (protectedMasterKeys.Count == 0 && !allowNoMasterKeys)
            {
                Loggers.Persistence.Error("Master keys configured, however none are available to read by this user profile, exception will be thrown.");
                throw new InvalidOperationException("Master keys were configured, however none exist that are readable by this user profile. Master " +
                                                    "keys are wholly bound to one or more Windows' users.");
            }

            if (protectedMasterKeys.Count > 1)
            {
                Loggers.Persistence.Error("Multiple master keys configured, however that is not supported.");
                throw new InvalidOperationException("Master keys were configured, however multiple master keys were available. Multiple master " +
                                                    "keys are unsupported.");
            }

            activeMasterKey = protectedMasterKeys.Count > 0 ? protectedMasterKeys[0] : null;

            if (activeMasterKey != null)
            {
                Loggers.Persistence.Debug("Master key with thumbprint '{Thumbprint}' is now in use.", activeMasterKey.Thumbprint);
            }
            else
            {
                Loggers.Persistence.Information("All master keys are null. This is acceptable since additional scopes may be used.");
            }

            // Set last so that a throw above leaves masterKeysRead false, and the next
            // TryAssumeMasterKeysRead calls Touch again.
            masterKeysRead = true;
        }

        #endregion Public properties and methods
    }

}
