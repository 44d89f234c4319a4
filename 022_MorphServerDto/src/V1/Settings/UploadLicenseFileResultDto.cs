/*
 * Result of a license file upload, holding the resulting license key file string.
 */
namespace Morph.Server.Dto.V1.Settings;

public sealed class UploadLicenseFileResultDto
    {
        public string LicenseKeyFile { get; set; }
    }
