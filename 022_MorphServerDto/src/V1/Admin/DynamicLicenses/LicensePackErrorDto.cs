namespace Morph.Server.Dto.V1.Admin.DynamicLicenses;

/// <summary>
/// A problem found with one licence pack.
/// </summary>
public sealed class LicensePackErrorDto
{
    public string PackName { get; set; }

    public string Message { get; set; }
}
