/*
 * Keeps four random signing and hashing keys and the spaces configuration, all stored as
 * credential records in one IDbSignaturesVault. InitAsync loads each key by its record id, or
 * creates and saves a new one, and caches it in a field. The Get…Key methods only read those
 * fields, so they throw until InitAsync has run. The spaces configuration is not cached: each get
 * or set goes straight to the vault under the "spacesConfig" id, one call at a time through a
 * single-slot semaphore.
 */
using System.Security.Cryptography;
using System.Xml.Linq;
using Morph.CSContracts.Encryption;
using Morph.Server.FSLogic.Converters;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services;

public class DbSignatureKeyConfiguration : IDbSignatureKeyConfiguration
{
    private const string SpacesConfigKey = "spacesConfig";
    private byte[]? _internalIdPHashKey;
    private byte[]? _gatewayLocalEntitiesSignatureKey;
    private byte[]? _userIdentitiesSignatureKey;
    private byte[]? _spaceConfigSignatureKey;

    private readonly IDbSignaturesVault _serverCredentialVault;
    /// <summary>
    /// Only the spaces configuration methods take this semaphore; key creation in InitAsync runs
    /// without it.
    /// </summary>
    private SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

    public DbSignatureKeyConfiguration(IDbSignaturesVault serverCredentialVault)
    {
        _serverCredentialVault = serverCredentialVault;
    }

    public byte[] GetGatewayLocalEntitiesSignatureKey() => _gatewayLocalEntitiesSignatureKey ?? throw new Exception("Signature key was not properly initialized");

    public async Task SetSpacesConfiguration(SpacesConfiguration? spacesConfiguration)
    {
        // A null argument is rejected before the lock is taken, so no slot is left held.
        if (spacesConfiguration == null) throw new ArgumentNullException(nameof(spacesConfiguration));
        await _lock.WaitAsync().ConfigureAwait(false);
        try
        {
            _serverCredentialVault.SaveDbSignatureCredential(SpacesConfigKey, spacesConfiguration.ToContainer());
        }
        finally
        {
            _lock.Release();
        }
    }

    public async Task<SpacesConfiguration> GetSpacesConfiguration()
    {
        await _lock.WaitAsync().ConfigureAwait(false);
        try
        {
            var defaultCredentials = _serverCredentialVault.ReadAllDbSignatureCredentials().FirstOrDefault(x => x.Id == SpacesConfigKey);
            // A missing record yields a default configuration, which is not written back to the
            // vault.
            if (defaultCredentials == null) return SpacesConfiguration.Default(SpacesConfigKey);
            else
            {
                return SpacesConfiguration.FromContainer(defaultCredentials);
            }
        }
        finally
        {
            _lock.Release();
        }
    }

    public byte[] GetUserIdentitiesSignatureKey() => _userIdentitiesSignatureKey ?? throw new Exception("Signature key was not properly initialized");

    public byte[] GetInternalIdPHashCryptKey() => _internalIdPHashKey ?? throw new Exception("InternalIdPHashKey key was not properly initialized");

    /// <summary>
    /// Runs synchronously and must finish before any key getter is called. Each key is 256 bits, so
    /// 32 bytes.
    /// </summary>
    public Task InitAsync()
    {
        _userIdentitiesSignatureKey = GetOrCreateKey("identitiesKey", 256);
        _internalIdPHashKey = GetOrCreateKey("internalIdPhk", 256);
        _spaceConfigSignatureKey = GetOrCreateKey("spaceConfigKey", 256);
        _gatewayLocalEntitiesSignatureKey = GetOrCreateKey("gatewayLocalEntitiesKey", 256);
        
        return Task.CompletedTask;
    }

    public byte[] GetSpaceConfigSignatureKey() => _spaceConfigSignatureKey ?? throw new Exception("SpaceConfigSignature key was not properly initialized");

    /// <summary>
    /// A stored key is expected as base64 text in a "Key" element under the XML root, for example
    /// &lt;Credentials&gt;&lt;Key&gt;…&lt;/Key&gt;&lt;/Credentials&gt;.
    /// </summary>
    private byte[] GetOrCreateKey(string name, int bitsLen)
    {
        if (name == null) throw new ArgumentNullException("name");

        var found = _serverCredentialVault.ReadAllDbSignatureCredentials().FirstOrDefault(x => x.Id == name);
        if (found?.XDocument.Root is not null)
        {
            var el = found.XDocument.Root.Element("Key");
            if (el != null)
            {
                // Text that is not valid base64 makes FromBase64String throw a FormatException,
                // and no new key is made.
                return Convert.FromBase64String(el.Value);
            }
        }

        // This point is reached when there is no record, the record has no root, or the root has
        // no Key element; a new key is then saved under the same name.
        var bt = GenerateKey(bitsLen / 8);
        var xml = new XDocument(new XElement("Credentials", new XElement("Key", Convert.ToBase64String(bt))));
        _serverCredentialVault.SaveDbSignatureCredential(name, new DbSignatureCredentialContainer(name, xml));

        return bt;
    }
    
    private static byte[] GenerateKey(int bytes) => System.Security.Cryptography.RandomNumberGenerator.GetBytes(bytes);
}
