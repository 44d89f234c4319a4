#nullable enable

namespace Morph.Server.Dto.V1.Admin.DynamicLicenses;

/// <summary>
/// Every licence assignment of the dashboard.
/// </summary>
public sealed class DynamicLicenseAssignmentsListDto
{
    public DynamicLicenseAssignmentDto[] Values { get; set; } = null!;
}

/// <summary>
/// The assignments a change request changed.
/// </summary>
public sealed class ChangeAssignmentResponseDto
{
    public DynamicLicenseAssignmentDto[] Values { get; set; } = null!;
}

/// <summary>
/// The assignments a delete request could not remove.
/// </summary>
public sealed class DeleteAssignmentResponseDto
{
    public DynamicLicenseAssignmentDto[] NotRemovedRecords { get; set; } = null!;
}

/// <summary>
/// The assignment taken back out of quarantine.
/// </summary>
public sealed class RevertDeletionResponseDto
{
    public DynamicLicenseAssignmentDto Value { get; set; } = null!;
}
