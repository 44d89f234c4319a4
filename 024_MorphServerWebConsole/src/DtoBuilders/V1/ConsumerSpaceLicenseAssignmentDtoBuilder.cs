/*
 * Maps dynamic consumer space license assignments to admin DTOs, either one at a time or in the
 * batches returned by change and delete operations. Both batch overloads pass the single-record
 * ToDto to Select, so every record in a response is shaped the same way. Each overload throws
 * ArgumentNullException for a null argument.
 */
using Morph.FSContracts;
using Morph.Server.Dto.V1.Admin.ConsumerSpaceLicenses;
using Morph.Server.FSLogic.Models.DynamicLicensing;
using System;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1;

public static class ConsumerSpaceLicenseAssignmentDtoBuilder
{
  /// <summary>
  /// Optional values become nullable. LastActivity goes through AsNullable, and PackExpiration is
  /// the pack item's expiration date when a pack item exists, or null when it does not. The status
  /// text and error flag come from helpers on the model.
  /// </summary>
  public static DynamicConsumerSpaceLicenseAssignmentDto ToDto(ConsumerSpaceLicenseAssignment model)
  {
    if (model == null)
    {
      throw new ArgumentNullException(nameof (model));
    }
    return new DynamicConsumerSpaceLicenseAssignmentDto
    {
      Id = model.Id,
      Tags = model.Tags,
      PackName = model.PackName,
      SpaceName = model.SpaceName,
      LastActivity = OptionExt.AsNullable(model.LastActivity),
      UserFieldsRowVersion = model.UserFieldsRowVersion,
      PackExpiration = OptionExt.Match(model.PackItem, (ConsumerSpacesLicensePackItem x) => new DateTime?(x.ExpirationDate), (Func<DateTime?>) (() => new DateTime?())),
      StatusText = model.StatusAsReadableText(),
      StatusIsErroneous = model.IsStatusErroneous()
    };
  }

  /// <summary>
  /// Converts every changed record into a DTO array, in the order ChangedRecords yields them.
  /// </summary>
  internal static ChangeConsumerSpaceAssignmentResponseDto ToDto(
    ChangeAdvancedSpaceAssignmentResponse r)
  {
    if (r == null)
    {
      throw new ArgumentNullException(nameof (r));
    }
    return new ChangeConsumerSpaceAssignmentResponseDto()
    {
      Values = r.ChangedRecords.Select<ConsumerSpaceLicenseAssignment, DynamicConsumerSpaceLicenseAssignmentDto>(new Func<ConsumerSpaceLicenseAssignment, DynamicConsumerSpaceLicenseAssignmentDto>(ConsumerSpaceLicenseAssignmentDtoBuilder.ToDto)).ToArray<DynamicConsumerSpaceLicenseAssignmentDto>()
    };
  }

  /// <summary>
  /// Returns the records that were not removed, converted the same way, so clients can tell which
  /// deletions did not happen.
  /// </summary>
  internal static DeleteConsumerSpaceAssignmentResponseDto ToDto(
    DeleteConsumerSpaceAssignmentResponse r)
  {
    if (r == null)
    {
      throw new ArgumentNullException(nameof (r));
    }
    return new DeleteConsumerSpaceAssignmentResponseDto()
    {
      NotRemovedRecords = r.NotRemovedRecords.Select<ConsumerSpaceLicenseAssignment, DynamicConsumerSpaceLicenseAssignmentDto>(new Func<ConsumerSpaceLicenseAssignment, DynamicConsumerSpaceLicenseAssignmentDto>(ConsumerSpaceLicenseAssignmentDtoBuilder.ToDto)).ToArray<DynamicConsumerSpaceLicenseAssignmentDto>()
    };
  }
}
