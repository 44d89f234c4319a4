using System;
using System.Security.Cryptography;

namespace Morph.CSContracts.Encryption
{
    /// <summary>
    /// <para>provides user-level or machine-level encrypted storage of secret values that can be persisted in the local file system.
    /// The secrets are encrypted using the Microsoft Data Protection API (DPAPI): https://learn.microsoft.com/en-us/previous-versions/ms995355(v=msdn.10).
    /// For the same logged-in Windows User account, secrets are user-level accessible. If the logged on Windows User is different, as in MinLogon, it will fail to decrypt values that were encrypted by another logged-in user account.
    /// Alternatively, user level secuity can be disabled when saving secrets.
    /// Similarly, secrets are encrypted in as decryptable on local machine and stored under ProgramData folder for machine level access.
    /// Alternatively, the robots-level scope can be specified when saving the secret.
    /// </para>
    /// <para>you can store passwords you supply at runtime into the user or machine password vaults respectively corresponding to the RepositoryParameters or SpaceParameters of the the floe</para>
    /// <para>available as an extension api with the floe for storing and loading passwords wherever a secret is required as a prompted runtime parameter. This avoids embarassment of showing secrets in plain text and allowes secrets to be cached for the rest of a given session (typically lasting a floe run).</para>
    /// </summary>
    public interface ICredentialVault
    {
        /// <summary>
        /// the filename of vault storage that can be queried and been exported or can be deleted.
        /// </summary>
        string RepositoryFilename { get; }

        /// <summary>
        /// <para>
        /// Obtains the password separately encrypted for the specified repository id for the current logged in user in the current session.
        /// The value is looked up in the underlying repository in the context of the particular Windows user so that other users on the 
        /// same machine do not have access to your passwords.
        /// </para>
        /// <para>
        /// To support centralised logon through a shared account, an option JSON parameter for the Context module might look like:
        /// <code>
        ///  let secretsPasswordVaultOpt = Morph.Json.Json TJsonArray (* : String) @"
        ///    [
        ///     {
        ///      ""repositoryId"":""Extensions"",
        ///      ""repositoryPassword"":""&lt;password&gt;"" (* This username password will be used to log into the database repository Extensions and load encrypted passwords belonging to the caller. This allows the same values to be used by different logons that execute the same floe schedules *)
        ///     }
        ///    ]"
        /// </code> 
        /// </para>
        /// </summary>
        /// <param name="repositoryId">the alias of the repository whose connection parameters are associated with this password vault record</param>
        /// <param name="scope">
        /// <para>a data protection scope that specifies whether load operation is scoped for the calling user account or for the machine it is running on; default is user</para>
        /// <para>see: https://learn.microsoft.com/en-us/dotnet/api/system.security.cryptography.dataprotectionscope?view=net-7.0#system-security-cryptography-dataprotectionscope-currentuser</para>
        /// </param>
        string LoadUserPassword(string repositoryId, DataProtectionScope scope = DataProtectionScope.CurrentUser);

        /// <summary>
        /// <para>
        /// Obtains the password separately encrypted for the specified repository id for the current logged in user in the current session.
        /// The value is saved in the underlying repository in the context of the particular Windows user so that other users on the 
        /// same machine do not have access to your passwords.
        /// </para>
        /// <para>
        /// Since the password may be unique to the logged in user account, no option JSON parameter is required for the floe
        /// </para>
        /// </summary>
        /// <param name="scope">
        /// <para>a data protection scope that specifies whether save operation is restricted to the calling user account or to the machine it is running on; default is user</para>
        /// <para>see: https://learn.microsoft.com/en-us/dotnet/api/system.security.cryptography.dataprotectionscope?view=net-7.0#system-security-cryptography-dataprotectionscope-currentuser</para>
        /// </param>
        void SaveUserPassword(string repositoryId, string password, DataProtectionScope scope = DataProtectionScope.CurrentUser);

        /// <summary>
        /// <para>
        /// The Scope for a SPACE password relates to the users of the local machine why would need to decrypt them:
        /// <code>DataProtectionScope.LocalMachine</code>
        /// </para>
        /// <para>
        /// Obtains the password separately encrypted for the specified server url and space name for sharing over the network. Since the password
        /// may be necessary to pull down uploaded space content for a particular deployment, no option JSON parameter is required for the floe.
        /// </para>
        /// </summary>
        string LoadSpacePassword(string serverUrl, string spaceName, DataProtectionScope scope = DataProtectionScope.LocalMachine);

        /// <summary>
        /// <para>
        /// The Scope for a SPACE password relates to the users of the local machine why would need to decrypt them:
        /// <code>DataProtectionScope.LocalMachine</code>
        /// </para>
        /// <para>
        /// Obtains the password separately encrypted for the specified server url and space name for sharing over the network.
        /// Since the password may be necessary to pull down uploaded space content for a particular deployment, no option
        /// JSON parameter is required for the floe.
        /// </para>
        /// </summary>
        void SaveSpacePassword(string serverUrl, string spaceName, string password, DataProtectionScope scope = DataProtectionScope.LocalMachine);

        /// <summary>
        /// <para>Upserts a custon record value for the specified key and usage under the specified scpe for the current Windows User or local Root (Administrator) or other User account with write access to the Vault storage directory.</para>
        /// </summary>
        bool SaveCredentialRecord<TRecord>(string key, TRecord value, string usage, DataProtectionScope scope = DataProtectionScope.CurrentUser);

        /// <summary>
        /// <para>Loads a custon record value for the specified key and usage under the specified scpe for the current Windows User or local Root (Administrator) or other User account with write access to the Vault storage directory.</para>
        /// </summary>
        TRecord LoadCredentialRecord<TRecord>(string key, string usage, DataProtectionScope scope = DataProtectionScope.CurrentUser);
    }
}
