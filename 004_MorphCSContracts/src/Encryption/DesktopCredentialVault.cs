using Morph.CSContracts.Encryption.Protectors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.ServerLink;
using Newtonsoft.Json;

namespace Morph.CSContracts.Encryption;

/// <summary>
/// The desktop's credential vault (the Desktop, the Launcher and morph-cmd on one machine): server sessions per
/// server and consumer, server sign-in credentials, repository and space passwords, and custom records. Records of
/// the current user are protected in the CurrentUser scope; space passwords and global records in the LocalMachine
/// scope, so that every user of the machine reads them. Records are kept as JSON where they are objects.
/// </summary>
public class DesktopCredentialVault : CredentialVault, IDesktopCredentialVault
{
    private readonly object mutex = new();

    public DesktopCredentialVault(string directoryOrRepoPath, string instanceCryptKeyBase64)
        : base(directoryOrRepoPath, instanceCryptKeyBase64)
    {
        // The desktop protects its records with DPAPI; the vault works without a readable master key.
        AllowNoMasterKeys = true;
    }

    public string LoadServerSession(ServerIdentifier serverIdentity, SessionConsumer consumer)
    {
        var secret = Load(SessionId(serverIdentity, consumer), Usage.ServerSession, VaultProtectionScope.CurrentUser);
        return string.IsNullOrEmpty(secret) ? null : secret;
    }

    public void SaveServerSession(ServerIdentifier serverIdentity, string session, SessionConsumer consumer)
    {
        Save(SessionId(serverIdentity, consumer), session, Usage.ServerSession, VaultProtectionScope.CurrentUser);
    }

    public void DeleteServerSession(ServerIdentifier serverIdentifier, SessionConsumer consumer)
    {
        lock (mutex)
        {
            DeleteRecord(SessionId(serverIdentifier, consumer), Usage.ServerSession, VaultProtectionScope.CurrentUser);
        }
    }

    public void SaveServerCredentials<TServerCredentialsContainer>(ServerIdentifier serverIdentity, TServerCredentialsContainer credentials)
    {
        Save(ServerId(serverIdentity), credentials == null ? null : JsonConvert.SerializeObject(credentials, CredentialSerializerSettings),
            Usage.ServerCredentials, VaultProtectionScope.CurrentUser);
    }

    public TServerCredentialsContainer LoadServerCredentials<TServerCredentialsContainer>(ServerIdentifier serverIdentity)
        where TServerCredentialsContainer : class
    {
        return Deserialize<TServerCredentialsContainer>(Load(ServerId(serverIdentity), Usage.ServerCredentials, VaultProtectionScope.CurrentUser));
    }

    public string LoadUserPassword(string repositoryId)
    {
        return Load(repositoryId, Usage.ReadPassword, VaultProtectionScope.CurrentUser);
    }

    public void SaveUserPassword(string repositoryId, string password)
    {
        Save(repositoryId, password, Usage.ReadPassword, VaultProtectionScope.CurrentUser);
    }

    public string LoadSpacePassword(string serverUrl, string spaceName)
    {
        return Load(SpaceId(serverUrl, spaceName), Usage.SpacePassword, VaultProtectionScope.LocalMachine);
    }

    public void SaveSpacePassword(string serverUrl, string spaceName, string password)
    {
        Save(SpaceId(serverUrl, spaceName), password, Usage.SpacePassword, VaultProtectionScope.LocalMachine);
    }

    public bool SaveCredentialRecord<TRecord>(string key, TRecord value, string usage)
    {
        return TrySave(key, value, usage, VaultProtectionScope.CurrentUser);
    }

    public TRecord LoadCredentialRecord<TRecord>(string key, string usage)
    {
        return Deserialize<TRecord>(Load(key, usage, VaultProtectionScope.CurrentUser));
    }

    public TRecord LoadGlobalCredentialRecord<TRecord>(string key, string usage)
    {
        return Deserialize<TRecord>(Load(key, usage, VaultProtectionScope.LocalMachine));
    }

    public bool SaveGlobalCredentialRecord<TRecord>(string key, TRecord value, string usage)
    {
        return TrySave(key, value, usage, VaultProtectionScope.LocalMachine);
    }

    public void DeleteServerCredentials(ServerIdentifier serverIdentifier)
    {
        lock (mutex)
        {
            DeleteRecord(ServerId(serverIdentifier), Usage.ServerCredentials, VaultProtectionScope.CurrentUser);
        }
    }

    private static string ServerId(ServerIdentifier serverIdentity)
    {
        ArgumentNullException.ThrowIfNull(serverIdentity);
        return serverIdentity.ToCanonicalString();
    }

    private static string SessionId(ServerIdentifier serverIdentity, SessionConsumer consumer)
    {
        return ServerId(serverIdentity) + "\\" + consumer;
    }

    private static string SpaceId(string serverUrl, string spaceName)
    {
        return serverUrl + "\\" + spaceName;
    }

    private string Load(string id, string usage, VaultProtectionScope scope)
    {
        lock (mutex)
        {
            return LoadRecord(id, usage, scope)?.Secret;
        }
    }

    /// <summary>
    /// A null or empty secret deletes the record.
    /// </summary>
    private void Save(string id, string secret, string usage, VaultProtectionScope scope)
    {
        lock (mutex)
        {
            SaveRecord(CredentialRecord.FromPlaintext(id, secret), usage, scope);
        }
    }

    private bool TrySave<TRecord>(string key, TRecord value, string usage, VaultProtectionScope scope)
    {
        try
        {
            Save(key, value == null ? null : JsonConvert.SerializeObject(value, CredentialSerializerSettings), usage, scope);
            return true;
        }
        catch (Exception e)
        {
            Loggers.Persistence.Error(e, "Credential Vault: could not save record {Key} of usage {Usage}", key, usage);
            return false;
        }
    }

    private TRecord Deserialize<TRecord>(string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            return default;
        }

        try
        {
            return JsonConvert.DeserializeObject<TRecord>(json, CredentialSerializerSettings);
        }
        catch (JsonException e)
        {
            Loggers.Persistence.Warning(e, "Credential Vault: a stored record does not read as {Type}", typeof(TRecord).Name);
            return default;
        }
    }
}
