/*
 * Stores server-side secrets in a credential database file: gateway keys and SFTP server host keys
 * as XML documents keyed by public key hash, and space read passwords keyed by space name and
 * repository thumbprint.
 */
using System.Xml.Linq;

namespace Morph.CSContracts.Encryption
{
    public interface IServerCredentialVault
    {
        /// <summary>
        /// The path to the credential database file.
        /// </summary>
        string DatabasePath { get; }

        KeyValuePair<string, XDocument>[] ReadAllGatewayKeys();

        void DeleteGatewayKey(string publicKeyHash);

        void SaveGatewayKey(string publicKeyHash, XDocument body);

        KeyValuePair<string, XDocument>[] ReadAllSftpServerHostKeys();

        void SaveSftpServerHostKey(string publicKeyHash, XDocument body);

        void DeleteSftpServerHostKey(string publicKeyHash);

        string LoadSpaceReadPassword(string spaceName, string repositoryThumbprint);

        void SaveSpaceReadPassword(string spaceName, string repositoryThumbprint, string password);

        int DeleteSpacePasswords(string spaceName);

        /// <summary>
        /// Copies the credential database to the given backup file name.
        /// </summary>
        void CopyDatabaseTo(string backupFilename);
    }
}
