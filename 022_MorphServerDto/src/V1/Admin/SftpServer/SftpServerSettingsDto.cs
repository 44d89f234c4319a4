/*
 * Current SFTP server settings: the port and whether obsolete algorithms are allowed.
 */
namespace Morph.Server.Dto.V1.Admin.SftpServer;

public sealed class SftpServerSettingsDto
{
    public int SftpPort { get; set; }

    public bool AllowObsoleteAlgorithms { get; set; }
}
