/*
 * Request body for saving SFTP server settings. Through IValidatableObject it rejects ports
 * outside 1 to 65535.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Admin.SftpServer;

public sealed class SaveSftpServerSettingsRequestDto: IValidatableObject
{
    public int SftpPort { get; set; }

    public bool AllowObsoleteAlgorithms { get; set; }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // The two checks cannot both fail, so at most one result is yielded; for example, 0 fails
        // here and 70000 fails the next check.
        if (this.SftpPort <= 0)
            yield return new ValidationResult("Port should be a positive number.", new[] { nameof(this.SftpPort) });
        if (this.SftpPort > 65535)
            yield return new ValidationResult("Port should not exceed 65535.", new[] { nameof(this.SftpPort) });
    }
}
