/*
 * Wraps a server credential vault stored at a configured file path, offering export, import and
 * thumbprint lookup of the active master key. UseServerVault must be called first to set the path.
 * Each public operation then calls InitializeOnce, which opens the vault lazily on first use and
 * caches it for later calls. A failure to open is logged and rethrown, and because the flag stays
 * unset, the next call tries again.
 */
using System;
using System.IO;
using Morph.CSContracts.Encryption;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Logging;

namespace Morph.Server.Monitor.Services;

public class VaultManipulationService
{
    private string _vaultFilePath;
    private readonly object _lock = new();
    private ServerCredentialVault _vault;
    private bool _isInitialized;

    public void UseServerVault(string vaultFilePath)
    {
        _vaultFilePath = vaultFilePath ?? throw new ArgumentNullException(nameof(vaultFilePath));
    }

    private void InitializeOnce()
    {
        // This check skips the lock once the vault is open. The second check inside the lock keeps
        // two racing threads from both creating the vault.
        if (_isInitialized)
            return;

        lock (_lock)
        {
            if (_isInitialized)
                return;

            try
            {
                if (string.IsNullOrEmpty(_vaultFilePath))
                    throw new InvalidOperationException("Vault file path is not set");
                _vault = new ServerCredentialVault(_vaultFilePath, "VAULT_ENCRYPTION_KEY_PLACEHOLDER")
                {
                    DisallowMigrations = true,
                    AllowNoMasterKeys = true
                };
                _vault.Touch();
                _isInitialized = true;
            }
            catch (Exception e)
            {
                Loggers.App.Error(e, $"Failed to initialize VaultManipulationService");
                throw new Exception($"Failed accessing server vault. {e.Message}");
            }
        }
    }

    /// <returns>Exported key thumbprint</returns>
    public string ExportActiveKey(string password, string filePath)
    {
        InitializeOnce();
        var exportedKey = _vault.ExportActiveMasterKey(password);
        File.WriteAllText(filePath, exportedKey.ToJson());
        return _vault.GetActiveMasterKeyThumbprint();
    }

    public string GetActiveKeyThumbprint()
    {
        if (string.IsNullOrEmpty(_vaultFilePath))
        {
            return null;
        }

        // A path that exists neither as a file nor as a directory yields null instead of
        // initializing. That way no key is reported, rather than throwing, when no vault exists
        // yet.
        bool shouldDisplayVaultError = File.Exists(_vaultFilePath) || Directory.Exists(_vaultFilePath);
        if (!shouldDisplayVaultError)
        {
            return null;
        }

        InitializeOnce();
        return _vault.GetActiveMasterKeyThumbprint();
    }

    public void ImportKey(string password, string fileName)
    {
        InitializeOnce();
        
        var importedKey = ExportedKeyEncryptionKey.FromJson(File.ReadAllText(fileName));
        // Rejects a file whose JSON parses but carries no key value, before anything reaches the
        // vault.
        if (string.IsNullOrEmpty(importedKey.Key))
            throw new InvalidOperationException("File is empty or corrupted");
        _vault.ImportMasterKey(importedKey, password);
    }
}
