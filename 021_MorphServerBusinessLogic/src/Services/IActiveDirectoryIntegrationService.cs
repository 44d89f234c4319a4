using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// The server's link to a Microsoft Active Directory domain, as the directory settings pages test it.
    /// </summary>
    public interface IActiveDirectoryIntegrationService
    {
        /// <summary>
        /// Binds to the domain with the settings given (server, account and password) and throws when that fails
        /// (a COMException for a domain controller that cannot be reached).
        /// </summary>
        void ValidateConnectionSettings(ActiveDirectoryConnectionSettings settings);
    }
}
