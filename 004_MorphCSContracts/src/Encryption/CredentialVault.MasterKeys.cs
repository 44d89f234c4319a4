using System.Data.SQLite;
using Microsoft.AspNetCore.DataProtection;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Encryption;

public abstract partial class CredentialVault
{
    /// <summary>
    /// The usages the server vault keeps its credential kinds under (stored in the Usage column, matched by
    /// equality): the same strings as <see cref="Usage"/>.
    /// </summary>
    public static class CredentialType
    {
        public const string GatewayKey = Usage.ServerGatewayKey;
        public const string SftpServerHostKey = Usage.SftpServerHostKey;
        public const string SpacePassword = Usage.SpacePassword;
        public const string ApiServerCredential = Usage.ApiServerCredentials;
        public const string DbSignature = Usage.DbSignatureCredentials;
        public const string BuiltInProviderCredential = "builtin-provider-creds";
    }

    /// <summary>
    /// Where Windows data protection (DPAPI) does not exist, the protection of the master keys in its place (see
    /// <see cref="DpapiProtectedKek"/>); read when the vault initializes, so it must be set before. Unused on Windows.
    /// </summary>
    public IDataProtectionProvider? KeyProtection { get; set; }

    /// <summary>
    /// The MasterKey rows as DPAPI-protected keys.
    /// </summary>
    private List<DpapiProtectedKek> ReadMasterKeys(SQLiteDataReader reader)
    {
        var list = new List<DpapiProtectedKek>();
        while (reader.Read())
        {
            list.Add(new DpapiProtectedKek
            {
                CKI = reader[MasterKeyColumnNames.CipherKeyId]?.ToString(),
                Thumbprint = reader[MasterKeyColumnNames.Thumbprint]?.ToString(),
                Payload = reader[MasterKeyColumnNames.KeyData]?.ToString(),
                EncryptedEntropy = reader[MasterKeyColumnNames.KeyEntropy]?.ToString(),
                CreatedAt = reader[MasterKeyColumnNames.KeyCreatedAt] is long createdAt ? createdAt.FromUnixTimestampMilliseconds() : default,
                CreatedBy = reader[MasterKeyColumnNames.CreatedBy]?.ToString(),
                Source = reader[MasterKeyColumnNames.Source]?.ToString(),
                Protection = KeyProtection
            });
        }

        return list;
    }
}
