/*
 * Metadata of the SFTP host key: its hash, raw public key bytes and generation date.
 */
namespace Morph.Server.Dto.V1.Admin.SftpServer;

public sealed class SftpServerSettingsHostKeyMetadataDto
{
    public string PublicKeyHash { get; set; }

    public byte[] PublicKey { get; set; }

    public DateTime GenerationDate { get; set; }
}
