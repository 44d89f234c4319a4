using System;

using Morph.Server.FSLogic;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Supported features
    /// </summary>
    [Serializable]
    public enum ServerFeature
    {
        /// <summary>
        /// No [Flags]; values are whole identifiers, so 0b0000_0011 is ExternalServerJournal, not
        /// two features.
        /// </summary>
        ActiveDirectory = 0b0000_0001,
        RunAsAccounts = 0b0000_0010,
        ExternalServerJournal = 0b0000_0011,
        IsAnyApiServerHttpMethod = 0b0000_0110,
        /// <summary>The name the API server platform service gives the HTTP methods feature.</summary>
        ApiServerHttpMethods = IsAnyApiServerHttpMethod,
        ExternalIdentityProviders = 0b0000_0111,

        /// <summary>The name the OAuth (Entra and OpenID) sign-in handlers give the external identity providers feature.</summary>
        Entra = ExternalIdentityProviders,
        AreAdvancedTriggersAllowed = 0b0000_1000,
        SftpServer = 0b0000_1001,

        /// <summary>The name the SFTP orchestrator gives the SFTP server feature.</summary>
        Sftp_Server = SftpServer,
    }
}
