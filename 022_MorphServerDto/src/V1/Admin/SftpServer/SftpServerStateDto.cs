/*
 * SFTP server state: enabled and error flags with a message.
 */
namespace Morph.Server.Dto.V1.Admin.SftpServer;

public sealed class SftpServerStateDto
{
    public bool IsEnabled { get; set; }

    public bool IsError { get; set; }

    public string StateMessage { get; set; }
}
