#nullable enable

namespace Morph.Server.Dto.V1.Admin.ConsumerSpaceLicenses;

/// <summary>
/// The space licence assignments a change request changed.
/// </summary>
public sealed class ChangeConsumerSpaceAssignmentResponseDto
{
    public DynamicConsumerSpaceLicenseAssignmentDto[] Values { get; set; } = null!;
}

/// <summary>
/// The space licence assignments a delete request could not remove.
/// </summary>
public sealed class DeleteConsumerSpaceAssignmentResponseDto
{
    public DynamicConsumerSpaceLicenseAssignmentDto[] NotRemovedRecords { get; set; } = null!;
}
