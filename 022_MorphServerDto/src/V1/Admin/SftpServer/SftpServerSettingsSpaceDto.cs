/*
 * One space on the SFTP settings page, in raw and normalized name form.
 */
namespace Morph.Server.Dto.V1.Admin.SftpServer;

public sealed class SftpServerSettingsSpaceDto
{
    public string SpaceName { get; set; }

    public string SpaceNameNormalized { get; set; }
}
