using Morph.Server.Dto.V1.Admin.ConsumerSpaceLicenses;

namespace Morph.Server.Dto.V1.Admin.DynamicLicenses;

/// <summary>
/// The whole dynamic licences dashboard: user licence packs, their assignments and errors, the
/// installed licence file, the consumer-space licences, and the signature of the licence state.
/// </summary>
public sealed class DynamicLicensesDashboardDto
{
    public UserLicensePackItemDto[] LicensePacks { get; set; }

    public DynamicLicenseAssignmentDto[] AssignedLicenses { get; set; }

    public LicensePackSummaryDto[] LicensePacksSummary { get; set; }

    public LicensePackErrorDto[] LicensePackErrors { get; set; }

    public InstalledLicenseDetailsDto InstalledLicenseDetails { get; set; }

    public ConsumerSpaceLicensesDto ConsumerSpaceLicenses { get; set; }

    public string Signature { get; set; }
}
