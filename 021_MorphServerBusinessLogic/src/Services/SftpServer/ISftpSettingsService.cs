/*
 * Backs the SFTP settings page: it loads the page data, saves settings, and generates a new host
 * key, returning only that key's metadata.
 */
using Morph.Server.BusinessLogic.Model.SftpServer;

namespace Morph.Server.BusinessLogic.Services.SftpServer;

public interface ISftpSettingsService
{
    Task<SftpServerSettingsPageData> GetSettingsPageData(CancellationToken cancellationToken);
    Task SaveSettings(SftpServerSettings settings, CancellationToken cancellationToken);
    SftpServerHostKeyMetadata GenerateNewHostKey();
}
