/*
 * Everything the SFTP settings page shows: server state, settings, host key data and the list of
 * spaces.
 */
namespace Morph.Server.Dto.V1.Admin.SftpServer;

public sealed class SftpServerSettingsPageDataDto
{
    public SftpServerStateDto State { get; set; }

    public SftpServerSettingsDto Settings { get; set; }

    public SftpServerSettingsHostKeyMetadataDto HostKeyData { get; set; }

    public SftpServerSettingsSpaceDto[] Spaces { get; set; }
}
