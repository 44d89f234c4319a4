namespace Morph.Server.Dto.V1.Admin.DynamicLicenses;

/// <summary>
/// The licence file the server has installed and whether it is valid; the status text is set
/// either way.
/// </summary>
public sealed class InstalledLicenseDetailsDto
{
    public bool IsLicenseValid { get; set; }

    public string LicenseStatusText { get; set; }

    public string LicenseKeyFile { get; set; }

    public bool Refreshable { get; set; }
}
