using Morph.CSContracts.Encryption.Protectors;
using Morph.CSContracts.ServerLink;

namespace Morph.CSContracts.Encryption
{
    /// <summary>
    /// Sessions are stored per server and per consumer, so clients do not overwrite each other's
    /// session. Record loads return null for missing or expired entries, so callers must handle
    /// null rather than expect an exception. Global records are server-wide, unlike session-scoped
    /// records, and are written and read through separate methods; a record saved with
    /// SaveCredentialRecord is not guaranteed to be found by LoadGlobalCredentialRecord. The Save
    /// record methods report failure with false instead of throwing, so check the returned value.
    /// DeleteServerCredentials removes all credentials for the server.
    /// </summary>
    public interface IDesktopCredentialVault
    {
        /// <summary>
        /// Loads a stored session for the specified server.
        /// </summary>
        /// <param name="serverIdentity">The server identifier.</param>
        /// <param name="consumer">The consumer requesting the session.</param>
        /// <returns>The stored session string, or null if not found or empty.</returns>
        string LoadServerSession(ServerIdentifier serverIdentity, SessionConsumer consumer);

        /// <summary>
        /// Saves a session for the specified server.
        /// </summary>
        /// <param name="serverIdentity">The server identifier.</param>
        /// <param name="session">The session string to save.</param>
        /// <param name="consumer">The consumer saving the session.</param>
        void SaveServerSession(ServerIdentifier serverIdentity, string session, SessionConsumer consumer);

        /// <summary>
        /// Deletes the stored session for the specified server.
        /// </summary>
        /// <param name="serverIdentifier">The server identifier.</param>
        /// <param name="consumer">The consumer deleting the session.</param>
        void DeleteServerSession(ServerIdentifier serverIdentifier, SessionConsumer consumer);

        // ====================================================================
        // Server Credentials
        // ====================================================================

        /// <summary>
        /// Saves server credentials for the specified server.
        /// </summary>
        /// <typeparam name="TServerCredentialsContainer">The type of the server credentials container.</typeparam>
        /// <param name="serverIdentity">The server identifier.</param>
        /// <param name="credentials">The credentials to save.</param>
        void SaveServerCredentials<TServerCredentialsContainer>(ServerIdentifier serverIdentity, TServerCredentialsContainer credentials);

        /// <summary>
        /// Loads server credentials for the specified server.
        /// </summary>
        /// <typeparam name="TServerCredentialsContainer">The type of the server credentials container.</typeparam>
        /// <param name="serverIdentity">The server identifier.</param>
        /// <returns>The server credentials, or null if not found.</returns>
        TServerCredentialsContainer LoadServerCredentials<TServerCredentialsContainer>(ServerIdentifier serverIdentity) where TServerCredentialsContainer : class;

        // ====================================================================
        // User Passwords
        // ====================================================================

        /// <summary>
        /// Loads the user password for a repository.
        /// </summary>
        /// <param name="repositoryId">The repository ID.</param>
        /// <returns>The user password, or null if not found.</returns>
        string LoadUserPassword(string repositoryId);

        /// <summary>
        /// Saves the user password for a repository.
        /// </summary>
        /// <param name="repositoryId">The repository ID.</param>
        /// <param name="password">The password to save.</param>
        void SaveUserPassword(string repositoryId, string password);

        // ====================================================================
        // Space Passwords
        // ====================================================================

        /// <summary>
        /// Loads the password for a specific space.
        /// </summary>
        /// <param name="serverUrl">The server URL.</param>
        /// <param name="spaceName">The space name.</param>
        /// <returns>The space password, or null if not found.</returns>
        string LoadSpacePassword(string serverUrl, string spaceName);

        /// <summary>
        /// Saves the password for a specific space.
        /// </summary>
        /// <param name="serverUrl">The server URL.</param>
        /// <param name="spaceName">The space name.</param>
        /// <param name="password">The password to save.</param>
        void SaveSpacePassword(string serverUrl, string spaceName, string password);

        /// <summary>
        /// Saves a credential record.
        /// </summary>
        /// <typeparam name="TRecord">The credential record type.</typeparam>
        /// <param name="key">The credential key.</param>
        /// <param name="value">The record to save.</param>
        /// <param name="usage">Usage context label.</param>
        /// <returns>True when save succeeded; otherwise false.</returns>
        bool SaveCredentialRecord<TRecord>(string key, TRecord value, string usage);

        /// <summary>
        /// Loads a credential record.
        /// </summary>
        /// <typeparam name="TRecord">The credential record type.</typeparam>
        /// <param name="key">The credential key.</param>
        /// <param name="usage">Usage context label.</param>
        /// <returns>The credential record, or null if missing or expired.</returns>
        TRecord LoadCredentialRecord<TRecord>(string key, string usage);

        /// <summary>
        /// Loads a global credential record that is server-global, not session-scoped.
        /// </summary>
        /// <typeparam name="TRecord">The credential record type.</typeparam>
        /// <param name="key">The credential key.</param>
        /// <param name="usage">Usage context label.</param>
        /// <returns>The credential record, or null if missing or expired.</returns>
        TRecord LoadGlobalCredentialRecord<TRecord>(string key, string usage);

        /// <summary>
        /// Saves a global credential record that is server-global, not session-scoped.
        /// </summary>
        /// <typeparam name="TRecord">The credential record type.</typeparam>
        /// <param name="key">The credential key.</param>
        /// <param name="value">The credential record value.</param>
        /// <param name="usage">Usage context label.</param>
        bool SaveGlobalCredentialRecord<TRecord>(string key, TRecord value, string usage);

     
        // ====================================================================
        // Delete
        // ====================================================================

        /// <summary>
        /// Deletes all credentials for the specified server.
        /// </summary>
        /// <param name="serverIdentifier">The server identifier.</param>
        void DeleteServerCredentials(ServerIdentifier serverIdentifier);
    }
}
