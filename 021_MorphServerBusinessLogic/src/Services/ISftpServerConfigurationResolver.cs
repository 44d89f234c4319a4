using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.BusinessLogic.Services;

/// <summary>
/// Reads and saves the SFTP server part of the server settings.
/// </summary>
public interface ISftpServerConfigurationResolver
{
    SftpServerConfiguration SftpServerConfiguration { get; }
    void EnableServer();
    void DisableServer();
    void Update(SaveSftpServerConfigurationRequest request);
}
