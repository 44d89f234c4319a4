/*
 * Stores six kinds of secrets (gateway keys, SFTP server host keys, space read passwords, API
 * server credentials, database signatures and built-in provider credentials) on top of the
 * CredentialVault base class. Every call passes a CredentialType to keep the kinds apart, and all
 * but the prefix delete also pass the MasterKey scope. Each call into the base storage runs inside
 * a lock on one shared mutex. The read-all methods take a snapshot under the lock and then parse
 * each secret as XML outside it, silently dropping rows that fail to parse. Composite ids are
 * built with escaped joins (backslash for space passwords, colon for API server credentials), so
 * all entries of one space can be listed or deleted by prefix.
 */
using Morph.CSContracts.Encryption.Protectors;
using System.Xml.Linq;

namespace Morph.CSContracts.Encryption;

public class ServerCredentialVault
    : CredentialVault,
      IServerCredentialVault,
      IApiServerCredentialsVault,
      IDbSignaturesVault,
      IProviderCredentialsVault
{
    /// <summary>
    /// One lock object guards every base-class call made by this instance, whichever credential
    /// kind the call is for.
    /// </summary>
    private readonly object mutex = new();

    #region Constructor

    /// <summary>
    /// Passes the repository file name and the base64 instance key straight to the base class and
    /// does no work of its own.
    /// </summary>
    public ServerCredentialVault(
        string repositoryFilename,
        string instanceCryptKeyBase64)
        : base(repositoryFilename, instanceCryptKeyBase64)
    {
    }

    #endregion Constructor

    #region IGatewayKeysVault

    /// <inheritdoc />
    public KeyValuePair<string, XDocument>[] ReadAllGatewayKeys()
    {
        List<KeyValuePair<string, XDocument>> results = new();

        CredentialRecord[] all;

        lock (mutex)
        {
            // Only the snapshot is taken under the lock, so the XML parsing below does not hold
            // it.
            all = ListRecords(
                CredentialType.GatewayKey,
                VaultProtectionScope.MasterKey);
        }

        foreach (CredentialRecord record in all)
        {
            // XDocument.Parse throws on malformed XML or a null secret, and the catch then skips
            // only that row, so the result can be shorter than the stored list.
            try
            {
                results.Add(
                    new KeyValuePair<string, XDocument>(
                        record.Id,
                        XDocument.Parse(record.Secret)));
            }
            catch (Exception)
            {
                // skip malformed rows
            }
        }

        return results.ToArray();
    }

    /// <inheritdoc />
    public void DeleteGatewayKey(string publicKeyHash)
    {
        // A null, empty or whitespace hash is ignored instead of raising an error.
        if (string.IsNullOrWhiteSpace(publicKeyHash))
        {
            return;
        }

        lock (mutex)
        {
            DeleteRecord(
                publicKeyHash,
                CredentialType.GatewayKey,
                VaultProtectionScope.MasterKey);
        }
    }

    /// <inheritdoc />
    public void SaveGatewayKey(string publicKeyHash, XDocument body)
    {
        if (body == null)
        {
            throw new ArgumentNullException(nameof(body));
        }

        // Only null or empty is rejected here, so a whitespace-only hash is saved, although the
        // matching delete ignores it.
        if (string.IsNullOrEmpty(publicKeyHash))
        {
            throw new ArgumentException(
                Properties.Resources.EnterId, nameof(publicKeyHash));
        }

        lock (mutex)
        {
            // The XML is serialized to text and stored as the record's secret under the
            // gateway-key type.
            SaveRecord(
                CredentialRecord.FromPlaintext(publicKeyHash, body.ToString()),
                CredentialType.GatewayKey,
                VaultProtectionScope.MasterKey);
        }
    }

    #endregion IGatewayKeysVault

    #region ISftpServerKeysVault

    /// <inheritdoc />
    public KeyValuePair<string, XDocument>[] ReadAllSftpServerHostKeys()
    {
        List<KeyValuePair<string, XDocument>> results = new();

        CredentialRecord[] all;

        lock (mutex)
        {
            all = ListRecords(
                CredentialType.SftpServerHostKey,
                VaultProtectionScope.MasterKey);
        }

        foreach (CredentialRecord record in all)
        {
            try
            {
                results.Add(
                    new KeyValuePair<string, XDocument>(
                        record.Id,
                        XDocument.Parse(record.Secret)));
            }
            catch (Exception)
            {
                // skip malformed rows
            }
        }

        return results.ToArray();
    }

    /// <inheritdoc />
    public void DeleteSftpServerHostKey(string publicKeyHash)
    {
        // A null, empty or whitespace hash is ignored without an error.
        if (string.IsNullOrWhiteSpace(publicKeyHash))
        {
            return;
        }

        lock (mutex)
        {
            DeleteRecord(
                publicKeyHash,
                CredentialType.SftpServerHostKey,
                VaultProtectionScope.MasterKey);
        }
    }

    /// <inheritdoc />
    public void SaveSftpServerHostKey(string publicKeyHash, XDocument body)
    {
        if (body == null)
        {
            throw new ArgumentNullException(nameof(body));
        }

        // As with gateway keys, only null or empty is rejected, so a whitespace-only hash is
        // accepted.
        if (string.IsNullOrEmpty(publicKeyHash))
        {
            throw new ArgumentException(
                Properties.Resources.EnterId, nameof(publicKeyHash));
        }

        lock (mutex)
        {
            SaveRecord(
                CredentialRecord.FromPlaintext(publicKeyHash, body.ToString()),
                CredentialType.SftpServerHostKey,
                VaultProtectionScope.MasterKey);
        }
    }

    #endregion ISftpServerKeysVault

    #region ISpacesPasswordsVault

    /// <inheritdoc />
    public string? LoadSpaceReadPassword(string spaceName, string repositoryThumbprint)
    {
        // The record id is the space name and the repository thumbprint, escaped and joined with a
        // backslash, so one space can hold one password per thumbprint.
        string id = JoinTwo(spaceName, repositoryThumbprint);

        lock (mutex)
        {
            CredentialRecord? record = LoadRecord(
                id,
                CredentialType.SpacePassword,
                VaultProtectionScope.MasterKey);

            // Returns null when no record exists for that space and thumbprint pair.
            return record?.Secret;
        }
    }

    /// <inheritdoc />
    public void SaveSpaceReadPassword(
        string spaceName,
        string repositoryThumbprint,
        string password)
    {
        string id = JoinTwo(spaceName, repositoryThumbprint);

        lock (mutex)
        {
            // A null or empty password removes the stored entry instead of saving an empty secret;
            // both paths run under the same lock.
            if (string.IsNullOrEmpty(password))
            {
                DeleteRecord(
                    id,
                    CredentialType.SpacePassword,
                    VaultProtectionScope.MasterKey);
                return;
            }

            SaveRecord(
                CredentialRecord.FromPlaintext(id, password),
                CredentialType.SpacePassword,
                VaultProtectionScope.MasterKey);
        }
    }

    /// <inheritdoc />
    public int DeleteSpacePasswords(string spaceName)
    {
        // Joining with an empty second part gives the space name plus its separator, so the prefix
        // matches every thumbprint stored under that space. The method returns the count reported
        // by DeleteRecordsStartingWith, and no protection scope is passed.
        string prefix = JoinTwo(spaceName, string.Empty);

        lock (mutex)
        {
            return DeleteRecordsStartingWith(
                prefix,
                CredentialType.SpacePassword);
        }
    }

    #endregion ISpacesPasswordsVault

    #region IApiServerCredentialsVault

    /// <summary>
    /// Builds the id for space passwords, with a backslash as the separator.
    /// </summary>
    private static string JoinTwo(string a, string b) =>
        Util.StringUtil.JoinAndEscape('\\', a, b);

    /// <summary>
    /// Builds the id for API server credentials, with a colon as the separator;
    /// ReadAllApiServerCredentials and SplitIdAndKey depend on this format.
    /// </summary>
    private static string JoinCredentialId(string a, string b) =>
        Util.StringUtil.JoinAndEscape(':', a, b);

    /// <summary>
    /// Splits a stored id on the colon and unescapes the parts. Exactly two parts give (space part,
    /// credential part) as (key, id); any other count, and a null record, give (null, null).
    /// </summary>
    private static (string? key, string? id) SplitIdAndKey(
        CredentialRecord? record)
    {
        string[] parts = Util.StringUtil.SplitAndUnescape(
                record?.Id, ':')
            .ToArray();

        if (parts.Length == 2)
        {
            return (parts[0], parts[1]);
        }

        return (null, null);
    }

    /// <inheritdoc />
    public ApiServerCredentialContainer[] ReadAllApiServerCredentials(
        string spaceName)
    {
        List<ApiServerCredentialContainer> results = new();

        CredentialRecord[] all;

        lock (mutex)
        {
            // Rows are matched by the space name and its separator as the prefix of the stored id, as
            // JoinCredentialId writes it.
            all = ListRecordsStartingWith(
                JoinCredentialId(spaceName, string.Empty),
                CredentialType.ApiServerCredential,
                VaultProtectionScope.MasterKey);
        }

        foreach (CredentialRecord record in all)
        {
            try
            {
                (var _, var credentialId) = SplitIdAndKey(record);
                // The space part is dropped, and the container gets only the credential part, the
                // parsed XML and the stored LastUsed.
                results.Add(
                    new ApiServerCredentialContainer(
                        credentialId!,
                        XDocument.Parse(record.Secret),
                        record.LastUsed));
            }
            catch (Exception)
            {
                // skip malformed rows
            }
        }

        return results.ToArray();
    }

    /// <inheritdoc />
    public void DeleteApiServerCredential(
        string spaceName,
        string credentialId)
    {
        // A null, empty or whitespace credential id is ignored without an error.
        if (string.IsNullOrWhiteSpace(credentialId))
        {
            return;
        }

        lock (mutex)
        {
            DeleteRecord(
                JoinCredentialId(spaceName, credentialId),
                CredentialType.ApiServerCredential,
                VaultProtectionScope.MasterKey);
        }
    }

    /// <inheritdoc />
    public void SaveApiServerCredential(
        string spaceName,
        string credentialId,
        ApiServerCredentialContainer container)
    {
        if (container == null)
        {
            throw new ArgumentNullException(nameof(container));
        }

        // The record is built before the lock is taken. Secret is null when the container has no
        // XDocument, and LastUsed is stored with the record.
        var record = new CredentialRecord
                     {
                         Id = JoinCredentialId(spaceName, credentialId),
                         Secret = container.XDocument?.ToString(),
                         LastUsed = container.LastUsed,
                     };

        lock (mutex)
        {
            SaveRecord(
                record,
                CredentialType.ApiServerCredential,
                VaultProtectionScope.MasterKey);
        }
    }

    /// <inheritdoc />
    public void UpdateLastUsed(string spaceName, string credentialId, DateTime lastUsed)
    {
        lock (mutex)
        {
            // Changes only the stored timestamp of the record whose id is formed by the space name
            // and the credential id.
            UpdateRecordLastUsed(
                JoinCredentialId(spaceName, credentialId),
                CredentialType.ApiServerCredential,
                lastUsed,
                VaultProtectionScope.MasterKey);
        }
    }

    #endregion IApiServerCredentialsVault

    #region IDbSignaturesVault

    /// <inheritdoc />
    public void CopyDatabaseTo(string backupFilename)
    {
        // Null or empty names are rejected before any file work starts.
        if (string.IsNullOrEmpty(backupFilename))
        {
            throw new ArgumentException(
                "Backup filename cannot be empty.",
                nameof(backupFilename));
        }

        lock (mutex)
        {
            // The database is created first so that a file exists to copy. Holding the lock keeps
            // this instance from writing while the copy runs.
            EnsureDatabaseCreated();
            // With overwrite set to false, File.Copy throws if the backup file already exists.
            File.Copy(DatabasePath, backupFilename, overwrite: false);
        }
    }

    /// <inheritdoc />
    public DbSignatureCredentialContainer[] ReadAllDbSignatureCredentials()
    {
        List<DbSignatureCredentialContainer> results = new();

        CredentialRecord[] all;

        lock (mutex)
        {
            all = ListRecords(
                CredentialType.DbSignature,
                VaultProtectionScope.MasterKey);
        }

        foreach (CredentialRecord record in all)
        {
            try
            {
                results.Add(new DbSignatureCredentialContainer(
                    record.Id,
                    XDocument.Parse(record.Secret)));
            }
            catch (Exception)
            {
                // skip malformed rows
            }
        }

        return results.ToArray();
    }

    /// <inheritdoc />
    public void SaveDbSignatureCredential(
        string credentialId,
        DbSignatureCredentialContainer container)
    {
        if (container == null)
        {
            throw new ArgumentNullException(nameof(container));
        }

        // Database signature records carry only an id and the serialized XML, with no LastUsed
        // value.
        var record = new CredentialRecord
                     {
                         Id = credentialId,
                         Secret = container.XDocument?.ToString()
                     };

        lock (mutex)
        {
            SaveRecord(
                record,
                CredentialType.DbSignature,
                VaultProtectionScope.MasterKey);
        }
    }

    /// <inheritdoc />
    public void DeleteDbSignature(string credentialId)
    {
        // A null, empty or whitespace credential id is ignored without an error.
        if (string.IsNullOrWhiteSpace(credentialId))
        {
            return;
        }

        lock (mutex)
        {
            DeleteRecord(
                credentialId,
                CredentialType.DbSignature,
                VaultProtectionScope.MasterKey);
        }
    }

    #endregion IDbSignaturesVault

    #region IProviderCredentialsVault

    /// <summary>
    /// Returns null when no record exists. The parse runs outside the lock and is not caught, so a
    /// malformed secret throws here, while GetAllProviderCredentials skips such a row.
    /// </summary>
    public ProviderCredentialsContainer? GetProviderCredentials(string id)
    {
        CredentialRecord? record;

        lock (mutex)
        {
            record = LoadRecord(
                id,
                CredentialType.BuiltInProviderCredential,
                VaultProtectionScope.MasterKey);
        }

        return ToProviderCredentialsContainer(record);
    }

    public ProviderCredentialsContainer[] GetAllProviderCredentials()
    {
        List<ProviderCredentialsContainer> results = new();

        CredentialRecord[] all;

        lock (mutex)
        {
            all = ListRecords(
                CredentialType.BuiltInProviderCredential,
                VaultProtectionScope.MasterKey);
        }

        foreach (CredentialRecord record in all)
        {
            try
            {
                // The null-forgiving operator holds because the converter returns null only for a
                // null record, and listed records are not null.
                results.Add(ToProviderCredentialsContainer(record)!);
            }
            catch (Exception)
            {
                // skip malformed rows
            }
        }

        return results.ToArray();
    }

    /// <summary>
    /// The container is converted before the lock is taken, so a container with a null XDocument
    /// throws before storage is touched.
    /// </summary>
    public void UpsertProviderCredentials(ProviderCredentialsContainer container)
    {
        var record = ToCredentialRecord(container);

        lock (mutex)
        {
            SaveRecord(
                record,
                CredentialType.BuiltInProviderCredential,
                VaultProtectionScope.MasterKey);
        }
    }

    /// <summary>
    /// Unlike the other delete methods, this one does not check the id for blank values before
    /// calling the base class.
    /// </summary>
    public void DeleteProviderCredentials(string id)
    {
        lock (mutex)
        {
            DeleteRecord(
                id,
                CredentialType.BuiltInProviderCredential,
                VaultProtectionScope.MasterKey);
        }
    }

    private static ProviderCredentialsContainer? ToProviderCredentialsContainer(
        CredentialRecord? record)
    {
        if (record == null)
        {
            return null;
        }

        return new ProviderCredentialsContainer(
            record.Id,
            XDocument.Parse(record.Secret));
    }

    /// <summary>
    /// Serializes the container's XML into the secret and sets no LastUsed.
    /// </summary>
    private CredentialRecord ToCredentialRecord(
        ProviderCredentialsContainer container) =>
        new()
        {
            Id = container.Id,
            Secret = container.XDocument.ToString()
        };

    #endregion IProviderCredentialsVault
}
