using System.DirectoryServices;
using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Tests the link to a Microsoft Active Directory domain by binding to it over LDAP with the settings given; with no
    /// server, to the domain of the server's own account, and with no account, as that account.
    /// </summary>
    public class ActiveDirectoryIntegrationService : IActiveDirectoryIntegrationService
    {
        public void ValidateConnectionSettings(ActiveDirectoryConnectionSettings settings)
        {
            var path = string.IsNullOrWhiteSpace(settings.Server) ? "LDAP://RootDSE" : "LDAP://" + settings.Server;
            using var entry = string.IsNullOrWhiteSpace(settings.UserLogin)
                ? new DirectoryEntry(path)
                : new DirectoryEntry(path, settings.UserLogin, settings.Password);
            // The bind itself: a COMException where the domain cannot be reached or the account is refused.
            _ = entry.NativeObject;
        }
    }
}
